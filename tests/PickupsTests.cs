using System.Collections.Generic;
using Example;
using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraGameSystem.CharacterController.Camera;
using FenmeVio.UltraGameSystem.Inventory;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PickupsTests
    {
        private static AudioClip Clip() => AudioClip.Create("pickup", 44100 * 600, 1, 44100, false);

        private static GameObject SpawnPlayer(float health, params (string, int, int, int)[] weapons) =>
            PickupsScene.SpawnPlayer("Player", new Vector3(0f, 1f, 0f), health, 0, weapons);

        [Fact]
        public void J4_WalkingIntoHealthPickupHealsAndRemovesIt()
        {
            Host.Reset();
            PickupsScene.BuildWorld();
            var clip = Clip();
            var player = SpawnPlayer(40f);
            var pickup = PickupsScene.BuildHealthPickup(new Vector3(0f, 1f, 3f), 25f, clip);

            PickupsScene.Walk(player, 1.2f);

            Assert.Equal(65f, player.GetComponent<Health>().Value);
            Assert.True(pickup == null);
            Assert.Equal(1, PickupsScene.TimesHeard(clip));
        }

        [Fact]
        public void J5_WeaponPickupsEquipAndKeysSwitch()
        {
            Host.Reset();
            PickupsScene.BuildWorld();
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

            PickupsScene.Walk(player, 2.2f);
            Assert.True(again != null && again.gameObject.activeSelf);
            Assert.Equal("Pistol", inventory.GetEquippedWeapon().name);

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
        public void J20_ItemDefinitions()
        {
            Host.Reset();
            var apple = ScriptableObject.CreateInstance<ItemType>();
            apple.DisplayName = "Apple";
            apple.IndefiniteArticle = "an";
            var bank = ScriptableObject.CreateInstance<UnitBankType>();
            var unit = ScriptableObject.CreateInstance<UnitType>();
            Host.SetField(bank, "m_Unit", unit);
            Host.SetField(bank, "m_Capacity", 30);
            Host.SetField(bank, "m_GripType", UnitBankType.Grip.TwoHanded);
            var a = new ItemInstance(apple, 7);
            var b = new ItemInstance(apple, 7);

            a.SetUniqueID();
            b.SetUniqueID();

            Assert.Equal("an Apple", apple.DisplayNameFull);
            Assert.Same(unit, bank.Unit);
            Assert.Equal(30, bank.Capacity);
            Assert.Equal(UnitBankType.Grip.TwoHanded, bank.GripType);
            Assert.Equal(UnitBankType.Type.Custom, bank.UnitType);
            Assert.NotEqual(a.ID, b.ID);
        }

        [Fact]
        public void Health_HealCapsRefusesAtFullInvincibleAndDiesOnce()
        {
            Host.Reset();
            var go = new GameObject("Target");
            var health = go.AddComponent<Health>();
            Host.SetField(health, "m_Value", 90f);
            var attacker = new GameObject("Attacker");
            var deaths = new List<GameObject>();
            SignalDispatcher.RegisterSignal<GameObject>(go, "Die", deaths.Add);

            Assert.True(health.Heal(25f));
            Assert.Equal(100f, health.Value);
            Assert.False(health.Heal(5f));

            health.Invincible = true;
            health.Damage(50f);
            Assert.Equal(100f, health.Value);

            health.Invincible = false;
            health.Damage(150f, attacker);
            health.Damage(10f);
            Assert.Equal(0f, health.Value);
            Assert.Equal(new[] { attacker }, deaths);
            Assert.False(health.Heal(10f));
        }

        [Fact]
        public void SignalDispatcher_DeliversPerObjectAndStopsAfterUnregister()
        {
            Host.Reset();
            var a = new GameObject("A");
            var b = new GameObject("B");
            var got = new List<string>();
            System.Action<int, bool, string> onA = (i, flag, s) => got.Add("A" + i + flag + s);
            System.Action<string> global = s => got.Add("global " + s);
            SignalDispatcher.RegisterSignal(a, "Test", onA);
            SignalDispatcher.RegisterSignal("Test", global);

            SignalDispatcher.DispatchSignal(a, "Test", 1, true, "x");
            SignalDispatcher.DispatchSignal(b, "Test", 2, true, "y");
            SignalDispatcher.DispatchSignal("Test", "z");
            SignalDispatcher.UnregisterSignal(a, "Test", onA);
            SignalDispatcher.UnregisterSignal("Test", global);
            SignalDispatcher.DispatchSignal(a, "Test", 3, false, "w");
            SignalDispatcher.DispatchSignal("Test", "v");

            Assert.Equal(new[] { "A1Truex", "global z" }, got);
        }

        [Fact]
        public void HealthPickup_StaysAtFullHealthIgnoresUntaggedAndNegativeDamages()
        {
            Host.Reset();
            PickupsScene.BuildWorld();
            var player = SpawnPlayer(100f);
            var full = PickupsScene.BuildHealthPickup(new Vector3(0f, 1f, 3f), 25f, null);
            var poison = PickupsScene.BuildHealthPickup(new Vector3(0f, 1f, 6f), -30f, null);
            PickupsScene.BuildCrate(new Vector3(5f, 1f, 0f), new Vector3(0f, 0f, 3f));
            var ignored = PickupsScene.BuildHealthPickup(new Vector3(5f, 1f, 3f), 25f, null);

            PickupsScene.Walk(player, 2.2f);

            Assert.True(full != null && full.gameObject.activeSelf);
            Assert.True(poison == null);
            Assert.Equal(70f, player.GetComponent<Health>().Value);
            Assert.True(ignored != null && ignored.gameObject.activeSelf);
        }

        [Fact]
        public void CharacterLocomotion_DeadCharacterIgnoresMoveInput()
        {
            Host.Reset();
            PickupsScene.BuildWorld();
            var player = SpawnPlayer(100f);
            player.GetComponent<Health>().Damage(100f);

            PickupsScene.Walk(player, 1f);

            Assert.True(player.GetComponent<CharacterLocomotion>().Dead);
            Assert.Equal(0f, player.transform.position.z, 3);
        }

        [Fact]
        public void CameraController_FollowsAttachedCharacterAndShakeFades()
        {
            Host.Reset();
            PickupsScene.BuildWorld();
            var player = SpawnPlayer(100f);
            var camera = Object.FindFirstObjectByType<CameraController>().transform;
            Host.RunFrames(1);
            Vector3 rest = camera.position;

            PickupsScene.Walk(player, 1f);
            Assert.Equal(rest.z + player.transform.position.z, camera.position.z, 3);

            Vector3 still = camera.position;
            camera.GetComponent<CameraController>().ApplyShake(new Vector3(0f, 0.2f, 0f), Vector3.zero, 0.1f, 5f);
            Host.RunFrames(1);
            Assert.True(camera.position.y > still.y + 0.1f);
            Host.RunFrames(10);
            Assert.Equal(still.y, camera.position.y, 3);
        }
    }
}
