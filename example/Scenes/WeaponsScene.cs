/*
 * Builds a host scene where the local player's character fires a hitscan rifle, a burst pistol and
 * a rocket launcher at a target, and prints what each input produces. Build lays out ground, a
 * 1000-health target, a camera and a player prefab inside an inactive holder, makes that prefab
 * the NetworkManager's player prefab and starts the host, then returns a Rig of the spawned copy's
 * components. Run then drives the rig through holstering, firing, a rocket, reloads, aiming, the
 * vertical arc, movement styles, a round freeze and model switches. Later steps rely on the weapon
 * and ammo earlier ones left. Tap, Hold and Look press inputs and advance frames through Host.
 */
using System;
using System.Collections.Generic;
using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Addons.GameModes.Master;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraGameSystem.CharacterController.Camera;
using FenmeVio.UltraGameSystem.Inventory;
using FenmeVio.UltraGameSystem.Inventory.Items.Weapons;
using FenmeVio.UltraGameSystem.Objects;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using MoveStyle = FenmeVio.UltraGameSystem.Character.ICharacterLocomotion.MovementSyle;

namespace Example
{
    /// <summary>
    /// The local player fires a hitscan rifle, a burst pistol and a rocket launcher at a
    /// target, reloads, aims, holsters, and drives its animator.
    /// </summary>
    public static class WeaponsScene
    {
        /// <summary>
        /// Holds components of the spawned player copy, not of the prefab.
        /// </summary>
        public class Rig
        {
            public GameObject Player, RifleHolster;
            public InputSystem_Actions Input;
            public CharacterLocomotion Locomotion;
            public CharacterInventory Inventory;
            public Animator Animator;
            public IKController IK;
            public CharacterWeapon Rifle, Pistol, Launcher;
            public CameraController Camera;
            public Health Target;
        }

        /// <summary>
        /// A target (Health 1000) 10 m ahead, the camera behind the player, whom the host spawns for
        /// client 0 holding rifle 0 (clip 10, 30 rounds, holster copy), pistol 1 (burst) and launcher 2.
        /// </summary>
        public static Rig Build(MoveStyle moveStyle = MoveStyle.ThirdPersonAdventure)
        {
            // Created first; Build reads it back later through NetworkManager.Singleton.
            new GameObject("NetworkManager").AddComponent<NetworkManager>();
            Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 100f));
            // The target stands 10 m ahead of the player's start at the origin, and both its
            // maximum and current health are 1000.
            var target = Box("Target", new Vector3(0f, 1.5f, 10f), new Vector3(2f, 3f, 0.5f)).AddComponent<Health>();
            Set(target, ("m_MaxValue", 1000f), ("m_Value", 1000f));
            var cameraObject = new GameObject("Main Camera");
            cameraObject.AddComponent<UnityEngine.Camera>();
            var camera = cameraObject.AddComponent<CameraController>();
            Set(camera, ("m_Offset", new Vector3(0f, 0.5f, -3.5f)));

            // Prefabs are active children of an inactive holder.
            var prefabs = new GameObject("Prefabs");
            // Children of the inactive holder are templates: the tracer, the rocket and the player
            // itself.
            prefabs.SetActive(false);
            var tracer = Child(prefabs, "Tracer", Vector3.zero);
            tracer.AddComponent<Tracer>();
            var rocket = Child(prefabs, "Rocket", Vector3.zero);
            // The rocket is spawned over the network; Run prints its spawned flag and owner.
            rocket.AddComponent<NetworkObject>();
            rocket.AddComponent<Projectile>();

            var player = Child(prefabs, "Player", new Vector3(0f, 1f, 0f));
            player.AddComponent<UnityEngine.CharacterController>();
            player.AddComponent<NetworkObject>();
            player.AddComponent<PlayerInput>();
            Set(player.AddComponent<CharacterLocomotion>(), ("m_MovementStyle", moveStyle));
            player.AddComponent<Health>();
            player.AddComponent<Animator>();
            player.AddComponent<IKController>();
            player.AddComponent<CharacterAnimator>();
            player.AddComponent<MPPlayerStats>();
            player.AddComponent<MPPlayer>();
            player.AddComponent<MPLocalPlayer>();
            // ID 100 links this holstered copy to the rifle's m_HolsterID and to the
            // GetItemInRootByID lookup in the Rig.
            Set(Child(player, "RifleHolstered", new Vector3(-0.3f, 0.2f, -0.3f)).AddComponent<ItemIdentifier>(), ("m_ID", 100));

            var rifle = Weapon(player, "Rifle", 0, tracer);
            var flash = Child(rifle.gameObject, "MuzzleFlash", new Vector3(0f, 0f, 0.6f));
            // Clip 10 with 30 in reserve and a 0.5 s reload.
            Set(rifle, ("m_HolsterID", 100), ("m_ClipSize", 10), ("m_MaxAmmo", 30), ("m_ReloadDuration", 0.5f), ("m_MuzzleFlash", flash.AddComponent<MuzzleFlash>()));
            // The flash starts hidden; Hold prints whether it is shown after each shot.
            flash.SetActive(false);
            // The pistol fires 3 shots 0.06 s apart per pull, a pull at most every 0.5 s, 5 damage
            // each, clip 12.
            Set(Weapon(player, "Pistol", 1, tracer), ("m_FireMode", ShooterBase.Firemode.Burst), ("m_BurstCount", 3), ("m_BurstDelay", 0.06f),
                ("m_UseRate", 0.5f), ("m_DamageAmount", 5f), ("m_ClipSize", 12));
            // No tracer for the launcher. Its rocket leaves at 20 m/s, one round per clip and a
            // reserve of 0, which Run's reload step calls infinite ammo.
            Set(Weapon(player, "Launcher", 2, null), ("m_Projectile", rocket), ("m_ProjectileFireVelocityMagnitude", 20f), ("m_ClipSize", 1),
                ("m_MaxAmmo", 0), ("m_UseRate", 1f), ("m_MoveInVerticalArc", true));
            player.AddComponent<CharacterWeaponShooter>();
            // The inventory holds weapon IDs 0, 1 and 2.
            Set(player.AddComponent<CharacterInventory>(), ("m_HeldWeaponIDs", new List<int> { 0, 1, 2 }));

            var manager = NetworkManager.Singleton;
            // StartHost spawns a copy of this prefab for client 0; five frames let the copy run
            // its startup.
            manager.NetworkConfig.PlayerPrefab = player;
            manager.StartHost();
            Host.RunFrames(5);

            var spawned = manager.ConnectedClients[0].PlayerObject.gameObject;
            // Passing true includes inactive children such as holstered weapons. The indexes below
            // follow the order the weapons were created: rifle, pistol, launcher.
            var weapons = spawned.GetComponentsInChildren<CharacterWeapon>(true);
            return new Rig
            {
                Player = spawned,
                Input = spawned.GetComponent<PlayerInput>().Actions,
                Locomotion = spawned.GetComponent<CharacterLocomotion>(),
                Inventory = spawned.GetComponent<CharacterInventory>(),
                Animator = spawned.GetComponent<Animator>(),
                IK = spawned.GetComponent<IKController>(),
                Rifle = weapons[0], Pistol = weapons[1], Launcher = weapons[2],
                RifleHolster = ItemIdentifierManager.GetItemInRootByID(spawned.transform, 100),
                Camera = camera,
                Target = target,
            };
        }

        /// <summary>Sets serialized fields by name, as a saved scene would.</summary>
        public static void Set(object target, params (string name, object value)[] fields)
        {
            foreach (var (name, value) in fields)
            {
                Host.SetField(target, name, value);
            }
        }

        private static GameObject Box(string name, Vector3 position, Vector3 size)
        {
            var box = new GameObject(name);
            box.transform.position = position;
            box.AddComponent<BoxCollider>().size = size;
            return box;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name);
            // Not keeping world position, then setting localPosition, places the child relative to
            // its parent.
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>A weapon in the right hand (holstered at start) with fire point and grip.</summary>
        private static CharacterWeapon Weapon(GameObject player, string name, int id, GameObject tracer)
        {
            // All three weapons share the same right-hand position and are told apart by ID.
            var weapon = Child(player, name, new Vector3(0.3f, 0.4f, 0.5f)).AddComponent<CharacterWeapon>();
            var muzzle = Child(weapon.gameObject, "FirePoint", new Vector3(0f, 0f, 0.5f)).transform;
            // The animator ID is the weapon ID plus 1. Shots and tracers start at the same muzzle
            // point with no spread. The sound is a 4410-sample mono clip at 44100 Hz, i.e. 0.1 s.
            Set(weapon, ("m_ID", id), ("m_WeaponName", name), ("m_AnimatorID", id + 1), ("m_FireLocation", muzzle), ("m_TracerLocation", muzzle),
                ("m_Tracer", tracer), ("m_RightHandTarget", Child(weapon.gameObject, "Grip", new Vector3(0f, -0.1f, 0f)).transform),
                ("m_UseRate", 0.1f), ("m_StopUseAbilityDelay", 0.05f), ("m_Spread", 0f),
                ("m_MinRecoilForce", new Vector3(-0.02f, 0.01f, -0.05f)), ("m_MaxRecoilForce", new Vector3(0.02f, 0.03f, -0.02f)),
                ("m_UseAudioClips", new[] { AudioClip.Create(name + "Shot", 4410, 1, 44100, false) }));
            return weapon;
        }

        /// <summary>Presses the action for one frame.</summary>
        public static void Tap(InputAction action)
        {
            // A single frame pressed, which counts as one press of the action.
            action.Press();
            Host.RunFrames(1);
            action.Release();
        }

        public static int Clip(ShooterBase weapon)
        {
            // The clip count is a private field, read by name.
            return Host.GetField<int>(weapon, "m_RemainingClipAmmo");
        }

        private static string Ammo(ShooterBase weapon)
        {
            return $"clip {Clip(weapon)}, reserve {weapon.RemainingAmmo}";
        }

        /// <summary>Prints the locomotion parameters the character animator drives.</summary>
        private static void LocomotionParameters(Animator animator)
        {
            Console.WriteLine($"  animator {animator.name}: Forward={animator.GetFloat("Forward"):0.##}, Strafe={animator.GetFloat("Strafe"):0.##}, " +
                $"IsMoving={animator.GetBool("IsMoving")}, IsRunning={animator.GetBool("IsRunning")}");
        }

        /// <summary>Holds the action (then releases it), printing each shot and reload.</summary>
        private static void Hold(Rig rig, InputAction action, ShooterBase weapon, float seconds, float releasedSeconds = 0.2f)
        {
            action.Press();
            // Frames cover the hold plus the released time: 0.5 s + 0.2 s at a 0.02 s step gives
            // 35 frames. The action is released from about frame 25 on.
            for (int i = 0; i < Mathf.CeilToInt((seconds + releasedSeconds) / Time.fixedDeltaTime); i++)
            {
                if (i * Time.fixedDeltaTime >= seconds)
                {
                    action.Release();
                }
                // Health, clip and the reload flag are read before the frame so changes can be
                // detected after it.
                float health = rig.Target.Value;
                int clip = Clip(weapon);
                bool reloading = rig.Animator.GetBool("IsReloading");
                Host.RunFrames(1);
                // A drop in the clip marks a shot, and only then is a line printed.
                if (clip > Clip(weapon))
                {
                    var tracers = UnityEngine.Object.FindObjectsByType<Tracer>(FindObjectsSortMode.None);
                    // The line includes the last tracer in the found array, the camera shake start
                    // time, the audio clip's playing flag and the muzzle flash if the weapon has
                    // one.
                    Console.WriteLine($"  t={Time.time:0.00} target health {health} -> {rig.Target.Value}, {Ammo(weapon)}, Shots {MPLocalPlayer.Instance.Stats.Get("Shots")}" +
                        (tracers.Length > 0 ? $", tracer to {Host.GetField<Vector3>(tracers[^1], "m_HitPoint")}" : "") +
                        $", shake at t={Host.GetField<float>(rig.Camera, "m_ShakeStartTime"):0.00}, {weapon.AudioSource.clip.name} playing {weapon.AudioSource.isPlaying}" +
                        (weapon.MuzzleFlash != null ? $", flash shown {weapon.MuzzleFlash.gameObject.activeSelf}" : ""));
                }
                // A flip of the IsReloading parameter prints the new state and the IK right hand
                // target.
                if (reloading != rig.Animator.GetBool("IsReloading"))
                {
                    var hand = Host.GetField<Transform>(rig.IK, "m_RightHandTarget");
                    Console.WriteLine($"  t={Time.time:0.00} IsReloading {!reloading}, {Ammo(weapon)}, IK right hand target {(hand != null ? hand.name : "none")}");
                }
            }
        }

        private static void Look(Rig rig, float up, string label, Quaternion rest)
        {
            // One frame of look input, then two frames at zero so the rifle settles before it is
            // measured.
            rig.Input.Player.Look.SetValue(new Vector2(0f, up));
            Host.RunFrames(1);
            rig.Input.Player.Look.SetValue(Vector2.zero);
            Host.RunFrames(2);
            Transform rifle = rig.Rifle.transform;
            // The first angle is between the rifle's rotation and the direction to the look point;
            // the second is its local turn from the rest rotation, which the label caps at 5.
            Console.WriteLine($"  {label}: rifle {Quaternion.Angle(rifle.rotation, Quaternion.LookRotation(rig.Locomotion.LookPosition - rifle.position)):0.0} deg off the look point, " +
                $"turned {Quaternion.Angle(rest, rifle.localRotation):0.0} (max 5)");
        }

        public static void Run()
        {
            Host.Reset();
            var rig = Build();
            var input = rig.Input.Player;
            Console.WriteLine($"Player spawned for client {rig.Player.GetComponent<NetworkObject>().OwnerClientId}; target health {rig.Target.Value}");

            Console.WriteLine($"-- holster: holstered rifle shown {rig.RifleHolster.activeSelf}; key 1 equips the rifle");
            // Item[1] is key 1 and equips the rifle, weapon ID 0; Item[0] is later used to put the
            // weapon away.
            Tap(input.Item[1]);
            Console.WriteLine($"  equipped {rig.Inventory.GetEquippedWeapon().WeaponName}, holstered rifle shown {rig.RifleHolster.activeSelf}");

            Console.WriteLine($"-- hitscan: fire held 0.5 s (use rate 0.1 s, damage 10), {Ammo(rig.Rifle)}");
            // At one shot per 0.1 s, a 0.5 s hold is a few shots from the clip of 10.
            Hold(rig, input.Attack, rig.Rifle, 0.5f);
            Console.WriteLine("-- burst: key 2 equips the pistol (burst of 3, damage 5), one pull");
            Tap(input.Item[2]);
            // One pull of 0.02 s, then 0.5 s released so the whole three-shot burst appears in the
            // prints.
            Hold(rig, input.Attack, rig.Pistol, 0.02f, 0.5f);
            Console.WriteLine($"  the shooter's own health {rig.Player.GetComponent<Health>().Value}: each ray passed through it (\"Hit self\")");

            Console.WriteLine("-- projectile: key 3 equips the launcher, one pull");
            Tap(input.Item[3]);
            // One pull fires the launcher's single round.
            Tap(input.Attack);
            var rocket = UnityEngine.Object.FindFirstObjectByType<Projectile>();
            var rocketObject = rocket.GetComponent<NetworkObject>();
            Console.WriteLine($"  {rocket.name} spawned {rocketObject.IsSpawned}, owner client {rocketObject.OwnerClientId}, at {rocket.transform.position}; {Ammo(rig.Launcher)}");
            // Unity's null check turns false once the rocket object is destroyed, which ends the
            // loop after the hit is printed.
            while (rocket != null)
            {
                Host.RunFrames(5);
                Console.WriteLine($"  t={Time.time:0.00} " + (rocket != null ? $"rocket at {rocket.transform.position}" : $"rocket hit and despawned; target health {rig.Target.Value}"));
            }

            Console.WriteLine("-- reload: the launcher reloads from infinite ammo");
            Tap(input.Reload);
            Console.WriteLine($"  {Ammo(rig.Launcher)}");
            // 1.6 s lets the launcher's reload finish before switching back to the rifle.
            Host.RunSeconds(1.6f);
            Tap(input.Item[1]);
            Console.WriteLine($"-- reload: key 1, reload key with the rifle at {Ammo(rig.Rifle)}");
            // The reload key is held 0.02 s, then 0.6 s released, longer than the rifle's 0.5 s
            // reload.
            Hold(rig, input.Reload, rig.Rifle, 0.02f, 0.6f);
            Console.WriteLine("  fire held until the reserve is gone: auto reload, then a partial one");
            // Four seconds of fire at 0.1 s per shot is longer than the clip and reserve last, so
            // the automatic reload and the final partial one both show.
            Hold(rig, input.Attack, rig.Rifle, 4f);
            // The reload key with no reserve left; the print shows the ammo and whether a reload
            // started.
            Tap(input.Reload);
            Console.WriteLine($"  reload key with no reserve: {Ammo(rig.Rifle)}, IsReloading {rig.Animator.GetBool("IsReloading")}");

            Console.WriteLine("-- aim");
            // The rifle's private rest rotation, against which Look measures its turn.
            var rest = Host.GetField<Quaternion>(rig.Rifle, "m_OriginalGunRotation");
            input.Aim.Press();
            // Aim stays pressed through both Look calls, up 30 and back down 30.
            Look(rig, 30f, "looking up 30", rest);
            Look(rig, -30f, "level", rest);
            input.Aim.Release();
            Console.WriteLine("-- vertical arc: key 3, looking up 30, the launcher moves on its arc");
            Tap(input.Item[3]);
            Console.WriteLine($"  launcher local position {rig.Launcher.transform.localPosition}");
            // Look input for one frame, then 1 s for the launcher to reach its arc position. The
            // printed formula is the rest position plus (0, sin 30, cos 30) × 0.5.
            input.Look.SetValue(new Vector2(0f, 30f));
            Host.RunFrames(1);
            input.Look.SetValue(Vector2.zero);
            Host.RunSeconds(1f);
            Console.WriteLine($"  t={Time.time:0.00} launcher local position {rig.Launcher.transform.localPosition} (rest + (0, sin 30, cos 30) * 0.5)");
            Tap(input.Item[0]);
            Console.WriteLine($"-- holster: key 0, equipped {rig.Inventory.GetEquippedWeapon()?.WeaponName ?? "nothing"}, holstered rifle shown {rig.RifleHolster.activeSelf}");

            Console.WriteLine("-- adventure style: move (-0.8, 0.3), then with sprint");
            input.Move.SetValue(new Vector2(-0.8f, 0.3f));
            Host.RunFrames(2);
            LocomotionParameters(rig.Animator);
            input.Sprint.Press();
            Host.RunFrames(2);
            LocomotionParameters(rig.Animator);
            Console.WriteLine("-- tank control, sprinting: raw input");
            // The movement style is switched at runtime through the same private field Build set.
            Set(rig.Locomotion, ("m_MovementStyle", MoveStyle.ThirdPersonTankControl));
            Host.RunFrames(2);
            LocomotionParameters(rig.Animator);
            Console.WriteLine("-- combat style, sprinting: move (0.5, -0.6)");
            Set(rig.Locomotion, ("m_MovementStyle", MoveStyle.ThirdPersonCombat));
            input.Move.SetValue(new Vector2(0.5f, -0.6f));
            Host.RunFrames(2);
            LocomotionParameters(rig.Animator);
            input.Sprint.Release();

            Console.WriteLine("-- blocked input: the round ends (MPMaster freezes play), then resumes");
            var master = new GameObject("MPMaster").AddComponent<MPMaster>();
            // A 0.1 s round and a 0.2 s pause: the prints come at 0.16 s, inside the pause, and
            // 0.2 s later, after it.
            Set(master, ("m_RoundTime", 0.1f), ("m_PauseTime", 0.2f));
            foreach (float seconds in new[] { 0.16f, 0.2f })
            {
                Host.RunSeconds(seconds);
                Console.WriteLine($"  frozen {master.IsFrozen}, movement allowed {rig.Locomotion.AllowMovementInput}");
                LocomotionParameters(rig.Animator);
            }
            // The master is removed so it cannot freeze the steps after this one.
            UnityEngine.Object.Destroy(master.gameObject);

            Console.WriteLine("-- ability change, then a humanoid and a non-humanoid model");
            // Ability index 4 and int data 2 are printed back from the animator with its
            // AbilityChange flag.
            rig.Player.GetComponent<CharacterAnimator>().UpdateAbilityAnimatorParameters(4, 2);
            Console.WriteLine($"  animator {rig.Animator.name}: AbilityChange={rig.Animator.GetBool("AbilityChange")}, " +
                $"AbilityIndex={rig.Animator.GetInteger("AbilityIndex")}, AbilityIntData={rig.Animator.GetInteger("AbilityIntData")}");
            var human = Child(rig.Player, "HumanModel", Vector3.zero).AddComponent<Animator>();
            // The signal passes the new model object; the forward movement that follows is printed
            // from the human model's animator.
            SignalDispatcher.DispatchSignal(rig.Player, "SwitchCharacterModel", human.gameObject);
            input.Move.SetValue(new Vector2(0f, 1f));
            Host.RunFrames(2);
            LocomotionParameters(human);
            var robot = Child(rig.Player, "RobotModel", Vector3.zero).AddComponent<Animator>();
            // Marked non-humanoid before switching; the last print compares both animators'
            // Forward after moving back.
            robot.isHuman = false;
            SignalDispatcher.DispatchSignal(rig.Player, "SwitchCharacterModel", robot.gameObject);
            input.Move.SetValue(new Vector2(0f, -1f));
            Host.RunFrames(2);
            Console.WriteLine($"  move back: robot Forward {robot.GetFloat("Forward")}, human Forward {human.GetFloat("Forward")}: no animator is driven");
        }
    }
}
