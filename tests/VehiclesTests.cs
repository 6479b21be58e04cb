/*
 * Exercises seats, vehicle death, ownership, prediction and a helicopter HUD in a networked
 * session. Session resets the host, builds the world, starts hosting, spawns one player per client
 * beside the car and runs a frame. Players enter and leave the nearest vehicle through Interact.
 * Private fields are set and read through Host.SetField and GetField. Driving input is written
 * straight into the input manager's shared inputs, so a test must zero what it sets. The
 * prediction tests build the world with prediction on and then read the server tick, server
 * position, last processed tick and correction flag.
 */
using System.Reflection;
using Example;
using FenmeVio.UltraGameSystem.Addons.UltraSeatingController;
using FenmeVio.UltraGameSystem.Character;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class VehiclesTests
    {
        /// <summary>A host session with the players of clients 0..count-1 standing at the car's left.</summary>
        private static VehiclesScene.World Session(int players, bool prediction = false)
        {
            Host.Reset();
            var w = VehiclesScene.BuildWorld(prediction);
            w.Network.StartHost();
            // Z offsets for up to three players, all at x = -2.5. Asking for more than three would
            // index past this array.
            float[] z = { 0.3f, -0.9f, 1.5f };
            for (int i = 0; i < players; i++)
            {
                // Client id 0 is the host's own player. Each further player gets a new client id
                // from ConnectClient.
                VehiclesScene.SpawnPlayer(i == 0 ? 0 : w.Network.ConnectClient(), new Vector3(-2.5f, 1f, z[i]));
            }
            Host.RunFrames(1);
            return w;
        }

        /// <summary>
        /// One shared input state for every vehicle. Values set here persist across frames until a
        /// test resets them.
        /// </summary>
        private static RCCP_Inputs Inputs => RCCP_Singleton<RCCP_InputManager>.Instance.inputs;

        [Fact]
        public void InteractNearCarSeatsDriverAndInteractAgainLeaves()
        {
            var w = Session(2);
            Board p0 = VehiclesScene.Player(0);
            Seat driver = w.Car.GetSeats[0];
            var dashboard = new GameObject("Dashboard").AddComponent<AudioListener>();
            // The driver seat's component list holds one AudioListener. The test expects the seat
            // to enable it for its occupant and disable it on exit.
            Host.SetField(driver, "m_Components", new Behaviour[] { dashboard });
            var doors = new System.Collections.Generic.List<bool>();
            w.Car.OpenCloseDoorEvent += doors.Add;

            VehiclesScene.Interact(p0);

            Assert.True(dashboard.enabled);
            // The host's client id 0 is now in the seat. After leaving, the seat reads
            // ulong.MaxValue, its empty value.
            Assert.Equal(0ul, driver.ClientID);
            Assert.Equal(p0.NetworkObjectId, driver.ClientNetworkObjectID);
            Assert.Equal(0ul, Assert.Single(w.Car.GetNetworkPlayersInVehicle));
            Assert.Equal(w.Car.transform, p0.transform.parent);
            // The player is parented to the car and placed within 1 cm of the seat.
            Assert.True(Vector3.Distance(driver.Transform.position, p0.transform.position) < 0.01f);
            Assert.False(p0.GetComponent<UnityEngine.CharacterController>().detectCollisions);
            // Entering as driver lets the car be controlled with its engine running, disables the
            // parked obstacle and switches to the vehicle camera.
            Assert.True(w.Rcc.canControl && w.Rcc.engineRunning && !w.Rcc.externalControl);
            Assert.False(w.ParkedObstacle.enabled);
            Assert.True(w.VehicleCamera.gameObject.activeSelf);
            Assert.False(w.Camera.gameObject.activeSelf);
            var animator = w.Car.GetComponent<Animator>();
            Assert.True(animator.GetBool("OpenCloseDoor") && animator.GetBool("IsOnLeftSide"));
            // The door event fired once, with true.
            Assert.True(Assert.Single(doors));

            VehiclesScene.Interact(p0);

            Assert.Equal(ulong.MaxValue, driver.ClientID);
            Assert.Empty(w.Car.GetNetworkPlayersInVehicle);
            Assert.Null(p0.transform.parent);
            Assert.True(p0.GetComponent<UnityEngine.CharacterController>().detectCollisions);
            Assert.False(w.Rcc.canControl || w.Rcc.engineRunning);
            Assert.True(w.ParkedObstacle.enabled);
            Assert.False(w.VehicleCamera.gameObject.activeSelf);
            Assert.True(w.Camera.gameObject.activeSelf);
            // On exit the player is placed on the car's left, below x = -1.5, with collisions and
            // IK back on.
            Assert.True(p0.transform.position.x < -1.5f);
            Assert.False(dashboard.enabled);
            Assert.True(p0.GetComponent<IKController>().enabled);

            // A passenger seat with its own camera switches to it, and back on leaving.
            var seatCamera = new GameObject("SeatCamera").AddComponent<UnityEngine.Camera>();
            // Player 1 takes the driver seat first, so p0 lands in seat 1, the seat with the
            // override camera.
            Host.SetField(w.Car.GetSeats[1], "m_OverrideCamera", seatCamera);
            VehiclesScene.Interact(VehiclesScene.Player(1));
            VehiclesScene.Interact(p0);
            Assert.True(seatCamera.gameObject.activeSelf);
            Assert.False(w.Camera.gameObject.activeSelf);
            VehiclesScene.Interact(p0);
            Assert.False(seatCamera.gameObject.activeSelf);
            Assert.True(w.Camera.gameObject.activeSelf);
        }

        [Fact]
        public void FrontCollidersOnAboveThresholdAndOffBelow()
        {
            var w = Session(1);
            VehiclesScene.Interact(VehiclesScene.Player(0));

            // Ten frames of full throttle move the car forward, and only the front attack collider
            // is active afterwards.
            Inputs.throttleInput = 1f;
            Host.RunFrames(10);
            Inputs.throttleInput = 0f;
            Assert.Equal("front", VehiclesScene.AttackColliders(w));

            // Ten frames of braking slow the car. One more frame follows before the colliders are
            // read.
            Inputs.brakeInput = 1f;
            Host.RunFrames(10);
            Inputs.brakeInput = 0f;
            Host.RunFrames(1);
            Assert.Equal("none", VehiclesScene.AttackColliders(w));
        }

        [Fact]
        public void DeathEjectsAndKillsOccupantsSpawnsWreckWithVelocityAndDisablesCar()
        {
            var w = Session(2);
            Board p0 = VehiclesScene.Player(0), p1 = VehiclesScene.Player(1);
            VehiclesScene.Interact(p0);
            VehiclesScene.Interact(p1);
            Inputs.throttleInput = 1f;
            Host.RunFrames(10);
            Inputs.throttleInput = 0f;
            // Recorded before the kill, so the wreck can be checked to inherit exactly this
            // velocity.
            Vector3 velocity = w.CarBody.linearVelocity;

            // 1000 damage with no attacker kills the car.
            w.CarHealth.Damage(1000f, null);

            foreach (Board p in new[] { p0, p1 })
            {
                Assert.Null(p.transform.parent);
                Assert.Null(p.SeatLocation);
                Assert.True(p.GetComponent<CharacterLocomotion>().Dead);
            }
            // The seat is cleared along with the ejected, dead occupants.
            Assert.Equal(ulong.MaxValue, w.Car.GetSeats[1].ClientID);
            // Exactly one rigidbody whose name starts with CarWreck must exist.
            var wreck = System.Linq.Enumerable.Single(Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None), r => r.name.StartsWith("CarWreck"));
            Assert.Equal(velocity, wreck.linearVelocity);
            Assert.False(w.Car.gameObject.activeSelf);

            // A dead character ignores the move input.
            Vector3 at = p0.transform.position;
            // The walk target is 3 m ahead, and z must stay unchanged to three decimals.
            VehiclesScene.Walk(p0, at + new Vector3(0f, 0f, 3f));
            Assert.Equal(at.z, p0.transform.position.z, 3);
        }

        [Fact]
        public void Death_OfRemoteControlledDroneEjectsOperatorAndDisablesDrone()
        {
            var w = Session(1);
            Board p0 = VehiclesScene.Player(0);
            var drone = new GameObject("Drone");
            var droneHealth = drone.AddComponent<Health>();
            var station = new GameObject("DroneStation");
            // Kept inactive while private fields are set, so Awake and OnEnable run only after
            // they are filled.
            station.SetActive(false);
            station.transform.position = new Vector3(-4.5f, 1f, 0.3f);
            var source = station.AddComponent<BoardSource>();
            // One seat at the station's origin.
            Host.SetField(source, "m_Seats", VehiclesScene.Seats(station, (Vector3.zero, true, true)));
            Host.SetField(source, "m_DisableColliders", new GameObject[0]);
            Host.SetField(source, "m_RemoteControlledObject", drone);
            station.AddComponent<Unity.Netcode.NetworkObject>();
            station.SetActive(true);
            station.GetComponent<Unity.Netcode.NetworkObject>().Spawn();
            // The player stands 2 m from the station and beside the car, yet it must be seated at
            // the station.
            VehiclesScene.Interact(p0);
            Assert.Equal(station.transform, p0.transform.parent);

            // Killing the drone, not the station, ejects the operator and deactivates only the
            // drone.
            droneHealth.Damage(1000f);

            Assert.Null(p0.SeatLocation);
            Assert.Null(p0.transform.parent);
            Assert.False(drone.activeSelf);
            Assert.True(station.activeSelf);
        }

        [Fact]
        public void Death_WithoutInstaKillEjectsOccupantAlive()
        {
            var w = Session(1);
            Board p0 = VehiclesScene.Player(0);
            // With insta-kill off, the occupant is ejected alive with health still at 100.
            w.Car.InstaKillPlayersOnDeath = false;
            VehiclesScene.Interact(p0);

            w.CarHealth.Damage(1000f, null);

            Assert.Null(p0.transform.parent);
            Assert.Equal(100f, p0.GetComponent<Health>().Value);
        }

        [Fact]
        public void OwnerStateGoesToServerEachTickAndIsAccepted()
        {
            var w = Session(1, true);
            VehiclesScene.Interact(VehiclesScene.Player(0));
            Inputs.throttleInput = 1f;
            // Tick baseline, taken before the frames run.
            ulong tick = w.Prediction.serverTick.Value;
            var crate = new GameObject("Crate").AddComponent<Rigidbody>();
            crate.useGravity = false;
            // Moves at 1 m/s with no gravity, so after 30 frames its x is expected to be 30 ×
            // fixedDeltaTime.
            crate.linearVelocity = Vector3.right;

            Host.RunFrames(30);

            // Checking a state steps only the car: a body elsewhere keeps its own pace.
            Assert.Equal(30 * Time.fixedDeltaTime, crate.transform.position.x, 4);

            // 30 frames must yield at least 17 new ticks. The last processed tick equals the
            // current one, and the server's pose stays within 0.5 m of the car, without a hard
            // correction.
            Assert.True(w.Prediction.serverTick.Value - tick >= 17);
            Assert.Equal(w.Prediction.serverTick.Value, w.Prediction.lastProcessedTick);
            Assert.True(Vector3.Distance(w.Prediction.serverPosition.Value, w.Car.transform.position) < 0.5f);
            Assert.False(w.Prediction.needsHardCorrection);
        }

        [Fact]
        public void Prediction_StateFarFromServerSimulationForcesCorrectionThatEasesOwnerBack()
        {
            var w = Session(1, true);
            VehiclesScene.Interact(VehiclesScene.Player(0));
            Host.RunFrames(2);
            // 70 m/s is set straight on the body after two frames.
            w.CarBody.linearVelocity = w.Car.transform.forward * 70f;
            Vector3 start = w.Car.transform.position;

            Host.RunFrames(6);

            // The server's one-step simulation lands 1.4 m from the owner's state: it is refused, and
            // the owner is pulled back toward the server's pose between ticks.
            Assert.True(w.Prediction.needsHardCorrection);
            // Unhindered, six fixed steps at 70 m/s would cover 420 × fixedDeltaTime metres, which
            // is 8.4 m at 0.02 s. The car must fall short of 95% of that.
            Assert.True(Vector3.Distance(start, w.Car.transform.position) < 0.95f * 70f * 6 * Time.fixedDeltaTime);
        }

        [Fact]
        public void Prediction_OwnersInputsDriveTheServersCar()
        {
            Host.Reset();
            var w = VehiclesScene.BuildWorld(true);
            // Server only, so no player owns or drives the car locally.
            w.Network.StartServer();
            Host.RunFrames(1);
            w.Car.EnableDisableVehicle(true);
            // Reflection reaches the non-public RPC, so the test can play the owner's part.
            var send = typeof(RCCP_NetworkCarControllerWithPrediction).GetMethod("SendStateToServerRpc", BindingFlags.NonPublic | BindingFlags.Instance);

            // The owner's state, where the car stands, with the throttle down; the server's own device is idle.
            send.Invoke(w.Prediction, new object[] { w.Car.transform.position, w.Car.transform.rotation, Vector3.zero, Vector3.zero, 1f, 0f, 0f, 0f, 0f, 0f, 1ul, 0f });
            // Ten frames after a state carrying throttle 1 arrives, the server's car must exceed
            // speed 5.
            Host.RunFrames(10);

            Assert.True(w.Rcc.speed > 5f);
        }

        [Fact]
        public void Prediction_NonOwnerMovesTowardServerPose()
        {
            Host.Reset();
            var w = VehiclesScene.BuildWorld(true);
            // Client only, so this car is a non-owner copy that follows serverPosition.
            w.Network.StartClient();
            Host.RunFrames(1);
            Vector3 target = new Vector3(4f, 0.75f, 10f);
            w.Prediction.serverPosition.Value = target;

            // After 5 frames the car must be partway, 1 to 9 m from the target. After 20 more it
            // is within 0.2 m, so it eases in rather than jumping.
            Host.RunFrames(5);
            float halfway = Vector3.Distance(target, w.Car.transform.position);
            Host.RunFrames(20);

            Assert.InRange(halfway, 1f, 9f);
            Assert.True(Vector3.Distance(target, w.Car.transform.position) < 0.2f);
        }

        [Fact]
        public void PilotSeatShowsHudThatFollowsFlightAndHidesOnLeave()
        {
            var w = Session(1);
            Board p0 = VehiclesScene.Player(0);
            // Puts the player nearest the helicopter's seat 0, which the HUD shows for.
            p0.transform.position = new Vector3(-10f, 1f, 2f);
            Assert.False(w.Hud.gameObject.activeSelf);

            VehiclesScene.Interact(p0);
            Assert.Equal(0, p0.CurrentSeatIndex);
            Assert.True(w.Hud.gameObject.activeSelf);

            var keys = p0.GetComponent<PlayerInput>().Actions.Player;
            // Holding Sprint for 2 s lifts the helicopter above y = 2. Move (1,1) is then held for
            // another second.
            keys.Sprint.Press();
            Host.RunSeconds(2f);
            keys.Sprint.Release();
            keys.Move.SetValue(new Vector2(1f, 1f));
            Host.RunSeconds(1f);

            Assert.True(w.Helicopter.transform.position.y > 2f);
            // The HUD shows throttle to four decimals, airspeed floored to whole knots with a kt
            // suffix, the pitch ladder at y = 200 and the heading indicator at twice the heading
            // in x.
            Assert.Equal("1.0000", Host.GetField<Text>(w.Hud, "m_ThrottleText").text);
            Assert.Equal(Mathf.FloorToInt(w.HelicopterController.LocalisedAirSpeed) + "kt", Host.GetField<Text>(w.Hud, "m_AirspeedText").text);
            Assert.Equal(200f, Host.GetField<RectTransform>(w.Hud, "m_PitchLadder").anchoredPosition.y, 3);
            Assert.Equal(2f * w.HelicopterController.Heading, Host.GetField<RectTransform>(w.Hud, "m_HeadingIndicator").anchoredPosition.x, 3);
            Assert.True(Host.GetField<RectTransform>(w.Hud, "m_VerticalVelocityIndicator").anchoredPosition.y > 0f);
            Assert.True(Host.GetField<Image>(w.Hud, "m_AltitudeBar").fillAmount > 0f);
            Assert.True(Host.GetField<Image>(w.Hud, "m_PilotWeapon1ReadyImage").enabled);

            VehiclesScene.Interact(p0);
            Assert.False(w.Hud.gameObject.activeSelf);
        }

        [Fact]
        public void Hud_OtherUIIdIgnoredAndImmobilizedFlashesWarningWithoutLift()
        {
            var w = Session(1);
            Board p0 = VehiclesScene.Player(0);
            p0.transform.position = new Vector3(-10f, 1f, 2f);
            // A seat monitor id of 2 leaves the HUD hidden on entry. After leaving, the id is set
            // to 1 and the player re-enters.
            Host.SetField(w.Helicopter, "m_SeatMonitorUIID", 2);
            VehiclesScene.Interact(p0);
            Assert.False(w.Hud.gameObject.activeSelf);

            VehiclesScene.Interact(p0);
            Host.SetField(w.Helicopter, "m_SeatMonitorUIID", 1);
            VehiclesScene.Interact(p0);
            // 80 damage immobilises the helicopter. Engine velocity stays 0 and it stays below y =
            // 1.1 despite Sprint, while the warning image shows with alpha under 1.
            w.HelicopterHealth.Damage(80f);
            var keys = p0.GetComponent<PlayerInput>().Actions.Player;
            keys.Sprint.Press();
            Host.RunSeconds(2f);

            var warning = Host.GetField<Image>(w.Hud, "m_WarningImage");
            Assert.True(w.HelicopterController.Immobilized);
            Assert.True(warning.gameObject.activeSelf);
            Assert.True(warning.color.a < 1f);
            Assert.Equal(0f, w.HelicopterController.EngineVelocity);
            Assert.True(w.Helicopter.transform.position.y < 1.1f);
        }

        [Fact]
        public void Hud_CopilotLookTurnsGunWithinLimitsAndFireColoursIndicator()
        {
            var w = Session(1);
            Board p0 = VehiclesScene.Player(0);
            var gun = new GameObject("Gun").transform;
            gun.SetParent(w.Helicopter.transform, false);
            Host.SetField(w.HelicopterController, "m_CoPilotWeapon", gun);
            // At z = -1 the player is nearest seat 1, the co-pilot seat.
            p0.transform.position = new Vector3(-10f, 1f, -1f);
            VehiclesScene.Interact(p0);
            Assert.Equal(1, p0.CurrentSeatIndex);

            var keys = p0.GetComponent<PlayerInput>().Actions.Player;
            // Look (10,-1) held for ten frames with Attack pressed saturates yaw at 60 and pitch
            // at 10, and the gun's local yaw follows.
            keys.Look.SetValue(new Vector2(10f, -1f));
            keys.Attack.Press();
            Host.RunFrames(10);

            Assert.Equal(60f, w.HelicopterController.CoPilotWeaponYaw);
            Assert.Equal(10f, w.HelicopterController.CoPilotWeaponPitch);
            Assert.Equal(60f, gun.localEulerAngles.y, 3);
            var indicator = Host.GetField<RectTransform>(w.Hud, "m_CoPilotWeaponIndicator");
            // The indicator sits at x = 90 for 60° of yaw, 1.5 per degree, and at y = 40 × 10 / 30
            // ≈ 13.33 for 10° of pitch.
            Assert.Equal(90f, indicator.anchoredPosition.x, 3);
            Assert.Equal(40f * 10f / 30f, indicator.anchoredPosition.y, 3);
            // Holding Attack turns the indicator red.
            Assert.Equal(Color.red, indicator.GetComponent<Image>().color);
        }

        [Fact]
        public void Seats_FirstEmptyOrClosestAndFullOrLockedRefuses()
        {
            var w = Session(3);
            Board p0 = VehiclesScene.Player(0), p1 = VehiclesScene.Player(1), p2 = VehiclesScene.Player(2);

            // From the passenger's side the car still gives its first empty seat.
            p1.transform.position = new Vector3(2.5f, 1f, 0.3f);
            // p1 gets seat 0, p0 gets seat 1, and the car is then full, so p2 is refused with -1.
            VehiclesScene.Interact(p1);
            Assert.Equal(0, p1.CurrentSeatIndex);
            VehiclesScene.Interact(p0);
            Assert.Equal(1, p0.CurrentSeatIndex);
            Assert.True(w.Car.IsFull());
            VehiclesScene.Interact(p2);
            Assert.Equal(-1, p2.CurrentSeatIndex);

            // The helicopter gives the closest empty seat.
            p2.transform.position = new Vector3(-10f, 1f, -1f);
            // From z = -1 the helicopter gives seat 1, the closest empty seat, even though seat 0
            // is also free.
            VehiclesScene.Interact(p2);
            Assert.Equal(1, p2.CurrentSeatIndex);

            // p0 leaves and frees seat 1. Once the car is locked it reports full and not empty
            // despite the free seat, and p0 cannot re-enter.
            VehiclesScene.Interact(p0);
            w.Car.SetLocked(true);
            Assert.False(w.Car.GetEmptySeat(out int seat));
            Assert.Equal(-1, seat);
            Assert.True(w.Car.IsFull());
            Assert.False(w.Car.IsEmpty());
            VehiclesScene.Interact(p0);
            Assert.Null(p0.SeatLocation);
        }

        [Fact]
        public void Seats_IndexOutOfRangeChecksTheSeatAtTheOtherEnd()
        {
            var w = Session(1);
            VehiclesScene.Interact(VehiclesScene.Player(0));

            // Only seat 0 is taken in a two-seat car. Index 2 reads as engaged and -1 as empty, so
            // an out-of-range index checks the seat at the opposite end.
            Assert.False(w.Car.IsSeatEmpty(2));
            Assert.True(w.Car.IsSeatEngaged(2));
            Assert.True(w.Car.IsSeatEmpty(-1));
            Assert.False(w.Car.IsSeatEngaged(-1));
        }

        [Fact]
        public void Ownership_DriverTakesItPassengerDoesNotAndLeavingReleasesUnlessKept()
        {
            var w = Session(2);
            Board p0 = VehiclesScene.Player(0), p1 = VehiclesScene.Player(1);

            // p1 enters first, takes the driver seat and becomes owner (client 1). p0 joins as
            // passenger without taking ownership, and when p1 leaves, ownership returns to client
            // 0.
            VehiclesScene.Interact(p1);
            Assert.Equal(1ul, w.Car.OwnerClientId);
            VehiclesScene.Interact(p0);
            Assert.Equal(1ul, w.Car.OwnerClientId);
            VehiclesScene.Interact(p1);
            Assert.Equal(0ul, w.Car.OwnerClientId);

            // With release on exit turned off, p0 leaves and p1 re-enters and owns the car. It
            // keeps ownership after leaving.
            Host.SetField(w.Car, "m_AllowReleaseOwnershipOnExit", false);
            VehiclesScene.Interact(p0);
            VehiclesScene.Interact(p1);
            Assert.Equal(1ul, w.Car.OwnerClientId);
            VehiclesScene.Interact(p1);
            Assert.Equal(1ul, w.Car.OwnerClientId);
        }

        [Theory]
        [InlineData(0f, -3f, "rear")]
        [InlineData(-3f, 0f, "left")]
        [InlineData(3f, 0f, "right")]
        public void AttackColliders_FollowTheDirectionOfTravel(float sideways, float forward, string expected)
        {
            var w = Session(1);
            // The velocity is set straight on the body. Two frames later the collider matching
            // travel is active: backward gives rear, -x gives left and +x gives right.
            w.CarBody.linearVelocity = new Vector3(sideways, 0f, forward);

            Host.RunFrames(2);

            Assert.Equal(expected, VehiclesScene.AttackColliders(w));
            // The front collider stays on layer 2 whichever side is active.
            Assert.Equal(2, w.Front.gameObject.layer);
        }
    }
}
