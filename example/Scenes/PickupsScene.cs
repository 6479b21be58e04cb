/*
 * Drives pickup and item code through a host. BuildWorld resets the scene and starts a
 * NetworkManager as host, and SpawnPlayer builds a character with its weapons as inactive children
 * and spawns it for a client. BuildPickup makes spawned trigger pickups. Walk holds the move input
 * for a computed time so the player passes each pickup, and TimesHeard compares one-shot play
 * counts before and after to tell whether a client heard the pickup. The health run also covers an
 * untagged crate and a second client, seen first remotely and then as the local client. The weapon
 * run checks the inventory and animator after each pickup and switch, and the item run prints item
 * definitions and their IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraGameSystem.CharacterController.Camera;
using FenmeVio.UltraGameSystem.Inventory;
using FenmeVio.UltraGameSystem.Inventory.Items.Weapons;
using Unity.Netcode;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Health pickups, weapon pickups with switching, and item definitions.
    /// </summary>
    public static class PickupsScene
    {
        public static void Run()
        {
            RunHealthPickups();
            RunWeaponPickups();
            RunItemDefinitions();
        }

        /// <summary>
        /// A fresh scene: ground, the main camera with its CameraController, and a NetworkManager
        /// started as host.
        /// </summary>
        public static NetworkManager BuildWorld()
        {
            Host.Reset();
            var ground = new GameObject("Ground");
            // Centred half a metre down and 1 m tall, the ground's top is at y = 0; it is 100 m
            // across x and 200 m along z.
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 200f);

            var camera = new GameObject("Main Camera");
            camera.AddComponent<UnityEngine.Camera>();
            camera.AddComponent<CameraController>();

            var manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            // The host is started here, so later SpawnPlayer and BuildPickup calls can spawn their
            // objects at once.
            manager.StartHost();
            return manager;
        }

        /// <summary>
        /// An unspawned player character (tag Player) with a child CharacterWeapon, inactive until
        /// held, per weapon given.
        /// </summary>
        public static GameObject BuildPlayer(string name, Vector3 position, params (string name, int id, int animatorID, int gripID)[] weapons)
        {
            // Added in the order Awake needs them, as a loaded scene has them all.
            var player = new GameObject(name) { tag = "Player" };
            player.transform.position = position;
            player.AddComponent<NetworkObject>();
            player.AddComponent<UnityEngine.CharacterController>();
            player.AddComponent<PlayerInput>();
            player.AddComponent<Health>();
            player.AddComponent<Animator>();
            player.AddComponent<IKController>();
            player.AddComponent<CharacterLocomotion>();
            // Each tuple gives a weapon's name, ID, animator ID and grip ID, in that order.
            foreach (var (weaponName, id, animatorID, gripID) in weapons)
            {
                var weapon = new GameObject(weaponName);
                // Passing false keeps the local placement; the weapon then sits 0.3 m right, 0.4 m
                // up and 0.5 m ahead of the player.
                weapon.transform.SetParent(player.transform, false);
                weapon.transform.localPosition = new Vector3(0.3f, 0.4f, 0.5f);
                var characterWeapon = weapon.AddComponent<CharacterWeapon>();
                Host.SetField(characterWeapon, "m_ID", id);
                Host.SetField(characterWeapon, "m_AnimatorID", animatorID);
                Host.SetField(characterWeapon, "m_AnimatorGripID", gripID);
                weapon.SetActive(false);
            }
            // Inventory, animator and shooter are added only after the weapon children exist,
            // following the order the comment above gives.
            player.AddComponent<CharacterInventory>();
            player.AddComponent<CharacterAnimator>();
            player.AddComponent<CharacterWeaponShooter>();
            return player;
        }

        /// <summary>
        /// BuildPlayer with the health set, spawned as the client's player object.
        /// </summary>
        public static GameObject SpawnPlayer(string name, Vector3 position, float health, ulong clientId, params (string, int, int, int)[] weapons)
        {
            var player = BuildPlayer(name, position, weapons);
            // Health is written before spawning, so the spawned object starts with this value; the
            // health run starts Player 1 at 40.
            Host.SetField(player.GetComponent<Health>(), "m_Value", health);
            // Makes the character the given client's player object; client 0 is the host's own
            // client.
            player.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
            return player;
        }

        /// <summary>
        /// An untagged solid crate sliding at the velocity.
        /// </summary>
        public static GameObject BuildCrate(Vector3 position, Vector3 velocity)
        {
            var crate = new GameObject("Crate");
            crate.transform.position = position;
            crate.AddComponent<BoxCollider>();
            var body = crate.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.linearVelocity = velocity;
            return crate;
        }

        /// <summary>
        /// A spawned HealthPickup: a 1 m trigger box at the position.
        /// </summary>
        public static HealthPickup BuildHealthPickup(Vector3 position, float amount, AudioClip clip)
        {
            return BuildPickup<HealthPickup>(position, clip, "m_HealthAmount", amount);
        }

        /// <summary>
        /// A spawned CharacterWeaponPickup of a weapon prefab (an inactive object) with the ID.
        /// </summary>
        public static CharacterWeaponPickup BuildWeaponPickup(Vector3 position, string weaponName, int id)
        {
            var prefab = new GameObject(weaponName);
            // The prefab stays inactive, so no live weapon sits in the scene; the pickup only
            // holds its CharacterWeapon.
            prefab.SetActive(false);
            var weapon = prefab.AddComponent<CharacterWeapon>();
            Host.SetField(weapon, "m_ID", id);
            // A null clip is passed, so weapon pickups have no pickup sound set.
            return BuildPickup<CharacterWeaponPickup>(position, null, "m_WeaponToPickup", weapon);
        }

        private static T BuildPickup<T>(Vector3 position, AudioClip clip, string field, object value) where T : MPPickup
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.position = position;
            // A default BoxCollider is 1 m on each side; as a trigger it reports overlaps without
            // blocking the player.
            go.AddComponent<BoxCollider>().isTrigger = true;
            var networkObject = go.AddComponent<NetworkObject>();
            var pickup = go.AddComponent<T>();
            Host.SetField(pickup, "m_PickupAudioClip", clip);
            Host.SetField(pickup, field, value);
            // The object is spawned only after the clip and value fields are set, so it goes live
            // with its settings.
            networkObject.Spawn();
            return pickup;
        }

        /// <summary>
        /// Holds the move stick straight ahead for the seconds, then lets go.
        /// </summary>
        public static void Walk(GameObject player, float seconds)
        {
            var action = player.GetComponent<PlayerInput>().Actions.Player.Move;
            // (0, 1) is full forward on the move stick.
            action.SetValue(new Vector2(0f, 1f));
            Host.RunSeconds(seconds);
            // Releasing the stick and running one more frame lets the character stop before the
            // caller reads its position.
            action.SetValue(Vector2.zero);
            Host.RunFrames(1);
        }

        /// <summary>
        /// How many times the clip was heard in this process (one-shot sounds at a point).
        /// </summary>
        public static int TimesHeard(AudioClip clip) =>
            UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Sum(s => s.PlayedClips.Count(c => c == clip));

        /// <summary>
        /// Unity's == null is true for a destroyed pickup, so "gone" means destroyed and "hidden"
        /// means deactivated.
        /// </summary>
        private static string Present(MPPickup pickup) => pickup == null ? "gone" : pickup.gameObject.activeSelf ? "still there" : "hidden";

        private static void RunHealthPickups()
        {
            Console.WriteLine("== health pickups ==");
            var manager = BuildWorld();
            // 44100 * 600 samples at 44100 Hz on one channel make a 600 s clip. All health pickups
            // share it, so TimesHeard counts them together.
            var clip = AudioClip.Create("pickup", 44100 * 600, 1, 44100, false);
            var player = SpawnPlayer("Player 1", new Vector3(0f, 1f, 0f), 40f, 0);
            var health = player.GetComponent<Health>();
            // The pickups sit on the player's line at z = 3, 6, 9 and 12 with +25, +50, +25 and
            // -30; each label names the case it covers.
            var lane = new[] { (25f, 3f, "+25"), (50f, 6f, "+50"), (25f, 9f, "+25 at full health"), (-30f, 12f, "-30") }
                .Select(p => (BuildHealthPickup(new Vector3(0f, 1f, p.Item2), p.Item1, clip), p.Item2, p.Item3)).ToArray();
            // One frame passes after spawning, before any walking starts.
            Host.RunFrames(1);

            Console.WriteLine($"Player 1 health before: {health.Value}/{health.MaxValue}");
            foreach (var (pickup, z, label) in lane)
            {
                int heard = TimesHeard(clip);
                // The time assumes 3 m/s and adds 0.1 s to carry the player past the pickup. From
                // z = 0 to 3 that is 3 / 3 + 0.1 = 1.1 s, ending near z = 3.3; the next leg is (6
                // - 3.3) / 3 + 0.1 = 1.0 s.
                Walk(player, (z - player.transform.position.z) / 3f + 0.1f);
                // A count above the earlier reading means the clip played during that walk.
                Console.WriteLine($"walked to z={player.transform.position.z:0.0} through pickup {label}: health {health.Value}, pickup {Present(pickup)}, client 0 heard it: {TimesHeard(clip) > heard}");
            }

            // The crate starts 5 m to the side and moves at 3 m/s along z, so in 1.5 s it passes
            // the pickup at z = 3 and ends near z = 4.5.
            var crate = BuildCrate(new Vector3(5f, 1f, 0f), new Vector3(0f, 0f, 3f));
            var crateTarget = BuildHealthPickup(new Vector3(5f, 1f, 3f), 25f, clip);
            Host.RunSeconds(1.5f);
            Console.WriteLine($"untagged crate slid through a +25 pickup to z={crate.transform.position.z:0.0}: pickup {Present(crateTarget)}");

            // A second client's damaged player, seen from client 0 and then from its own client.
            ulong client = manager.ConnectClient();
            // Player 2 belongs to the new client, starts at 50 health and has its own lane at x =
            // -5, with pickups at z = 3 and z = 6.
            var other = SpawnPlayer("Player 2", new Vector3(-5f, 1f, 0f), 50f, client);
            var first = BuildHealthPickup(new Vector3(-5f, 1f, 3f), 25f, clip);
            var second = BuildHealthPickup(new Vector3(-5f, 1f, 6f), 25f, clip);
            int before = TimesHeard(clip);
            // Acting as client 0, Player 2's pose arrives over the network frame by frame.
            for (int i = 0; i < 60; i++)
            {
                // The transform is moved directly, as a received pose would move it, with no
                // input: 60 steps of 0.06 m carry it 3.6 m, past z = 3 but short of z = 6.
                other.transform.position += new Vector3(0f, 0f, 0.06f);
                Host.RunFrames(1);
            }
            Console.WriteLine($"Player 2 (client {client}) moved to z={other.transform.position.z:0.0}: health {other.GetComponent<Health>().Value}, pickup {Present(first)}, client 0 heard it: {TimesHeard(clip) > before}");

            // From here the new client is the local one, so Walk plays that client's own input and
            // TimesHeard shows what that client hears.
            manager.SetLocalClient(client);
            before = TimesHeard(clip);
            // At the 3 m/s the walk times assume, 1.2 s carries Player 2 from about z = 3.6 to
            // about 7.2, past the second pickup at z = 6.
            Walk(other, 1.2f);
            Console.WriteLine($"as client {client}, Player 2 walked to z={other.transform.position.z:0.0}: health {other.GetComponent<Health>().Value}, pickup {Present(second)}, client {client} heard it: {TimesHeard(clip) > before}");
        }

        private static void RunWeaponPickups()
        {
            Console.WriteLine();
            Console.WriteLine("== weapon pickups and switching ==");
            BuildWorld();
            // Rifle has ID 0 with animator and grip IDs 2; Pistol has ID 1 with animator and grip
            // IDs 1.
            var player = SpawnPlayer("Player 1", new Vector3(0f, 1f, 0f), 100f, 0, ("Rifle", 0, 2, 2), ("Pistol", 1, 1, 1));
            var inventory = player.GetComponent<CharacterInventory>();
            var animator = player.GetComponent<Animator>();
            var actions = player.GetComponent<PlayerInput>().Actions.Player;

            // The pickup IDs match the child weapons' IDs, and the second Rifle pickup repeats ID
            // 0 to show a duplicate pickup.
            var rifleFirst = BuildWeaponPickup(new Vector3(0f, 1f, 3f), "Rifle", 0);
            var rifleAgain = BuildWeaponPickup(new Vector3(0f, 1f, 6f), "Rifle", 0);
            var pistolPickup = BuildWeaponPickup(new Vector3(0f, 1f, 9f), "Pistol", 1);
            // ShooterBase counts a weapon as last used at time 0, so play runs a second first.
            Host.RunSeconds(1f);

            void Show(string what)
            {
                var equipped = inventory.GetEquippedWeapon();
                // The held IDs are a private list, printed in the order the inventory keeps them.
                var held = Host.GetField<List<int>>(inventory, "m_HeldWeaponIDs");
                Console.WriteLine($"{what}: inventory holds IDs [{string.Join(", ", held)}], equipped {(equipped ? equipped.name : "nothing")}, " +
                    $"animator WeaponType {animator.GetInteger("WeaponType")} WeaponGrip {animator.GetInteger("WeaponGrip")}, left hand IK weight {animator.GetIKPositionWeight(AvatarIKGoal.LeftHand)}");
            }

            Show("start");
            foreach (var (pickup, label, z) in new[] { (rifleFirst, "Rifle", 3f), (rifleAgain, "Rifle again", 6f), (pistolPickup, "Pistol", 9f) })
            {
                // Same timing as the health lane: 1.1 s reaches past z = 3, then about 1 s for
                // each 3 m after that.
                Walk(player, (z - player.transform.position.z) / 3f + 0.1f);
                Show($"walked through the {label} pickup (pickup {Present(pickup)})");
            }

            // Each key is tapped and read after a frame, in the order previous, next, then item
            // keys 1, 2 and 0.
            foreach (var (key, label) in new[] { (actions.Previous, "previous"), (actions.Next, "next"), (actions.Item[1], "key 1"), (actions.Item[2], "key 2"), (actions.Item[0], "key 0") })
            {
                WeaponsScene.Tap(key);
                Host.RunFrames(1); // the next frame's IK pass takes the new hand targets
                Show(label);
            }
        }

        private static void RunItemDefinitions()
        {
            Console.WriteLine();
            Console.WriteLine("== item definitions ==");
            // Starts clean; this run works with asset instances only and creates no scene objects.
            Host.Reset();
            var apple = ScriptableObject.CreateInstance<ItemType>();
            apple.DisplayName = "Apple";
            // DisplayNameFull is printed only after both the name and the article are set.
            apple.IndefiniteArticle = "an";
            Console.WriteLine($"DisplayNameFull: \"{apple.DisplayNameFull}\"");

            var bullet = ScriptableObject.CreateInstance<UnitType>();
            bullet.DisplayName = "5.56 round";
            var magazine = ScriptableObject.CreateInstance<UnitBankType>();
            magazine.DisplayName = "Rifle magazine";
            // The unit, capacity, type and grip are private fields set by name. The printout reads
            // them back through the public properties, along with IsReloadable and
            // RemoveWhenDepleted, which are not set here.
            Host.SetField(magazine, "m_Unit", bullet);
            Host.SetField(magazine, "m_Capacity", 30);
            Host.SetField(magazine, "m_UnitType", UnitBankType.Type.Firearm);
            Host.SetField(magazine, "m_GripType", UnitBankType.Grip.TwoHanded);
            Console.WriteLine($"{magazine.DisplayNameFull}: unit {magazine.Unit.DisplayName}, capacity {magazine.Capacity}, reloadable {magazine.IsReloadable}, remove when depleted {magazine.RemoveWhenDepleted}, type {magazine.UnitType}, grip {magazine.GripType}");

            // All three instances are built with 0, and two share the Apple type, so the printed
            // IDs show what SetUniqueID gives each one, including same-type pairs.
            var instances = new[] { new ItemInstance(apple, 0), new ItemInstance(apple, 0), new ItemInstance(magazine, 0) };
            foreach (var instance in instances)
            {
                instance.SetUniqueID();
            }
            Console.WriteLine($"after SetUniqueID: {string.Join(", ", instances.Select(i => $"{i.Type.DisplayName} #{i.ID}"))}");
        }
    }
}
