/*
 * Exercises a character rig's weapon, animation and locomotion code through simulated input. Each
 * test resets the host, builds a rig with WeaponsScene, presses input actions and steps frames or
 * seconds, then checks clip counts, target health, animator parameters and network state. Equipped
 * taps an item slot before the test acts. The tests pair slot 1 with the rifle, slot 2 with the
 * pistol, slot 3 with the launcher and slot 0 with no weapon. Fire is the shared way to hold the
 * trigger and measure how many rounds a weapon spent.
 */
using Example;
using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Addons.GameModes.Master;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraGameSystem.Inventory.Items.Weapons;
using FenmeVio.UltraGameSystem.Objects;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using MoveStyle = FenmeVio.UltraGameSystem.Character.ICharacterLocomotion.MovementSyle;

namespace Tests
{
    public class WeaponsTests
    {
        /// <summary>
        /// Builds a fresh rig and taps the given item slot key, so the weapon in that slot is in
        /// hand before the test fires.
        /// </summary>
        private static WeaponsScene.Rig Equipped(int key)
        {
            var rig = WeaponsScene.Build();
            WeaponsScene.Tap(rig.Input.Player.Item[key]);
            return rig;
        }

        /// <summary>Holds fire for the frames (then 3 more released), returning how many rounds left the clip.</summary>
        private static int Fire(WeaponsScene.Rig rig, int frames)
        {
            var weapon = rig.Inventory.GetEquippedWeapon();
            // The clip is sampled before the press, so the first frame's shot is measured against
            // the full clip.
            int clip = WeaponsScene.Clip(weapon), reserve = weapon.RemainingAmmo, fired = 0;
            rig.Input.Player.Attack.Press();
            // The three extra frames after release let a shot landing on or just after the release
            // frame still be counted; Fire(rig, 1) runs four frames, with the trigger held only
            // during the first.
            for (int i = 0; i < frames + 3; i++)
            {
                if (i == frames)
                {
                    rig.Input.Player.Attack.Release();
                }
                Host.RunFrames(1);
                int now = WeaponsScene.Clip(weapon);
                // Only a drop in the clip counts, so a reload that raises it adds zero: going from
                // 10 to 9 adds 1, while going from 0 to 10 adds nothing, which keeps auto-reload
                // runs at 10 shots.
                fired += now < clip ? clip - now : 0;
                clip = now;
            }
            return fired;
        }

        /// <summary>
        /// The target starts at 1000 and one rifle hit takes 10, leaving 990. The shooter's own
        /// health staying at 100 shows the ray passed through the shooter. Besides damage, the shot
        /// must start a camera shake and play the rifle's shot clip.
        /// </summary>
        [Fact]
        public void HitscanShotThroughTheShooterDamagesTheTarget()
        {
            Host.Reset();
            var rig = Equipped(1);
            var playerHealth = rig.Player.GetComponent<Health>();

            Assert.Equal(1, Fire(rig, 1));

            Assert.Equal(990f, rig.Target.Value);
            Assert.Equal(100f, playerHealth.Value);
            Assert.Equal(9, WeaponsScene.Clip(rig.Rifle));
            // Fire() counts the shot through MPLocalPlayer and the server's hitscan counts it again.
            Assert.Equal(2, (int)MPLocalPlayer.Instance.Stats.Get("Shots"));
            Assert.True(Host.GetField<float>(rig.Camera, "m_ShakeStartTime") > 0f);
            Assert.Equal("RifleShot", rig.Rifle.AudioSource.clip.name);
            Assert.True(rig.Rifle.AudioSource.isPlaying);
        }

        /// <summary>
        /// The tracer is looked up after one held frame, and its recorded hit point is checked on z
        /// only, to three decimals.
        /// </summary>
        [Fact]
        public void TracerTravelsToTheHitPointAndIsDestroyed()
        {
            Host.Reset();
            var rig = Equipped(1);
            rig.Input.Player.Attack.Press();
            Host.RunFrames(1);
            rig.Input.Player.Attack.Release();
            var tracer = Object.FindFirstObjectByType<Tracer>();

            Assert.Equal(9.75f, Host.GetField<Vector3>(tracer, "m_HitPoint").z, 3);
            Assert.True(rig.Rifle.MuzzleFlash.gameObject.activeSelf);
            Host.RunSeconds(0.2f);
            // Unity's overloaded == reports a destroyed object as null, so this checks that the
            // tracer was destroyed within 0.2 s, the same window in which the muzzle flash turns
            // off.
            Assert.True(tracer == null);
            Assert.False(rig.Rifle.MuzzleFlash.gameObject.activeSelf);
        }

        /// <summary>
        /// A rocket must be a spawned network object owned by the same client as the shooting
        /// player. After five frames it has moved more than 1.5 units along z, and within a second
        /// it has hit and been destroyed, taking 25 from the 1000-health target. Shots counts 1
        /// here, against 2 for the hitscan rifle.
        /// </summary>
        [Fact]
        public void ProjectileIsSpawnedOwnedByTheShooterFliesAndDamages()
        {
            Host.Reset();
            var rig = Equipped(3);
            WeaponsScene.Tap(rig.Input.Player.Attack);
            var rocket = Object.FindFirstObjectByType<Projectile>();
            var networkObject = rocket.GetComponent<NetworkObject>();
            Vector3 start = rocket.transform.position;

            Assert.True(networkObject.IsSpawned);
            Assert.Equal(rig.Player.GetComponent<NetworkObject>().OwnerClientId, networkObject.OwnerClientId);
            Host.RunFrames(5);
            Assert.True(rocket.transform.position.z > start.z + 1.5f);

            Host.RunSeconds(1f);
            Assert.True(rocket == null);
            Assert.Equal(975f, rig.Target.Value);
            Assert.Equal(1, (int)MPLocalPlayer.Instance.Stats.Get("Shots"));
        }

        /// <summary>
        /// Damaging the target by 980 leaves 20 of its 1000, below the rocket's 25, so the rocket
        /// kills it. The Die signal's argument must be the player that owns the rocket, not the
        /// rocket itself.
        /// </summary>
        [Fact]
        public void ProjectileKillIsCreditedToItsOwnersPlayer()
        {
            Host.Reset();
            var rig = Equipped(3);
            GameObject killer = null;
            SignalDispatcher.RegisterSignal<GameObject>(rig.Target.gameObject, "Die", attacker => killer = attacker);
            rig.Target.Damage(980f);

            WeaponsScene.Tap(rig.Input.Player.Attack);
            Host.RunSeconds(1f);

            Assert.Same(rig.Player, killer);
        }

        /// <summary>
        /// With the target inactive the rocket hits nothing, so only its lifetime ends it: it is
        /// still present at 4.9 s and gone by 5.1 s.
        /// </summary>
        [Fact]
        public void ProjectileThatHitsNothingIsDespawnedAfterItsLifetime()
        {
            Host.Reset();
            var rig = Equipped(3);
            rig.Target.gameObject.SetActive(false);
            WeaponsScene.Tap(rig.Input.Player.Attack);
            var rocket = Object.FindFirstObjectByType<Projectile>();

            Host.RunSeconds(4.9f);
            Assert.False(rocket == null);
            Host.RunSeconds(0.2f);
            Assert.True(rocket == null);
        }

        /// <summary>
        /// Eleven held frames give three shots at the 0.1 s use rate, leaving 7 of 10 rounds.
        /// Reloading moves 3 from the 20-round reserve, giving 10 and 17. During the reload the
        /// animator flag is set and the right-hand IK target is cleared; after 0.5 s the flag is
        /// off and the hand returns to the Grip transform.
        /// </summary>
        [Fact]
        public void ReloadRefillsTheClipWhileTheAnimatorReloadsWithoutIK()
        {
            Host.Reset();
            var rig = Equipped(1);
            Fire(rig, 11);
            Assert.Equal(7, WeaponsScene.Clip(rig.Rifle));

            WeaponsScene.Tap(rig.Input.Player.Reload);

            Assert.Equal(10, WeaponsScene.Clip(rig.Rifle));
            Assert.Equal(17, rig.Rifle.RemainingAmmo);
            Assert.True(rig.Animator.GetBool("IsReloading"));
            Assert.Null(Host.GetField<Transform>(rig.IK, "m_RightHandTarget"));
            Host.RunSeconds(0.5f);
            Assert.False(rig.Animator.GetBool("IsReloading"));
            Assert.Equal("Grip", Host.GetField<Transform>(rig.IK, "m_RightHandTarget").name);
        }

        /// <summary>
        /// A full clip refuses to reload. Twenty-one held frames fire five rounds, leaving 5; with
        /// the reserve cut to 3 the reload takes all 3, so the clip reaches 8 and the reserve 0.
        /// Once that reload has finished, the empty reserve makes Reload return false without
        /// starting the animation again.
        /// </summary>
        [Fact]
        public void ReloadTakesWhatTheReserveHasAndNothingWithoutReserveOrWithAFullClip()
        {
            Host.Reset();
            var rig = Equipped(1);
            Assert.False(rig.Rifle.Reload());

            Fire(rig, 21);
            rig.Rifle.RemainingAmmo = 3;
            Assert.True(rig.Rifle.Reload());
            Assert.Equal(8, WeaponsScene.Clip(rig.Rifle));
            Assert.Equal(0, rig.Rifle.RemainingAmmo);

            Host.RunSeconds(0.6f);
            Assert.False(rig.Rifle.Reload());
            Assert.False(rig.Animator.GetBool("IsReloading"));
        }

        /// <summary>
        /// The launcher holds a single round: firing empties it and a reload brings it back to 1.
        /// </summary>
        [Fact]
        public void InfiniteAmmoReloadsForever()
        {
            Host.Reset();
            var rig = Equipped(3);
            WeaponsScene.Tap(rig.Input.Player.Attack);
            Assert.Equal(0, WeaponsScene.Clip(rig.Launcher));
            WeaponsScene.Tap(rig.Input.Player.Reload);
            Assert.Equal(1, WeaponsScene.Clip(rig.Launcher));
        }

        /// <summary>
        /// With auto reload the emptied clip refills 10 from the 20-round reserve, leaving 10 and
        /// 10. Without it the clip stays at 0 and the reserve stays at 20. Because Fire counts only
        /// drops, both cases report 10.
        /// </summary>
        [Theory]
        [InlineData(true, 10, 10)]
        [InlineData(false, 0, 20)]
        public void AnEmptyClipReloadsItselfOnlyWithAutoReload(bool autoReload, int clip, int reserve)
        {
            Host.Reset();
            var rig = Equipped(1);
            Host.SetField(rig.Rifle, "m_AutoReload", autoReload);

            // The clip's 10 rounds; the next try reloads instead of firing when AutoReload.
            Assert.Equal(10, Fire(rig, 55));
            Assert.Equal(clip, WeaponsScene.Clip(rig.Rifle));
            Assert.Equal(reserve, rig.Rifle.RemainingAmmo);
        }

        // Fire rate and burst
        [Fact]
        public void AutomaticFireShootsOncePerUseRate()
        {
            Host.Reset();
            var rig = Equipped(1);
            // One second held at a use rate of 0.1 s.
            Assert.Equal(10, Fire(rig, 47));
            // Ten hits of 10 each bring the target from 1000 to 900.
            Assert.Equal(900f, rig.Target.Value);
        }

        /// <summary>
        /// In semi-automatic mode, holding the trigger for 47 frames fires once and a second pull
        /// fires once more, so the count follows presses, not use-rate intervals.
        /// </summary>
        [Fact]
        public void SemiAutomaticFiresOncePerPull()
        {
            Host.Reset();
            var rig = Equipped(1);
            Host.SetField(rig.Rifle, "m_FireMode", ShooterBase.Firemode.SemiAutomatic);

            Assert.Equal(1, Fire(rig, 47));
            Assert.Equal(1, Fire(rig, 47));
        }

        /// <summary>
        /// With a 0.1 s hitscan delay the tap does no damage at once; the 10 damage lands within
        /// the next 0.2 s.
        /// </summary>
        [Fact]
        public void DelayedHitscanHitsAfterItsDelay()
        {
            Host.Reset();
            var rig = Equipped(1);
            Host.SetField(rig.Rifle, "m_HitscanFireDelay", 0.1f);

            WeaponsScene.Tap(rig.Input.Player.Attack);
            Assert.Equal(1000f, rig.Target.Value);
            Host.RunSeconds(0.2f);
            Assert.Equal(990f, rig.Target.Value);
        }

        /// <summary>
        /// The first pull drops the pistol clip by one in the first frame and by three within 0.2
        /// s, taking 15 from the target. A second pull straight after fires nothing, because the
        /// use rate has not yet elapsed.
        /// </summary>
        [Fact]
        public void BurstFiresItsCountPerPullAndWaitsTheUseRate()
        {
            Host.Reset();
            var rig = Equipped(2);
            WeaponsScene.Tap(rig.Input.Player.Attack);
            Host.RunFrames(1);
            Assert.Equal(11, WeaponsScene.Clip(rig.Pistol));
            Host.RunSeconds(0.2f);
            Assert.Equal(9, WeaponsScene.Clip(rig.Pistol));
            Assert.Equal(985f, rig.Target.Value);

            WeaponsScene.Tap(rig.Input.Player.Attack);
            Host.RunSeconds(0.2f);
            Assert.Equal(9, WeaponsScene.Clip(rig.Pistol));

            // A clip shorter than the burst fires what it holds.
            Host.SetField(rig.Pistol, "m_RemainingClipAmmo", 2);
            // Waiting 0.5 s lets the use rate pass before the two-round clip is tried with a full
            // burst.
            Host.RunSeconds(0.5f);
            WeaponsScene.Tap(rig.Input.Player.Attack);
            Host.RunSeconds(0.2f);
            Assert.Equal(0, WeaponsScene.Clip(rig.Pistol));
        }

        /// <summary>
        /// An unequipped rifle shows its holstered copy. Equipping slot 1 hides the copy and sets
        /// WeaponType to 1; slot 0 puts the rifle away, shows the copy again and returns WeaponType
        /// to 0.
        /// </summary>
        [Fact]
        public void EquippingHidesTheHolsteredCopyAndHolsteringShowsIt()
        {
            Host.Reset();
            var rig = WeaponsScene.Build();
            Assert.True(rig.RifleHolster.activeSelf);

            WeaponsScene.Tap(rig.Input.Player.Item[1]);
            Assert.False(rig.RifleHolster.activeSelf);
            Assert.Equal(1, rig.Animator.GetInteger("WeaponType"));

            WeaponsScene.Tap(rig.Input.Player.Item[0]);
            Assert.True(rig.RifleHolster.activeSelf);
            Assert.Null(rig.Inventory.GetEquippedWeapon());
            Assert.Equal(0, rig.Animator.GetInteger("WeaponType"));
        }

        /// <summary>
        /// Three frames of upward look move the look point, then aim is held for two frames. With
        /// no look change the rifle lines up with the look point within 0.1°. With 10 per frame and
        /// a 5° limit, it stops exactly 5° from its rest rotation and stays more than 20° off
        /// target. A limit of -1 is expected to impose no clamp, so the rifle reaches the target.
        /// </summary>
        [Theory]
        [InlineData(0f, 5f, false)]
        [InlineData(10f, 5f, true)]
        [InlineData(10f, -1f, false)]
        public void AimingTurnsTowardTheLookPointNoFurtherThanTheMaxDeviation(float lookUpPerFrame, float maxDeviation, bool clamped)
        {
            Host.Reset();
            var rig = Equipped(1);
            Host.SetField(rig.Rifle, "m_MaxLookDeviation", maxDeviation);
            var rest = rig.Rifle.transform.localRotation;
            rig.Input.Player.Look.SetValue(new Vector2(0f, lookUpPerFrame));
            Host.RunFrames(3);
            rig.Input.Player.Look.SetValue(Vector2.zero);
            rig.Input.Player.Aim.Press();
            Host.RunFrames(2);

            Transform rifle = rig.Rifle.transform;
            float offTarget = Quaternion.Angle(rifle.rotation, Quaternion.LookRotation(rig.Locomotion.LookPosition - rifle.position));
            if (clamped)
            {
                Assert.Equal(5f, Quaternion.Angle(rest, rifle.localRotation), 2);
                Assert.True(offTarget > 20f);
            }
            else
            {
                Assert.True(offTarget < 0.1f);
            }
        }

        /// <summary>
        /// After one frame of upward look and three seconds to settle, the launcher's offset from
        /// its rest position is 0.5 units long at 30° above forward: 0.5 × sin 30° = 0.25 up and
        /// 0.5 × cos 30° ≈ 0.433 forward.
        /// </summary>
        [Fact]
        public void VerticalArcFollowsTheCameraPitch()
        {
            Host.Reset();
            var rig = Equipped(3);
            Vector3 rest = Host.GetField<Vector3>(rig.Launcher, "m_OriginalGunPosition");
            rig.Input.Player.Look.SetValue(new Vector2(0f, 30f));
            Host.RunFrames(1);
            rig.Input.Player.Look.SetValue(Vector2.zero);
            Host.RunSeconds(3f);

            Vector3 offset = rig.Launcher.transform.localPosition - rest;
            Assert.Equal(0.25f, offset.y, 2);
            Assert.Equal(0.433f, offset.z, 2);
        }

        /// <summary>
        /// Adventure style reports the larger input axis as Forward with no Strafe: (-0.8, 0.3)
        /// gives 0.8, (0.2, -0.6) gives 0.6, and sprinting doubles the first to 1.6. Combat and
        /// tank styles map y to Forward and x to Strafe. In tank style, sprinting leaves the values
        /// unscaled even though IsRunning is set.
        /// </summary>
        [Theory]
        [InlineData(MoveStyle.ThirdPersonAdventure, -0.8f, 0.3f, false, 0.8f, 0f)]
        [InlineData(MoveStyle.ThirdPersonAdventure, 0.2f, -0.6f, false, 0.6f, 0f)]
        [InlineData(MoveStyle.ThirdPersonAdventure, -0.8f, 0.3f, true, 1.6f, 0f)]
        [InlineData(MoveStyle.ThirdPersonCombat, -0.8f, 0.3f, false, 0.3f, -0.8f)]
        [InlineData(MoveStyle.ThirdPersonTankControl, -0.8f, 0.3f, true, 0.3f, -0.8f)]
        public void LocomotionParametersFollowTheMoveStyle(MoveStyle style, float x, float y, bool sprint, float forward, float strafe)
        {
            Host.Reset();
            var rig = WeaponsScene.Build(style);
            rig.Input.Player.Move.SetValue(new Vector2(x, y));
            if (sprint)
            {
                rig.Input.Player.Sprint.Press();
            }
            Host.RunFrames(2);

            Assert.Equal(forward, rig.Animator.GetFloat("Forward"), 3);
            Assert.Equal(strafe, rig.Animator.GetFloat("Strafe"), 3);
            Assert.True(rig.Animator.GetBool("IsMoving"));
            Assert.Equal(sprint, rig.Animator.GetBool("IsRunning"));
        }

        /// <summary>
        /// A round time of 0.1 s followed by a 0.2 s pause has the master frozen at 0.16 s.
        /// Freezing zeroes Forward and clears IsMoving only once: a Forward set by hand afterwards
        /// stays at 5 across frames. When the pause ends, the held forward input drives Forward
        /// back to 1.
        /// </summary>
        [Fact]
        public void BlockedInputResetsTheParametersOnceUntilReleased()
        {
            Host.Reset();
            var rig = WeaponsScene.Build();
            rig.Input.Player.Move.SetValue(new Vector2(0f, 1f));
            Host.RunFrames(2);
            var master = new GameObject("MPMaster").AddComponent<MPMaster>();
            Host.SetField(master, "m_RoundTime", 0.1f);
            Host.SetField(master, "m_PauseTime", 0.2f);
            Host.RunSeconds(0.16f);

            Assert.True(master.IsFrozen);
            Assert.Equal(0f, rig.Animator.GetFloat("Forward"));
            Assert.False(rig.Animator.GetBool("IsMoving"));
            rig.Animator.SetFloat(Animator.StringToHash("Forward"), 5f);
            Host.RunFrames(2);
            Assert.Equal(5f, rig.Animator.GetFloat("Forward"));

            Host.RunSeconds(0.2f);
            Assert.False(master.IsFrozen);
            Assert.Equal(1f, rig.Animator.GetFloat("Forward"));
        }

        /// <summary>
        /// Switching to a humanoid model moves parameter updates onto the new animator, including
        /// the ability index, the ability data and the change flag. A non-humanoid model leaves the
        /// character with no animator, so the robot's Forward stays 0 and the old human's stays at
        /// the earlier 1 despite backward input.
        /// </summary>
        [Fact]
        public void SwitchingModelsTakesOnlyHumanoidAnimatorsAndAbilitiesReachIt()
        {
            Host.Reset();
            var rig = WeaponsScene.Build();
            var human = new GameObject("Human").AddComponent<Animator>();
            var robot = new GameObject("Robot").AddComponent<Animator>();
            robot.isHuman = false;
            rig.Input.Player.Move.SetValue(new Vector2(0f, 1f));

            SignalDispatcher.DispatchSignal(rig.Player, "SwitchCharacterModel", human.gameObject);
            rig.Player.GetComponent<CharacterAnimator>().UpdateAbilityAnimatorParameters(4, 2);
            Host.RunFrames(2);
            Assert.Equal(1f, human.GetFloat("Forward"));
            Assert.Equal(4, human.GetInteger("AbilityIndex"));
            Assert.Equal(2, human.GetInteger("AbilityIntData"));
            Assert.True(human.GetBool("AbilityChange"));

            SignalDispatcher.DispatchSignal(rig.Player, "SwitchCharacterModel", robot.gameObject);
            rig.Input.Player.Move.SetValue(new Vector2(0f, -1f));
            Host.RunFrames(2);
            Assert.Null(rig.Player.GetComponent<CharacterAnimator>().Animator);
            Assert.Equal(0f, robot.GetFloat("Forward"));
            Assert.Equal(1f, human.GetFloat("Forward"));
        }
    }
}
