using System;
using System.Collections.Generic;
using System.Linq;
using IxroTro.LoginSystem;
using Newtonsoft.Json;
using UnityEngine;
using WeaponsServer;

namespace Example
{
    /// <summary>
    /// Shop: the weapon shop against the weapons server and a character response.
    /// </summary>
    public static class ShopScene
    {
        /// <summary>
        /// The shop scene: the weapons server, the sign-in services and the WeaponManager.
        /// </summary>
        public class Shop
        {
            public WeaponsHttpServer Server;
            public UserManager Users;
            public PlayerDataManager PlayerData;
            public WeaponManager Manager;
        }

        public const string CharacterJson =
            "{\"success\":true,\"message\":\"Character loaded\",\"data\":{\"CharacterName\":\"Rosa\"}}";

        public static void Run()
        {
            Console.WriteLine("== weapon shop ==");
            Host.Reset();
            var shop = Build();
            try
            {
                Console.WriteLine("-- before sign-in --");
                shop.Manager.GetAvailableWeapons();
                shop.Manager.GetOwnedWeapons();
                shop.Manager.PurchaseWeapon(2);
                Print(shop);

                Console.WriteLine("-- sign-in and player data fetched --");
                SignIn(shop, "session-7f3a");
                Print(shop);

                foreach (int id in new[] { 2, 2, 99 })
                {
                    Console.WriteLine("-- PurchaseWeapon(" + id + ") --");
                    shop.Manager.PurchaseWeapon(id);
                    Settle();
                    Print(shop);
                }

                Console.WriteLine("-- weapons server stopped, GetOwnedWeapons --");
                shop.Server.Stop();
                shop.Manager.GetOwnedWeapons();
                Settle();
                Print(shop);
            }
            finally
            {
                shop.Server.Stop();
            }

            Console.WriteLine("== character response ==");
            Console.WriteLine(CharacterJson);
            var response = JsonConvert.DeserializeObject<CharacterResponseData>(CharacterJson);
            Console.WriteLine("success " + response.success + ", message '" + response.message + "', character "
                + response.data.CharacterName);
        }

        /// <summary>
        /// Starts the weapons server on 127.0.0.1, adds the sign-in services and a WeaponManager
        /// whose apiUrl points at the server, and runs its Start.
        /// </summary>
        public static Shop Build()
        {
            var shop = new Shop { Server = new WeaponsHttpServer() };
            string url = shop.Server.Start();
            var login = new GameObject("Login");
            shop.Users = login.AddComponent<UserManager>();
            shop.PlayerData = login.AddComponent<PlayerDataManager>();
            var go = new GameObject("WeaponManager");
            go.SetActive(false);
            shop.Manager = go.AddComponent<WeaponManager>();
            Host.SetField(shop.Manager, "apiUrl", url);
            go.SetActive(true);
            Host.RunFrames(1);
            return shop;
        }

        /// <summary>
        /// The sign-in: the server opens the session, the player signs in and its data is fetched.
        /// </summary>
        public static void SignIn(Shop shop, string token)
        {
            shop.Server.AddPlayer(token);
            shop.Users.SignIn(token);
            shop.PlayerData.FetchPlayerData();
            Settle();
        }

        /// <summary>
        /// Runs frames until the requests in flight and the ones they start have answered (a
        /// frame waits for a request on the wire).
        /// </summary>
        public static void Settle()
        {
            Host.RunFrames(3);
        }

        public static List<string> Names(WeaponManager manager, string list)
        {
            return Host.GetField<List<Weapon>>(manager, list).Select(w => w.weapon_name).ToList();
        }

        private static void Print(Shop shop)
        {
            Console.WriteLine("  available: [" + string.Join(", ", Names(shop.Manager, "availableWeapons"))
                + "], owned: [" + string.Join(", ", Names(shop.Manager, "ownedWeapons")) + "]");
        }
    }
}
