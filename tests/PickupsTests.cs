/*
 * Tests health and weapon pickups in a physics world built by PickupsScene. Pickups are laid along
 * z at 3, 6 and 9. A player spawned at (0,1,0) with a health value and optional weapon tuples is
 * walked forward for a set time. Each test then checks health, the equipped weapon, animator
 * parameters and which pickups were removed. Weapon switching is driven by tapping input actions
 * through WeaponsScene. A separate test covers an item type's full display name and per-instance
 * ids.
 */
using Example;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraGameSystem.CharacterController.Camera;
using FenmeVio.UltraGameSystem.Inventory;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PickupsTests
    {
        /// <summary>
        /// 44100 * 600 samples at 44100 Hz makes 600 seconds of mono audio.
        /// </summary>
        private static AudioClip Clip() => AudioClip.Create("pickup", 44100 * 600, 1, 44100, false);

        private static GameObject SpawnPlayer(float health, params (string, int, int, int)[] weapons) =>
            PickupsScene.SpawnPlayer("Player", new Vector3(0f, 1f, 0f), health, 0, weapons);

        [Fact]
        public void WalkingIntoHealthPickupHealsAndRemovesIt()
        {
            Host.Reset();
            PickupsScene.BuildWorld();
            var clip = Clip();
            var player = SpawnPlayer(40f);
            var pickup = PickupsScene.BuildHealthPickup(new Vector3(0f, 1f, 3f), 25f, clip);
            PickupsScene.BuildHealthPickup(new Vector3(0f, 1f, 6f), 50f, clip);

            // 1.2 s reaches only the pickup at z = 3, so health goes 40 + 25 = 65 and the pickup
            // at z = 6 is untouched.
            PickupsScene.Walk(player, 1.2f);

            Assert.Equal(65f, player.GetComponent<Health>().Value);
            Assert.True(pickup == null);
            Assert.Equal(1, PickupsScene.TimesHeard(clip));
            // The camera follows the character.
            Assert.Equal(player.transform.position.z - 3.5f, Object.FindFirstObjectByType<CameraController>().transform.position.z, 3);

            // One more second reaches the 50-point pickup. 65 + 50 would be 115, but health stops
            // at 100.
            PickupsScene.Walk(player, 1f);
            Assert.Equal(100f, player.GetComponent<Health>().Value);
        }

        [Fact]
        public void WeaponPickupsEquipAndKeysSwitch()
        {
            Host.Reset();
            PickupsScene.BuildWorld();
            // The Rifle's tuple ends in 2, 2, which matches the WeaponType and WeaponGrip of 2
            // asserted below. Its 0 matches the index its pickup is built with.
            var player = SpawnPlayer(100f, ("Rifle", 0, 2, 2), ("Pistol", 1, 1, 1));
            PickupsScene.BuildWeaponPickup(new Vector3(0f, 1f, 3f), "Rifle", 0);
            var again = PickupsScene.BuildWeaponPickup(new Vector3(0f, 1f, 6f), "Rifle", 0);
            PickupsScene.BuildWeaponPickup(new Vector3(0f, 1f, 9f), "Pistol", 1);
            var inventory = player.GetComponent<CharacterInventory>();
            var animator = player.GetComponent<Animator>();
            var actions = player.GetComponent<PlayerInput>().Actions.Player;
            Host.RunSeconds(1f);

            PickupsScene.Walk(player, 1.2f);
            Assert.Equal("Rifle", inventory.GetEquippedWeapon().name);
            Assert.Equal(2, animator.GetInteger("WeaponType"));

            // 2.2 s more passes z = 6 and z = 9. The second Rifle pickup stays active because the
            // Rifle is already held, and the Pistol becomes equipped.
            PickupsScene.Walk(player, 2.2f);
            Assert.True(again != null && again.gameObject.activeSelf);
            Assert.Equal("Pistol", inventory.GetEquippedWeapon().name);

            // Item[1] equips the Rifle, the weapon at index 0. Next then steps to the Pistol, and
            // Item[0] leaves nothing equipped with WeaponType back at 0.
            WeaponsScene.Tap(actions.Item[1]);
            Assert.Equal("Rifle", inventory.GetEquippedWeapon().name);
            Assert.Equal(2, animator.GetInteger("WeaponGrip"));
            WeaponsScene.Tap(actions.Next);
            Assert.Equal("Pistol", inventory.GetEquippedWeapon().name);
            WeaponsScene.Tap(actions.Item[0]);
            Assert.Null(inventory.GetEquippedWeapon());
            Assert.Equal(0, animator.GetInteger("WeaponType"));
        }

        [Fact]
        public void ItemDefinitions()
        {
            Host.Reset();
            var apple = ScriptableObject.CreateInstance<ItemType>();
            apple.DisplayName = "Apple";
            apple.IndefiniteArticle = "an";
            // Both instances share the same type and the amount 7, yet SetUniqueID must give them
            // different IDs.
            var a = new ItemInstance(apple, 7);
            var b = new ItemInstance(apple, 7);

            a.SetUniqueID();
            b.SetUniqueID();

            Assert.Equal("an Apple", apple.DisplayNameFull);
            Assert.NotEqual(a.ID, b.ID);
        }

        [Fact]
        public void HealthPickup_StaysAtFullHealthIgnoresUntaggedAndNegativeDamages()
        {
            Host.Reset();
            PickupsScene.BuildWorld();
            var player = SpawnPlayer(100f);
            var full = PickupsScene.BuildHealthPickup(new Vector3(0f, 1f, 3f), 25f, null);
            var poison = PickupsScene.BuildHealthPickup(new Vector3(0f, 1f, 6f), -30f, null);
            // A crate moving along z in the x = 5 lane crosses the third pickup, which must ignore
            // it because it is not tagged as a player.
            PickupsScene.BuildCrate(new Vector3(5f, 1f, 0f), new Vector3(0f, 0f, 3f));
            var ignored = PickupsScene.BuildHealthPickup(new Vector3(5f, 1f, 3f), 25f, null);

            // 2.2 s crosses both pickups at x = 0. At full health the 25-point pickup stays, while
            // the -30 one is consumed and leaves 100 - 30 = 70.
            PickupsScene.Walk(player, 2.2f);

            Assert.True(full != null && full.gameObject.activeSelf);
            Assert.True(poison == null);
            Assert.Equal(70f, player.GetComponent<Health>().Value);
            Assert.True(ignored != null && ignored.gameObject.activeSelf);
        }
    }
}
