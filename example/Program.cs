using System;
using System.Collections.Generic;

namespace Example
{
    /// <summary>
    /// The start: does the host's part (builds a scene as a saved scene would, starts the network,
    /// runs frames with a player's input) for the scene named on the command line.
    /// </summary>
    public static class Program
    {
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>
        {
            { "modes", ModesScene.Run },
            { "pickups", PickupsScene.Run },
            { "weapons", WeaponsScene.Run },
            { "vehicles", VehiclesScene.Run },
            { "missions", MissionsScene.Run },
            { "world", WorldScene.Run },
            { "shop", ShopScene.Run },
        };

        public static int Main(string[] args)
        {
            if (args.Length != 1 || !Scenes.TryGetValue(args[0], out Action run))
            {
                Console.WriteLine("usage: dotnet run --project example -- " + string.Join("|", Scenes.Keys));
                return 2;
            }
            run();
            return 0;
        }
    }
}
