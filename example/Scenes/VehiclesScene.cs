/*
 * Builds a networked vehicle demo world (ground, a two-seat car with attack trigger boxes, a wreck
 * prefab and health, a two-seat helicopter with rockets, and a helicopter HUD), then moves players
 * through it with simulated input, advancing frames through Host and printing state after each
 * step. Run resets the host, builds the world, starts hosting, spawns three players and goes
 * through boarding, attack colliders, the HUD and the car's destruction. RunPrediction then resets
 * and rebuilds twice with prediction components. Builders keep objects inactive while
 * Host.SetField fills their fields by name, activating them last so their startup code sees the
 * values. Interact and Walk switch the local client to the acting player and set it back to 0.
 */
using System;
using System.Linq;
using FenmeVio.UltraGameSystem.Addons.UltraSeatingController;
using FenmeVio.UltraGameSystem.Addons.UltraSeatingController.Addons.Helicopter.UI;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraGameSystem.CharacterController.Camera;
using FenmeVio.UltraGameSystem.Inventory.Items.Weapons;
using FenmeVio.UltraGameSystem.Controllers;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Vehicles: a car with two seats, attack colliders, a wreck prefab and health; a
    /// helicopter with its HUD; players that board them with the interact input.
    /// </summary>
    public static class VehiclesScene
    {
        /// <summary>
        /// BuildHelicopter turns this into the helicopter's ground mask, 1 &lt;&lt; 8 = 256.
        /// </summary>
        public const int GroundLayer = 8;

        /// <summary>What the scene holds, for the scene's prints and the tests.</summary>
        public class World
        {
            public NetworkManager Network;
            public RCCP_Camera VehicleCamera;
            public CameraController Camera;
            public BoardSource Car;
            public Rigidbody CarBody;
            public RCCP_CarController Rcc;
            public Health CarHealth;
            /// <summary>
            /// The four attack boxes come from Part and go into the car's attack collider arrays;
            /// AttackColliders reads their enabled flags. ParkedObstacle sits at the car's center
            /// and is passed as m_DisableColliders, and Report prints its enabled flag.
            /// </summary>
            public Collider Front, Rear, Left, Right, ParkedObstacle;
            /// <summary>
            /// Set only when BuildWorld gets true; in the main Run it stays null.
            /// </summary>
            public RCCP_NetworkCarControllerWithPrediction Prediction;
            public BoardSource Helicopter;
            public HelicopterController HelicopterController;
            public Health HelicopterHealth;
            /// <summary>
            /// Given m_ID 1, the same value as the helicopter's m_SeatMonitorUIID.
            /// </summary>
            public HelicopterUIMonitor Hud;
        }

        /// <summary>
        /// Later sections depend on where earlier ones left the players: P1 and P2 board the car in
        /// the last section without walking, and P0 drives because it boarded last.
        /// </summary>
        public static void Run()
        {
            Host.Reset();
            World w = BuildWorld(false);
            // The host is started before SpawnPlayer, which spawns network objects for client ids.
            w.Network.StartHost();
            // P0 is client 0, the host's own client; P1 and P2 use the ids ConnectClient returns.
            Board p0 = SpawnPlayer(0, new Vector3(-2.5f, 1f, -6f));
            Board p1 = SpawnPlayer(w.Network.ConnectClient(), new Vector3(2.5f, 1f, -6f));
            Board p2 = SpawnPlayer(w.Network.ConnectClient(), new Vector3(2.5f, 1f, -8f));
            // Two frames let the spawned players run their startup before the HUD's active flag is
            // printed.
            Host.RunFrames(2);
            Say("HUD active after the local character attached: " + w.Hud.gameObject.activeSelf);

            Say("\n== boarding");
            // P0 starts at z -6 and the car is at z 0, so this press is too far away; the seat
            // print shows the result.
            Interact(p0);
            Say("P0 interacts 6 m away: " + Seats(w.Car));
            // z 0.3 lines up with the car's seats at local z 0.3. x -2.5 is the left side, near
            // seat 0 at local x -0.5, while P1 takes the right side.
            Walk(p0, new Vector3(-2.5f, 1f, 0.3f));
            Interact(p0);
            Report(w, w.Car, p0, "boards");
            Walk(p1, new Vector3(2.5f, 1f, 0.3f));
            Interact(p1);
            Report(w, w.Car, p1, "boards");
            // P2 stops beside the car and tries while both seats are taken.
            Walk(p2, new Vector3(2.5f, 1f, -1.5f));
            Interact(p2);
            Say("P2 tries the full car: " + Seats(w.Car));
            // A second press while seated leaves the vehicle.
            Interact(p0);
            Report(w, w.Car, p0, "leaves");
            // While locked, the press should leave the seats unchanged; unlocking afterwards lets
            // the rest of the run board normally.
            w.Car.SetLocked(true);
            Interact(p0);
            Say("P0 tries the locked car: " + Seats(w.Car));
            w.Car.SetLocked(false);
            Interact(p1);
            Report(w, w.Car, p1, "leaves");
            // P0 boards again so that it is the driver in the next section.
            Interact(p0);
            Report(w, w.Car, p0, "boards");

            Say("\n== attack colliders while P0 drives forward, brakes into reverse, and stops");
            // The car is driven through the RCCP input singleton, not through the player's
            // actions. Values set here stay until changed, so each phase resets the input it used.
            RCCP_Inputs inputs = RCCP_Singleton<RCCP_InputManager>.Instance.inputs;
            inputs.throttleInput = 1f;
            // Full throttle for 25 frames, then brake held for 50, which the heading describes as
            // braking into reverse. Watch prints only when the set of enabled attack colliders
            // changes.
            Watch(w, 25);
            inputs.throttleInput = 0f;
            inputs.brakeInput = 1f;
            Watch(w, 50);
            inputs.brakeInput = 0f;
            inputs.throttleInput = 1f;
            Watch(w, 25);
            inputs.throttleInput = 0f;
            // Five frames with no input before P0 leaves.
            Watch(w, 5);
            Interact(p0);
            Report(w, w.Car, p0, "leaves");

            Say("\n== helicopter HUD");
            // The helicopter is at (-12, 1, 0) and unrotated. From (-10, 1, 2), seat 0's point
            // (-12.5, 1, 1.5) is about 2.5 m away and seat 1's point (-11.5, 1, -0.5) about 2.9 m;
            // the helicopter has m_ClosestSeatEntry set.
            Walk(p0, new Vector3(-10f, 1f, 2f));
            Interact(p0);
            Report(w, w.Helicopter, p0, "boards");
            // Fly prints the HUD after each run: here one run of 0.02 s.
            Fly(w, "seated, engine idle", 1, 0.02f);
            // No SetLocalClient is needed here because P0 is client 0, the local client outside
            // Interact and Walk.
            var keys = p0.GetComponent<PlayerInput>().Actions.Player;
            // Sprint is held for 1.6 s before the "throttle up" prints.
            keys.Sprint.Press();
            Host.RunSeconds(1.6f);
            keys.Sprint.Release();
            Fly(w, "throttle up", 2, 1f);
            // Stick (-1, 1), printed as "nose down, turning left", then released for the level
            // print.
            keys.Move.SetValue(new Vector2(-1f, 1f));
            Fly(w, "nose down, turning left", 2, 0.75f);
            keys.Move.SetValue(Vector2.zero);
            Fly(w, "level again", 1, 0.5f);
            // 80 damage before four prints labelled 20% health.
            w.HelicopterHealth.Damage(80f);
            Fly(w, "hit: 20% health", 4, 0.3f);
            Fly(w, "down", 1, 4f);
            Interact(p0);
            Report(w, w.Helicopter, p0, "leaves");
            Say("HUD active after leaving: " + w.Hud.gameObject.activeSelf);

            Say("\n== car destroyed with P1 driving and P2 aboard");
            // P1 and P2 press without walking, from where earlier steps left them.
            Interact(p1);
            Interact(p2);
            Say("aboard: " + Seats(w.Car));
            inputs.throttleInput = 1f;
            Host.RunSeconds(0.5f);
            inputs.throttleInput = 0f;
            // The car's velocity is printed before the hit so it can be compared with the wreck's
            // velocity below.
            Say("car velocity " + w.CarBody.linearVelocity);
            // P0's object is passed as the damage source; the loop prints where each occupant ends
            // up and whether it died.
            w.CarHealth.Damage(1000f, p0.gameObject);
            foreach (Board p in new[] { p1, p2 })
            {
                Say($"P{p.OwnerClientId}: parent {(p.transform.parent ? p.transform.parent.name : "none")}, at {p.transform.position}, health {p.GetComponent<Health>().Value}, dead {p.GetComponent<CharacterLocomotion>().Dead}");
            }
            // Unity names instantiated copies after the template, so a prefix match finds them.
            // The template is under the inactive Prefabs holder, and FindObjectsByType skips
            // inactive objects by default. First throws if no wreck exists.
            var wreck = UnityEngine.Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None).First(r => r.name.StartsWith("CarWreck"));
            Say($"wreck {wreck.name} at {wreck.transform.position} with velocity {wreck.linearVelocity}; car active {w.Car.gameObject.activeSelf}");

            // RunPrediction calls Host.Reset, so this world is not used after this point.
            RunPrediction();
        }

        /// <summary>Car prediction in a fresh session: the owner drives a car with prediction; then a client-only view.</summary>
        private static void RunPrediction()
        {
            // A fresh world with the prediction components; P0 spawns beside the car's left seat
            // so a single press seats it.
            Say("\n== car prediction: P0 owns and drives the car on the host");
            Host.Reset();
            World w = BuildWorld(true);
            w.Network.StartHost();
            Board p0 = SpawnPlayer(0, new Vector3(-2.5f, 1f, 0.3f));
            Host.RunFrames(2);
            Interact(p0);
            RCCP_Inputs inputs = RCCP_Singleton<RCCP_InputManager>.Instance.inputs;
            inputs.throttleInput = 1f;
            // Six steps of five frames each; every step prints speed, distance moved and the
            // prediction component's tick and pose fields.
            Prediction(w, 6, 5, "normal car");
            Say("a speed hack: the car accelerates at 120 m/s²");
            // Writing the controller's private m_Acceleration directly gives the owner a car that
            // accelerates far faster, which the next prints follow.
            Host.SetField(w.Rcc, "m_Acceleration", 120f);
            Prediction(w, 9, 2, "hacked car");
            Prediction(w, 10, 1, "hacked car");
            inputs.throttleInput = 0f;
            inputs.brakeInput = 1f;
            Prediction(w, 7, 2, "hacked car braking");
            inputs.brakeInput = 0f;
            // Two steps with no input, printed as "coasting".
            Prediction(w, 2, 5, "coasting");

            Say("\n== a client-only process: the server owns the car; its pose arrives in serverPosition/serverRotation");
            Host.Reset();
            w = BuildWorld(true);
            // StartClient instead of StartHost: this process is not the server and owns no car,
            // which the print's IsOwner shows.
            w.Network.StartClient();
            Host.RunFrames(1);
            // The server pose is written straight into the network variables, at x 4, z 10 with
            // heading 90 degrees. The loop prints every 5 frames how the local car moves toward
            // it.
            w.Prediction.serverPosition.Value = new Vector3(4f, 0.75f, 10f);
            w.Prediction.serverRotation.Value = Quaternion.Euler(0f, 90f, 0f);
            for (int i = 0; i < 5; i++)
            {
                Host.RunFrames(5);
                Say($"t={Time.time:F2} owner? {w.Prediction.IsOwner} car at {w.Car.transform.position} heading {w.Car.transform.eulerAngles.y:F1} -> server pose {w.Prediction.serverPosition.Value}");
            }
        }

        public static World BuildWorld(bool prediction)
        {
            // The NetworkManager is created last and not started; callers choose host or client.
            var w = new World();
            var ground = new GameObject("Ground");
            // The helicopter's ground mask is built from this layer.
            ground.layer = GroundLayer;
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            // A 2000 × 1 × 2000 box centered at y -0.5, so its top surface is at y 0.
            ground.AddComponent<BoxCollider>().size = new Vector3(2000f, 1f, 2000f);

            var prefabs = new GameObject("Prefabs");
            // The inactive holder keeps the wreck template out of play; BuildCar hands it to the
            // car as its death prefab.
            prefabs.SetActive(false);
            var wreck = new GameObject("CarWreck");
            wreck.transform.SetParent(prefabs.transform);
            wreck.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 4.5f);
            wreck.AddComponent<Rigidbody>();

            var camera = new GameObject("PlayerCamera");
            w.Camera = camera.AddComponent<CameraController>();
            camera.AddComponent<UnityEngine.Camera>();
            // The RCCP camera lives on its own object; Report prints whether it is active and what
            // it targets, next to the player camera.
            w.VehicleCamera = new GameObject("RCCCamera").AddComponent<RCCP_Camera>();

            BuildCar(w, wreck, prediction);
            BuildHelicopter(w, new Vector3(-12f, 1f, 0f));
            BuildHud(w);

            w.Network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            return w;
        }

        /// <summary>The pickups scene's player character with the boarding ability and a skinned model, spawned as the client's player.</summary>
        public static Board SpawnPlayer(ulong clientId, Vector3 position)
        {
            // PickupsScene.BuildPlayer supplies the character; Report reads collisions from its
            // CharacterController.
            GameObject player = PickupsScene.BuildPlayer("P" + clientId, position);
            var board = player.AddComponent<Board>();
            var model = new GameObject("Model");
            model.transform.SetParent(player.transform, false);
            // Report reads this renderer's enabled flag as "model shown".
            model.AddComponent<SkinnedMeshRenderer>();
            // Requires a started NetworkManager; SpawnPlayer runs only after StartHost in this
            // file.
            player.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
            return board;
        }

        private static void BuildCar(World w, GameObject wreck, bool prediction)
        {
            var car = new GameObject("Car");
            // Inactive while the components and fields are set, then activated at the end.
            car.SetActive(false);
            // The body's 1.5 m tall box centered at y 0.75 rests its bottom on the ground's top at
            // y 0.
            car.transform.position = new Vector3(0f, 0.75f, 0f);
            car.AddComponent<NetworkObject>();
            w.CarBody = car.AddComponent<Rigidbody>();
            car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4.5f);
            // Report reads the OpenCloseDoor and IsOnLeftSide parameters from this Animator.
            car.AddComponent<Animator>();
            w.Rcc = car.AddComponent<RCCP_CarController>();
            w.CarHealth = car.AddComponent<Health>();
            // Part boxes are unit size. The car is 4.5 m long and 2 m wide, so the front and rear
            // boxes at ±2.4 reach 0.65 m past its ends and the side boxes at ±1.1 reach 0.6 m past
            // its sides.
            w.Front = Part(car, "FrontAttack", new Vector3(0f, 0f, 2.4f));
            w.Rear = Part(car, "RearAttack", new Vector3(0f, 0f, -2.4f));
            w.Left = Part(car, "LeftAttack", new Vector3(-1.1f, 0f, 0f));
            w.Right = Part(car, "RightAttack", new Vector3(1.1f, 0f, 0f));
            w.ParkedObstacle = Part(car, "ParkedObstacle", Vector3.zero);
            w.Car = car.AddComponent<BoardSource>();
            // Seat 0 is on the left at x -0.5 and shows the player; seat 1 on the right hides it;
            // neither teleports the player.
            foreach (var (field, value) in new (string, object)[]
            {
                ("m_Seats", Seats(car, (new Vector3(-0.5f, 0.25f, 0.3f), true, false), (new Vector3(0.5f, 0.25f, 0.3f), false, false))),
                ("m_DisableColliders", new[] { w.ParkedObstacle.gameObject }), ("m_DeathPrefabs", new[] { wreck }),
                ("m_FrontAttackColliders", new[] { w.Front }), ("m_RearAttackColliders", new[] { w.Rear }),
                ("m_LeftSideAttackColliders", new[] { w.Left }), ("m_RightSideAttackColliders", new[] { w.Right }),
            })
            {
                Host.SetField(w.Car, field, value);
            }
            if (prediction)
            {
                // RCCP_Input is added only with the prediction component.
                car.AddComponent<RCCP_Input>();
                w.Prediction = car.AddComponent<RCCP_NetworkCarControllerWithPrediction>();
            }
            car.SetActive(true);
        }

        private static void BuildHelicopter(World w, Vector3 position)
        {
            var heli = new GameObject("Helicopter");
            heli.SetActive(false);
            heli.transform.position = position;
            heli.AddComponent<NetworkObject>();
            heli.AddComponent<Rigidbody>();
            heli.AddComponent<BoxCollider>().size = new Vector3(2.5f, 2f, 6f);
            w.HelicopterHealth = heli.AddComponent<Health>();
            w.Helicopter = heli.AddComponent<BoardSource>();
            // Both helicopter seats show the player and teleport it onto the seat.
            var seats = Seats(heli, (new Vector3(-0.5f, 0f, 1.5f), true, true), (new Vector3(0.5f, 0f, -0.5f), true, true));
            var rockets = new GameObject("Rockets");
            rockets.transform.SetParent(heli.transform, false);
            // The rockets are only in seat 0's controllable weapons.
            seats[0].ControllableVehicleWeapons.Add(rockets.AddComponent<ShooterBase>());
            Host.SetField(w.Helicopter, "m_Seats", seats);
            Host.SetField(w.Helicopter, "m_DisableColliders", new GameObject[0]);
            Host.SetField(w.Helicopter, "m_ClosestSeatEntry", true);
            // This ID matches the HUD's m_ID of 1 set in BuildHud.
            Host.SetField(w.Helicopter, "m_SeatMonitorUIID", 1);
            w.HelicopterController = heli.AddComponent<HelicopterController>();
            // The layer mask is built from the bit for GroundLayer.
            Host.SetField(w.HelicopterController, "m_GroundLayers", (LayerMask)(1 << GroundLayer));
            heli.SetActive(true);
        }

        private static void BuildHud(World w)
        {
            // RectTransform is requested at creation so the UI elements below can be parented
            // under it.
            var hud = new GameObject("HelicopterHUD", typeof(RectTransform));
            hud.SetActive(false);
            w.Hud = hud.AddComponent<HelicopterUIMonitor>();
            Host.SetField(w.Hud, "m_ID", 1);
            // Each element: the monitor's field, its size, and the element it sits in.
            foreach (var (field, width, height, parent) in new (string, float, float, string)[]
            {
                ("m_IBeamContainer", 200, 200, null), ("m_IBeam", 20, 20, "m_IBeamContainer"),
                ("m_PitchLadderPivot", 300, 300, null), ("m_PitchLadder", 300, 900, "m_PitchLadderPivot"),
                ("m_HeadingIndicator", 1440, 40, null), ("m_RollIndicatorPivot", 100, 100, null),
                ("m_VerticalVelocityIndicatorContainer", 20, 200, null), ("m_VerticalVelocityIndicator", 20, 10, "m_VerticalVelocityIndicatorContainer"),
                ("m_CoPilotWeaponIndicatorContainer", 200, 100, null), ("m_CoPilotWeaponIndicator", 20, 20, "m_CoPilotWeaponIndicatorContainer"),
                ("m_SideSlipIndicatorContainer", 200, 20, null), ("m_SideSlipIndicator", 20, 20, "m_SideSlipIndicatorContainer"),
                ("m_PilotWeapon1ReadyImage", 20, 20, null), ("m_AltitudeBar", 20, 200, null), ("m_WarningImage", 40, 40, null),
                ("m_ThrottleText", 100, 20, null), ("m_HealthText", 100, 20, null), ("m_SeaLevelAltitudeText", 100, 20, null),
                ("m_RadarAltitudeText", 100, 20, null), ("m_AirspeedText", 100, 20, null),
            })
            {
                // The object is named after the field without its "m_" prefix, e.g. m_IBeam
                // becomes IBeam.
                var go = new GameObject(field.Substring(2), typeof(RectTransform));
                // A parent is read back from the monitor's field, so each parent must come earlier
                // in the list than its children, as the containers and pivots do.
                go.transform.SetParent(parent == null ? hud.transform : Host.GetField<RectTransform>(w.Hud, parent));
                ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
                // Fields ending in Text get a Text and those ending in Image, plus m_AltitudeBar,
                // get an Image. The rest are stored as the RectTransform itself.
                Component value = field.EndsWith("Text") ? go.AddComponent<Text>() : field.EndsWith("Image") || field == "m_AltitudeBar" ? go.AddComponent<Image>() : go.transform;
                Host.SetField(w.Hud, field, value);
            }
            // The co-pilot weapon indicator is stored as a RectTransform but also gets an Image on
            // its object.
            Host.GetField<RectTransform>(w.Hud, "m_CoPilotWeaponIndicator").gameObject.AddComponent<Image>();
            var icon = new GameObject("WarningIcon", typeof(RectTransform));
            icon.transform.SetParent(Host.GetField<Image>(w.Hud, "m_WarningImage").transform);
            icon.AddComponent<Image>();
            // Activated only after every field is filled.
            hud.SetActive(true);
        }

        /// <summary>A trigger box on the vehicle.</summary>
        private static Collider Part(GameObject vehicle, string name, Vector3 localPosition)
        {
            var part = new GameObject(name);
            part.transform.SetParent(vehicle.transform);
            part.transform.localPosition = localPosition;
            var box = part.AddComponent<BoxCollider>();
            // Trigger boxes take no part in physical collisions with the car or players.
            box.isTrigger = true;
            return box;
        }

        /// <summary>The vehicle's seats: (local position, player shown, teleported onto it) each.</summary>
        public static System.Collections.Generic.List<Seat> Seats(GameObject vehicle, params (Vector3 at, bool visible, bool teleport)[] seats)
        {
            // Each seat gets a child "Seat0", "Seat1", ... at its local position. Seat is a plain
            // object, so its private fields are also set by name.
            return seats.Select((s, i) =>
            {
                var point = new GameObject("Seat" + i);
                point.transform.SetParent(vehicle.transform);
                point.transform.localPosition = s.at;
                var seat = new Seat();
                Host.SetField(seat, "m_Transform", point.transform);
                Host.SetField(seat, "m_VisiblePlayer", s.visible);
                Host.SetField(seat, "m_TeleportToSeat", s.teleport);
                return seat;
            }).ToList();
        }

        public static Board Player(ulong clientId)
        {
            // Reads the client's player object; the ConnectedClients indexer throws for an unknown
            // id.
            return NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject.GetComponent<Board>();
        }

        /// <summary>The player presses interact for one frame, on its own client.</summary>
        public static void Interact(Board player)
        {
            // The press is made as the player's own client, so the player's input is read as its
            // owner.
            NetworkManager.Singleton.SetLocalClient(player.OwnerClientId);
            var interact = player.GetComponent<PlayerInput>().Actions.Player.Interact;
            // Pressed for exactly one frame, so a single interaction happens.
            interact.Press();
            Host.RunFrames(1);
            interact.Release();
            NetworkManager.Singleton.SetLocalClient(0);
        }

        /// <summary>The player holds the move stick toward the point (the camera looks along +z) until there.</summary>
        public static void Walk(Board player, Vector3 target)
        {
            NetworkManager.Singleton.SetLocalClient(player.OwnerClientId);
            var move = player.GetComponent<PlayerInput>().Actions.Player.Move;
            Vector3 offset = target - player.transform.position;
            // Height is dropped so the stick direction stays horizontal.
            offset.y = 0f;
            move.SetValue(new Vector2(offset.x, offset.z).normalized);
            // Frames are counted as distance / 3 / fixedDeltaTime, i.e. assuming 3 m/s with each
            // frame covering one fixed step. P0's first walk of 6.3 m at 0.02 s gives ceil(105) =
            // 105 frames.
            Host.RunFrames(Mathf.CeilToInt(offset.magnitude / 3f / Time.fixedDeltaTime));
            move.SetValue(Vector2.zero);
            // One more frame with the stick at zero before the local client is reset.
            Host.RunFrames(1);
            NetworkManager.Singleton.SetLocalClient(0);
        }

        private static void Say(string line) => Console.WriteLine(line);

        public static string Seats(BoardSource source)
        {
            // A seat's ClientID equal to ulong.MaxValue is printed as empty.
            return string.Join(", ", source.GetSeats.Select((s, i) => $"seat {i}: " + (s.ClientID == ulong.MaxValue ? "empty" : "client " + s.ClientID)))
                + $"; in vehicle [{string.Join(",", source.GetNetworkPlayersInVehicle)}]; owner {source.OwnerClientId}";
        }

        /// <summary>Prints the seats and what the player's boarding or leaving changed.</summary>
        private static void Report(World w, BoardSource source, Board p, string what)
        {
            var animator = source.GetComponent<Animator>();
            Say($"P{p.OwnerClientId} {what} {source.name}: {Seats(source)}");
            // The seat position is printed only when the player has a SeatLocation.
            Say($"  at {p.transform.position}{(p.SeatLocation ? " = seat " + p.SeatLocation.position : "")}, parent {(p.transform.parent ? p.transform.parent.name : "none")}, model shown {p.GetComponentInChildren<SkinnedMeshRenderer>().enabled}, collisions {p.GetComponent<UnityEngine.CharacterController>().detectCollisions}"
                + $"; RCC camera {w.VehicleCamera.gameObject.activeSelf} -> {(w.VehicleCamera.Target ? w.VehicleCamera.Target.name : "none")}, player camera {w.Camera.gameObject.activeSelf}");
            if (source == w.Car)
            {
                Say($"  car control {w.Rcc.canControl}, engine {w.Rcc.engineRunning}, parked obstacle {w.ParkedObstacle.enabled}; door trigger {animator.GetBool("OpenCloseDoor")}, left side {animator.GetBool("IsOnLeftSide")}");
            }
        }

        public static string AttackColliders(World w)
        {
            // Enabled attack boxes are joined with "+", e.g. "front+left"; "none" when none are
            // enabled.
            var on = new[] { ("front", w.Front), ("rear", w.Rear), ("left", w.Left), ("right", w.Right) }.Where(c => c.Item2.enabled).Select(c => c.Item1);
            return on.Any() ? string.Join("+", on) : "none";
        }

        /// <summary>Runs frames, printing whenever the set of live attack colliders changes.</summary>
        private static void Watch(World w, int frames)
        {
            // The starting set is read before the loop so only changes print.
            string last = AttackColliders(w);
            for (int i = 0; i < frames; i++)
            {
                Host.RunFrames(1);
                string now = AttackColliders(w);
                if (now != last)
                {
                    // Velocity in the car's own frame: z is forward speed and x is sideways.
                    Vector3 local = w.Car.transform.InverseTransformDirection(w.CarBody.linearVelocity);
                    Say($"t={Time.time:F2} forward {local.z:F2} m/s, sideways {local.x:F2} m/s: attack colliders {now}");
                    last = now;
                }
            }
        }

        /// <summary>Prints the HUD after each of the runs.</summary>
        private static void Fly(World w, string what, int runs, float seconds)
        {
            for (int i = 0; i < runs; i++)
            {
                // Each run advances the given seconds and then prints, e.g. 2 runs of 1 s print at
                // +1 s and +2 s.
                Host.RunSeconds(seconds);
                Hud(w, what);
            }
        }

        private static void Hud(World w, string what)
        {
            // Local functions read the HUD's private fields by name for the prints.
            string Pos(string field) => Host.GetField<RectTransform>(w.Hud, field).anchoredPosition.ToString();
            string Label(string field) => Host.GetField<Text>(w.Hud, field).text;
            var warning = Host.GetField<Image>(w.Hud, "m_WarningImage");
            // eulerAngles.z is in 0 to 360; values above 180 are printed as negative, e.g. 350
            // becomes -10.
            float roll = Host.GetField<RectTransform>(w.Hud, "m_RollIndicatorPivot").eulerAngles.z;
            Say($"t={Time.time:F2} {what}: HUD {w.Hud.gameObject.activeSelf}, helicopter at {w.Helicopter.transform.position}");
            Say($"  throttle {Label("m_ThrottleText")}, altitude {Label("m_SeaLevelAltitudeText")}, radar {Label("m_RadarAltitudeText")}, airspeed {Label("m_AirspeedText")}, health {Label("m_HealthText")}, altitude bar {Host.GetField<Image>(w.Hud, "m_AltitudeBar").fillAmount:F3}");
            Say($"  ladder {Pos("m_PitchLadder")}, roll {(roll > 180f ? roll - 360f : roll):F1}, heading {Pos("m_HeadingIndicator")}, vertical speed {Pos("m_VerticalVelocityIndicator")}, side slip {Pos("m_SideSlipIndicator")}, I-beam {Pos("m_IBeam")}");
            Say($"  warning shown {warning.gameObject.activeSelf}, alpha {warning.color.a:F2}, pilot weapon ready {Host.GetField<Image>(w.Hud, "m_PilotWeapon1ReadyImage").enabled}");
        }

        private static void Prediction(World w, int steps, int framesPerStep, string what)
        {
            var p = w.Prediction;
            for (int i = 0; i < steps; i++)
            {
                // The position before each step gives the distance moved in that step.
                Vector3 before = w.Car.transform.position;
                Host.RunFrames(framesPerStep);
                // lastProcessedTick and needsHardCorrection are read directly from the prediction
                // component next to the server tick and pose.
                Say($"t={Time.time:F2} {what}: {w.Rcc.speed:F0} km/h, moved {Vector3.Distance(before, w.Car.transform.position):F2} m to {w.Car.transform.position}, server tick {p.serverTick.Value}, owner sent tick {p.lastProcessedTick}, server pose {p.serverPosition.Value}, correcting {p.needsHardCorrection}");
            }
        }
    }
}
