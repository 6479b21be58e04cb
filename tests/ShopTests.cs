/*
 * Runs a weapon shop manager against a local server built by ShopScene. The tests cover signing in
 * with a token, reading the available and owned weapon lists, and buying by id, with Settle called
 * after requests and before results are read. Logged errors are captured through WmsLog to check
 * three paths: calls made before sign-in, a refused purchase and an unreachable server. Each test
 * that leaves the server running stops it in finally, so it does not outlive a failed assertion.
 * One test only checks the JSON model of a character response.
 */
using Example;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        [Fact]
        public void SignInFetchesWeaponsAndAPurchaseBecomesOwned()
        {
            Host.Reset();
            var shop = ShopScene.Build();
            try
            {
                ShopScene.SignIn(shop, "token-a");
                // Sign-in alone already fills the available list with three weapons.
                Assert.Equal(new[] { "Pistol", "Rifle", "Shotgun" }, ShopScene.Names(shop.Manager, "availableWeapons"));
                Assert.Empty(ShopScene.Names(shop.Manager, "ownedWeapons"));

                // Id 3 buys Shotgun, the third name, and the refused-purchase test shows id 1 is
                // Pistol, so ids follow list order counting from 1.
                shop.Manager.PurchaseWeapon(3);
                ShopScene.Settle();
                Assert.Equal(new[] { "Shotgun" }, ShopScene.Names(shop.Manager, "ownedWeapons"));
            }
            finally
            {
                shop.Server.Stop();
            }
        }

        [Fact]
        public void Shop_EveryCallBeforeSignInLogsNotLoggedIn()
        {
            Host.Reset();
            var shop = ShopScene.Build();
            try
            {
                // Every call made before sign-in logs its own error, and no request goes out, so
                // no response is ever logged.
                string log = WmsLog.Capture(() =>
                {
                    shop.Manager.GetAvailableWeapons();
                    shop.Manager.GetOwnedWeapons();
                    shop.Manager.PurchaseWeapon(1);
                    ShopScene.Settle();
                });

                Assert.Contains("[Error] Player is not logged in. Cannot retrieve available weapons.", log);
                Assert.Contains("[Error] Player is not logged in. Cannot retrieve owned weapons.", log);
                Assert.Contains("[Error] Player is not logged in. Cannot purchase weapon.", log);
                Assert.DoesNotContain("Received response", log);
            }
            finally
            {
                shop.Server.Stop();
            }
        }

        [Fact]
        public void Shop_RefusedPurchaseLogsServerMessageAndKeepsOwnedList()
        {
            Host.Reset();
            var shop = ShopScene.Build();
            try
            {
                ShopScene.SignIn(shop, "token-b");
                // The first purchase of id 1 succeeds. Only the second, repeated purchase is
                // captured, and the server refuses it.
                shop.Manager.PurchaseWeapon(1);
                ShopScene.Settle();

                string log = WmsLog.Capture(() =>
                {
                    shop.Manager.PurchaseWeapon(1);
                    ShopScene.Settle();
                });

                Assert.Contains("[Error] Request failed: Weapon already owned", log);
                Assert.Equal(new[] { "Pistol" }, ShopScene.Names(shop.Manager, "ownedWeapons"));
            }
            finally
            {
                shop.Server.Stop();
            }
        }

        [Fact]
        public void Shop_UnreachableServerLogsTheRequestError()
        {
            Host.Reset();
            var shop = ShopScene.Build();
            ShopScene.SignIn(shop, "token-c");
            // Stopping the server right after sign-in makes the next fetch fail at the request
            // level. No finally is needed here.
            shop.Server.Stop();

            string log = WmsLog.Capture(() =>
            {
                shop.Manager.GetAvailableWeapons();
                ShopScene.Settle();
            });

            Assert.Contains("[Error] Error sending request: ", log);
            // The failed fetch leaves the three weapons loaded at sign-in in place.
            Assert.Equal(3, ShopScene.Names(shop.Manager, "availableWeapons").Count);
        }

        [Fact]
        public void CharacterResponseParses()
        {
            Host.Reset();
            // The fixture JSON must carry success, message and a data object with CharacterName.
            var response = JsonConvert.DeserializeObject<CharacterResponseData>(ShopScene.CharacterJson);

            Assert.True(response.success);
            Assert.Equal("Character loaded", response.message);
            Assert.Equal("Rosa", response.data.CharacterName);
        }
    }
}
