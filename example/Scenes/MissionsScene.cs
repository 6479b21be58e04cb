/*
 * Runs the mission flow on a host. Build makes inactive prefabs, the spawner, the mission list and
 * the UI, then starts the network so the host's player appears 10 m from the spawner. Run plays
 * input through WalkTo, which sets the player's rigidbody velocity each frame and lets the host's
 * frames move it. It reads the spawner's private active-mission table through Active and Describe
 * to show each stage, and PrintOver samples the UI's text and alpha over time. A last step sends a
 * crate on another layer through the trigger to show the spawner's layer mask at work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxroTro;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Missions: a player walks into the mission spawner's trigger, gets a random package
    /// mission shown by the mission UI, and delivers it.
    /// </summary>
    public static class MissionsScene
    {
        /// <summary>
        /// The spawner's mask is built from this layer as 1 &lt;&lt; 8 = 256, so only objects on
        /// layer 8 fall inside it.
        /// </summary>
        public const int PlayerLayer = 8;

        /// <summary>
        /// The missions scene: spawner, mission list, UI and the host's player.
        /// </summary>
        public class Missions
        {
            public MissionSpawner Spawner;
            public MissionManager Manager;
            public MissionUIManager Ui;
            public TMP_Text Text;
            public Image Background;
            public GameObject Player;
        }

        public static void Run()
        {
            Console.WriteLine("== missions ==");
            // Clears whatever a previous scene left, so Build starts from an empty world.
            Host.Reset();
            var m = Build();
            // One frame runs before the first printout, so the UI is read after a frame has
            // passed.
            Host.RunFrames(1);
            Console.WriteLine("player at " + m.Player.transform.position + ", UI " + Ui(m));

            Console.WriteLine("-- the player walks into the spawner's trigger --");
            // The walk ends as soon as the spawner's table gets an entry, so the player halts
            // inside the trigger instead of walking on to the spawner's centre.
            WalkTo(m.Player, Vector3.zero, 5f, () => Active(m.Spawner).Count > 0);
            Console.WriteLine("active missions: " + Describe(m.Spawner));
            PrintOver(m, 1.5f, 0.25f);

            // The table is keyed by client id, so [0] is the host's client and not the first
            // entry; it throws if client 0 has no mission.
            var mission = Active(m.Spawner)[0].GetComponent<NetworkObject>();
            // Child 0 is the DeliveryPoint that BuildMission adds as the mission's only child, so
            // this is the delivery point's world position.
            Vector3 delivery = mission.transform.GetChild(0).position;
            Console.WriteLine("-- the player walks to the delivery point " + delivery + " --");
            // Delivery shows up as the host's entry leaving the table, which ends the walk before
            // the player reaches the exact point if that happens first.
            WalkTo(m.Player, delivery, 5f, () => Active(m.Spawner).Count == 0);
            Host.RunFrames(1);
            // mission == null uses Unity's overloaded equality, which is true once the object has
            // been destroyed.
            Console.WriteLine("delivered at " + m.Player.transform.position + "; active missions: " + Describe(m.Spawner)
                + "; mission spawned " + mission.IsSpawned + ", destroyed " + (mission == null));
            // Two samplings follow: 9 s in 3 s steps gives 3 readings, then 2 s in 0.25 s steps
            // gives 8.
            PrintOver(m, 9f, 3f);
            PrintOver(m, 2f, 0.25f);

            Console.WriteLine("-- a crate on another layer slides through the trigger --");
            // The crate is on layer 0, outside the 256 mask. It starts 10 m west and moves east at
            // 10 m/s, so in 1.5 s it crosses the 4 m trigger and ends near x = 5.
            var crate = BuildMover("Crate", 0, new Vector3(-10f, 0f, 0f));
            crate.AddComponent<NetworkObject>();
            crate.GetComponent<Rigidbody>().linearVelocity = new Vector3(10f, 0f, 0f);
            Host.RunSeconds(1.5f);
            Console.WriteLine("crate at " + crate.transform.position + "; active missions: " + Describe(m.Spawner));
        }

        /// <summary>
        /// Builds the scene with two missions and starts the host; its player stands 10 m south
        /// of the spawner.
        /// </summary>
        public static Missions Build()
        {
            // The inactive holder keeps the player and mission prefabs out of the live scene, so
            // only the copies the network makes are active.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var player = BuildMover("Player", PlayerLayer, new Vector3(0f, 0f, -10f));
            player.AddComponent<NetworkObject>();
            player.transform.SetParent(prefabs.transform);
            // The network manager must exist with its player prefab set before StartHost, which
            // creates the host's player from that prefab.
            BuildNetwork(player);

            var m = new Missions();
            // Mission ids 1 and 2 match the missionId values in the manager's list below, pairing
            // each prefab with its name.
            m.Spawner = BuildSpawner(Vector3.zero, 1 << PlayerLayer,
                (BuildMission(prefabs.transform, "ParcelRun", new Vector3(10f, 0f, 0f)), 1),
                (BuildMission(prefabs.transform, "CityCourier", new Vector3(0f, 0f, 12f)), 2));
            m.Manager = new GameObject("MissionManager").AddComponent<MissionManager>();
            m.Manager.availableMissions = new List<MissionInfo>
            {
                new MissionInfo { missionId = 1, missionName = "Deliver the parcel to the docks" },
                new MissionInfo { missionId = 2, missionName = "Courier run: city hall" },
            };
            new GameObject("PlayerManager").AddComponent<PlayerManager>();

            var ui = new GameObject("MissionUI");
            // The UI stays inactive while its components and private fields are set, and is
            // activated last so the component starts with its text and background already in
            // place.
            ui.SetActive(false);
            m.Text = new GameObject("StatusText").AddComponent<TextMeshProUGUI>();
            m.Text.transform.SetParent(ui.transform);
            m.Background = new GameObject("Background").AddComponent<Image>();
            m.Background.transform.SetParent(ui.transform);
            m.Background.color = new Color(0f, 0f, 0f, 0.3529412f);
            m.Ui = ui.AddComponent<MissionUIManager>();
            Host.SetField(m.Ui, "missionStatusText", m.Text);
            Host.SetField(m.Ui, "backgroundImage", m.Background);
            ui.SetActive(true);

            // ConnectedClients is keyed by client id, and 0 is the host's client, so this finds
            // the player object StartHost just created.
            NetworkManager.Singleton.StartHost();
            m.Player = NetworkManager.Singleton.ConnectedClients[0].PlayerObject.gameObject;
            return m;
        }

        public static void BuildNetwork(GameObject playerPrefab)
        {
            var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            network.NetworkConfig.PlayerPrefab = playerPrefab;
        }

        /// <summary>
        /// A box with a rigidbody that moves without gravity, on that layer.
        /// </summary>
        public static GameObject BuildMover(string name, int layer, Vector3 position)
        {
            var go = new GameObject(name);
            go.layer = layer;
            go.transform.position = position;
            go.AddComponent<BoxCollider>();
            // With gravity off, only the velocity that WalkTo or the caller sets moves the box.
            go.AddComponent<Rigidbody>().useGravity = false;
            return go;
        }

        /// <summary>
        /// A mission prefab: NetworkObject and PackageMission, delivery point at that offset.
        /// </summary>
        public static GameObject BuildMission(Transform holder, string name, Vector3 deliveryOffset)
        {
            var go = new GameObject(name);
            go.transform.SetParent(holder);
            go.AddComponent<NetworkObject>();
            var point = new GameObject("DeliveryPoint").transform;
            point.SetParent(go.transform);
            point.localPosition = deliveryOffset;
            // As a child, the delivery point follows wherever a mission instance is placed, offset
            // by deliveryOffset.
            Host.SetField(go.AddComponent<PackageMission>(), "m_DeliveryPoint", point);
            return go;
        }

        /// <summary>
        /// A 4 m trigger box spawning the given (prefab, mission id) pairs for those layers.
        /// </summary>
        public static MissionSpawner BuildSpawner(Vector3 position, int layers, params (GameObject prefab, int id)[] missions)
        {
            var go = new GameObject("MissionSpawner");
            // The spawner stays inactive while its collider and private fields are set, and is
            // activated at the end, as a saved scene would have them before it wakes.
            go.SetActive(false);
            go.transform.position = position;
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(4f, 4f, 4f);
            go.AddComponent<NetworkObject>();
            var spawner = go.AddComponent<MissionSpawner>();
            // LayerMask takes the raw bit field, so layers must be a mask such as 1 <<
            // PlayerLayer, not a layer index.
            Host.SetField(spawner, "triggerLayers", new LayerMask { value = layers });
            // Each (prefab, id) pair becomes a MissionPrefabMapping with its private fields set,
            // kept in the order given.
            Host.SetField(spawner, "m_MissionPrefabs", missions.Select(p =>
            {
                var mapping = new MissionPrefabMapping();
                Host.SetField(mapping, "m_MissionPrefab", p.prefab);
                Host.SetField(mapping, "m_MissionId", p.id);
                return mapping;
            }).ToArray());
            go.SetActive(true);
            return spawner;
        }

        /// <summary>
        /// The player's input: walks toward the target at that speed (the physics step moves
        /// it) until done() or it arrives, at most 30 s.
        /// </summary>
        public static void WalkTo(GameObject player, Vector3 target, float speed, Func<bool> done)
        {
            var body = player.GetComponent<Rigidbody>();
            Vector3 offset = target - player.transform.position;
            // The 1500-frame cap matches 30 s at a 0.02 s step; the loop also ends when done() is
            // true or the player is within 5 cm of the target.
            for (int frame = 0; frame < 1500 && !done() && offset.magnitude > 0.05f; frame++)
            {
                // The clamp keeps one physics step from overshooting. With a 0.02 s step and 0.06
                // m left, 0.06 / 0.02 = 3 m/s, which is below a 5 m/s cap, so the step lands on
                // the target.
                body.linearVelocity = offset.normalized * Mathf.Min(speed, offset.magnitude / Time.fixedDeltaTime);
                Host.RunFrames(1);
                // The offset is measured again after the frame, because the physics step moved the
                // player, not this loop.
                offset = target - player.transform.position;
            }
            // Zeroing the velocity stops the body from drifting once the input ends.
            body.linearVelocity = Vector3.zero;
        }

        public static Dictionary<ulong, GameObject> Active(MissionSpawner spawner)
        {
            // Reads the spawner's private table from client id to active mission on each call, so
            // the WalkTo conditions see the current count.
            return Host.GetField<Dictionary<ulong, GameObject>>(spawner, "activeMissions");
        }

        private static string Describe(MissionSpawner spawner)
        {
            var active = Active(spawner);
            // Each entry is marked with whether its NetworkObject is spawned, so a mission that is
            // listed but not spawned stands out.
            return active.Count == 0 ? "none" : string.Join(", ", active.Select(p => "client " + p.Key + " -> " + p.Value.name
                + (p.Value.GetComponent<NetworkObject>().IsSpawned ? " (spawned)" : "")));
        }

        private static string Ui(Missions m)
        {
            return "text '" + m.Text.text + "' alpha " + m.Text.color.a.ToString("0.00") + ", background alpha " + m.Background.color.a.ToString("0.00");
        }

        private static void PrintOver(Missions m, float seconds, float every)
        {
            // The 1e-3 margin keeps float steps from adding an extra reading: 1.5 s in 0.25 s
            // steps gives 6, even if t accumulates to just under 1.5.
            for (float t = 0f; t < seconds - 1e-3f; t += every)
            {
                Host.RunSeconds(every);
                Console.WriteLine("  t=" + Time.time.ToString("0.00") + " UI " + Ui(m));
            }
        }
    }
}
