using UnityEngine;

namespace FenmeVio.Shared.Debugging
{
    /// <summary>
    /// Debug messages of the game, written to the console through Debug.
    /// </summary>
    public static class OnScreenDebug
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void LogWarning(string message)
        {
            Debug.LogWarning(message);
        }
    }
}
