using System;
using System.Collections.Generic;
using System.Linq;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraSeatingController;
using FenmeVio.UltraSeatingController.Objects;
using IxroTro;
using Unity.Netcode;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// World: chunk streaming, spectator camera, LookAt, ObjectCleaner, TimedDestroy, HUD hider,
    /// network details, on-screen joystick.
    /// </summary>
    public static class WorldScene
    {
        public static void Run()
        {
            RunChunks();
            RunSpectator();
            RunLookAt();
            RunObjectCleaner();
            RunTimedDestroy();
            RunHudHider();
            RunNetworkDetails();
            RunJoystick();
        }

        private static void RunChunks()
        {
            Console.WriteLine("== chunk streaming: client ==");
            Host.Reset();
            var player = StartWithPlayers(false);
            var streamer = BuildStreamer(3);
            string last = null;
            // The client's player walks diagonally across the 3x3 grid at 40 m/s.
            for (int frame = 0; frame <= 300; frame++)
            {
                player.transform.position = new Vector3(0.8f, 0f, 0.8f) * frame - new Vector3(20f, 0f, 20f);
                Host.RunFrames(1);
                string loaded = Loaded(streamer);
                if (loaded != last)
                {
                    Console.WriteLine("  t=" + Time.time.ToString("0.00") + " player " + player.transform.position + " loaded: " + loaded);
                    last = loaded;
                }
            }
            Console.WriteLine("pooled (inactive) chunks: " + streamer.transform.Cast<Transform>().Count(t => !t.gameObject.activeSelf));

            foreach (bool host in new[] { false, true })
            {
                Console.WriteLine("== chunk streaming: " + (host ? "host" : "dedicated server") + " ==");
                Host.Reset();
                MissionsScene.BuildNetwork(null);
                if (host)
                    NetworkManager.Singleton.StartHost();
                else
                    NetworkManager.Singleton.StartServer();
                streamer = BuildStreamer(3);
                var chunks = streamer.transform.Cast<Transform>().Select(t => t.GetComponent<NetworkObject>()).ToList();
                var spawned = chunks.Where(c => c.IsSpawned).ToList();
                Console.WriteLine("spawned chunks: " + spawned.Count + " (distinct ids " + spawned.Select(c => c.NetworkObjectId).Distinct().Count()
                    + "), pooled copies: " + chunks.Count(c => !c.gameObject.activeSelf) + ", active: " + Loaded(streamer));
            }
        }

        private static void RunSpectator()
        {
            Console.WriteLine("== spectator camera: server ==");
            Host.Reset();
            var spectator = BuildSpectator(4f, 1f);
            StartWithPlayers(true);
            // The engine seeds its generator anew each run; this one shows a switch.
            UnityEngine.Random.InitState(3);
            Console.WriteLine("-- two players join: Player1 at the origin facing north, Player2 at (30, 0, 10) facing east --");
            for (int i = 0; i < 2; i++)
            {
                ulong id = NetworkManager.Singleton.ConnectClient();
                var p = NetworkManager.Singleton.ConnectedClients[id].PlayerObject.transform;
                p.name = "Player" + id;
                p.position = i == 0 ? Vector3.zero : new Vector3(30f, 0f, 10f);
                p.rotation = Quaternion.Euler(0f, i * 90f, 0f);
            }
            Transform last = null;
            for (int frame = 1; frame <= 600; frame++)
            {
                Host.RunFrames(1);
                var target = Host.GetField<Transform>(spectator, "currentTarget");
                if (frame % 50 == 0 || target != last)
                {
                    Console.WriteLine("  t=" + Time.time.ToString("0.00") + " spectating " + (target == null ? "nobody" : target.name)
                        + ", camera at " + spectator.transform.position + " looking " + spectator.transform.forward);
                }
                last = target;
            }

            Console.WriteLine("== spectator camera: client ==");
            Host.Reset();
            spectator = BuildSpectator(4f, 1f);
            StartWithPlayers(false);
            Console.WriteLine("spectator active on the client: " + spectator.gameObject.activeSelf);
        }

        private static void RunLookAt()
        {
            Console.WriteLine("== LookAt ==");
            Host.Reset();
            var rig = new GameObject("Rig").transform;
            var target = new GameObject("Target").transform;
            target.SetParent(rig);
            target.localPosition = new Vector3(3f, 0f, 4f);
            var turret = Configure<LookAt>("Turret", rig, ("m_Target", target));
            Host.RunFrames(1);
            Console.WriteLine("target at local " + target.localPosition + ": turret forward " + turret.transform.forward);
            target.localPosition = new Vector3(0f, 0f, -5f);
            Host.SetField(turret, "m_Offset", new Vector3(0f, 5f, 0f));
            Host.RunFrames(1);
            Console.WriteLine("target at local " + target.localPosition + ", offset (0, 5, 0): turret forward " + turret.transform.forward);
        }

        private static void RunObjectCleaner()
        {
            Console.WriteLine("== ObjectCleaner ==");
            Host.Reset();
            var wreck = new GameObject("Wreck");
            new GameObject("Body").transform.SetParent(wreck.transform);
            wreck.AddComponent<ObjectCleaner>();
            var debris = new GameObject("Debris");
            debris.transform.SetParent(wreck.transform);
            var decal = new GameObject("ScorchDecal").AddComponent<Renderer>();
            decal.transform.SetParent(wreck.transform);
            Console.WriteLine("children before re-enable: " + Children(wreck.transform));
            wreck.SetActive(false);
            wreck.SetActive(true);
            Host.RunFrames(1);
            Console.WriteLine("children after re-enable: " + Children(wreck.transform) + "; Debris destroyed: " + (debris == null)
                + "; decal parent: " + (decal.transform.parent == null ? "none" : decal.transform.parent.name) + ", alpha " + decal.material.color.a);
        }

        private static void RunTimedDestroy()
        {
            Console.WriteLine("== TimedDestroy ==");
            Host.Reset();
            var timed = BuildTimedDestroy("Wreck A", 1f);
            var cancelled = BuildTimedDestroy("Wreck B", 1f);
            var piece = cancelled.transform.GetChild(0);
            Host.RunSeconds(0.5f);
            Console.WriteLine("t=0.5: Wreck B's piece fell to " + piece.localPosition + "; Wreck B disabled");
            cancelled.SetActive(false);
            Console.WriteLine("  piece back at " + piece.localPosition + ", velocity " + piece.GetComponent<Rigidbody>().linearVelocity);
            Host.RunSeconds(0.48f);
            Console.WriteLine("t=" + Time.time.ToString("0.00") + ": Wreck A destroyed " + (timed == null));
            Host.RunFrames(2);
            Console.WriteLine("t=" + Time.time.ToString("0.00") + ": Wreck A destroyed " + (timed == null));
            Host.RunSeconds(2f);
            Console.WriteLine("t=" + Time.time.ToString("0.00") + ": Wreck B destroyed " + (cancelled == null));
        }

        private static void RunHudHider()
        {
            Console.WriteLine("== HUD hider ==");
            Host.Reset();
            var crosshair = new GameObject("Crosshair");
            var minimap = new GameObject("Minimap");
            var hider = Configure<HudHiderFiltered>("HudHider", null, ("m_ObjectsToHide", new[] { crosshair, null, minimap }));
            HudHiderFiltered.HideHUD();
            Console.WriteLine("HideHUD: crosshair " + crosshair.activeSelf + ", minimap " + minimap.activeSelf);
            HudHiderFiltered.ShowHUD();
            Console.WriteLine("ShowHUD: crosshair " + crosshair.activeSelf + ", minimap " + minimap.activeSelf);
            UnityEngine.Object.Destroy(hider.gameObject);
            Host.RunFrames(1);
            HudHiderFiltered.HideHUD();
            Console.WriteLine("hider destroyed, HideHUD: crosshair " + crosshair.activeSelf + ", minimap " + minimap.activeSelf);
        }

        private static void RunNetworkDetails()
        {
            Console.WriteLine("== network details ==");
            ulong client = BuildNetworkDetails(out GameObject details);
            Console.WriteLine("-- on the host, object owned by client " + client + " --");
            Host.RunFrames(1);
            Console.WriteLine("-- shown as client " + client + " --");
            NetworkManager.Singleton.SetLocalClient(client);
            Host.RunFrames(1);
            details.SetActive(false);
        }

        /// <summary>A host with a second client, and an object with NetworkDetails owned by that client, whose id it returns.</summary>
        public static ulong BuildNetworkDetails(out GameObject details)
        {
            Host.Reset();
            MissionsScene.BuildNetwork(null);
            NetworkManager.Singleton.StartHost();
            ulong client = NetworkManager.Singleton.ConnectClient();
            details = new GameObject("Details");
            details.AddComponent<NetworkObject>().SpawnWithOwnership(client);
            details.AddComponent<NetworkDetails>();
            return client;
        }

        private static void RunJoystick()
        {
            Console.WriteLine("== on-screen joystick ==");
            Host.Reset();
            var background = new GameObject("Background", typeof(RectTransform)).GetComponent<RectTransform>();
            background.anchoredPosition = new Vector2(150f, 150f);
            var handle = new GameObject("Handle", typeof(RectTransform)).GetComponent<RectTransform>();
            handle.SetParent(background);
            var joystick = Configure<JoystickToInputActions>("Joystick", null, ("background", background), ("handle", handle));
            Host.RunFrames(1);
            foreach (var point in new[] { new Vector2(190f, 180f), new Vector2(450f, 550f) })
            {
                joystick.OnDrag(point);
                Console.WriteLine("drag to " + point + ": handle at " + handle.anchoredPosition);
            }
            joystick.OnPointerUp();
            Console.WriteLine("release: handle at " + handle.anchoredPosition);
        }

        /// <summary>
        /// Starts the network with a player prefab: as a client (its own player object is
        /// returned) or as a dedicated server (no players yet).
        /// </summary>
        public static GameObject StartWithPlayers(bool server)
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var player = new GameObject("Player");
            player.transform.SetParent(prefabs.transform);
            player.AddComponent<NetworkObject>();
            MissionsScene.BuildNetwork(player);
            if (server)
            {
                NetworkManager.Singleton.StartServer();
                return null;
            }
            NetworkManager.Singleton.StartClient();
            return NetworkManager.Singleton.ConnectedClients[NetworkManager.Singleton.LocalClientId].PlayerObject.gameObject;
        }

        /// <summary>
        /// A streamer over a size x size grid of 100 m chunk prefabs (each with a NetworkObject).
        /// </summary>
        public static PrefabChunkStreamer BuildStreamer(int size)
        {
            var prefabs = new GameObject("ChunkPrefabs");
            prefabs.SetActive(false);
            var definitions = new List<PrefabChunkStreamer.ChunkDefinition>();
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    var prefab = new GameObject("Terrain_" + x + "_" + y);
                    prefab.transform.SetParent(prefabs.transform);
                    prefab.AddComponent<NetworkObject>();
                    definitions.Add(new PrefabChunkStreamer.ChunkDefinition { coord = new Vector2Int(x, y), prefab = prefab });
                }
            }
            return Configure<PrefabChunkStreamer>("ChunkStreamer", null, ("chunkDefinitions", definitions));
        }

        public static string Loaded(PrefabChunkStreamer streamer)
        {
            var active = Host.GetField<Dictionary<Vector2Int, GameObject>>(streamer, "_active");
            return active.Count == 0 ? "none" : string.Join(" ", active.Keys.OrderBy(c => c.y).ThenBy(c => c.x));
        }

        /// <summary>
        /// An in-scene spectator camera (spawned when the network starts).
        /// </summary>
        public static SpectatorCameraController BuildSpectator(float switchInterval, float refreshInterval)
        {
            new GameObject("PlayerManager").AddComponent<PlayerManager>();
            var go = new GameObject("SpectatorCamera");
            go.AddComponent<NetworkObject>();
            var spectator = go.AddComponent<SpectatorCameraController>();
            spectator.switchInterval = switchInterval;
            spectator.refreshInterval = refreshInterval;
            return spectator;
        }

        /// <summary>
        /// A TimedDestroy with that delay and a falling rigidbody piece at local (0, 2, 0).
        /// </summary>
        public static GameObject BuildTimedDestroy(string name, float delay)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var piece = new GameObject("Piece");
            piece.transform.SetParent(go.transform);
            piece.transform.localPosition = new Vector3(0f, 2f, 0f);
            piece.AddComponent<Rigidbody>();
            Host.SetField(go.AddComponent<TimedDestroy>(), "m_Delay", delay);
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Adds T on a new object with its serialized fields set before it wakes, as a saved
        /// scene would.
        /// </summary>
        public static T Configure<T>(string name, Transform parent, params (string field, object value)[] fields) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            var component = go.AddComponent<T>();
            WeaponsScene.Set(component, fields);
            go.SetActive(true);
            return component;
        }

        private static string Children(Transform parent)
        {
            return string.Join(", ", parent.Cast<Transform>().Select(t => t.name));
        }
    }
}
