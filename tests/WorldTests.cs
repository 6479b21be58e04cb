/*
 * Tests world-side behaviour, starting with a chunk streamer that loads prefab chunks around a
 * player on clients and spawns them all on a server or host. It also covers a server-only
 * spectator camera, LookAt, ObjectCleaner, timed destruction, HUD hiding, a network-state OnGUI
 * readout and an on-screen joystick. Scenes are built through the WorldScene and MissionsScene
 * helpers, time advances with Host.RunFrames or Host.RunSeconds, and log output is read with
 * WmsLog.Capture. MoveAndLoad is the shared streaming step: it teleports the player, lets the
 * streamer run for 0.6 s, then reads which chunks are loaded.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraSeatingController;
using FenmeVio.UltraSeatingController.Objects;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WorldTests
    {
        /// <summary>
        /// Returns WorldScene.Loaded's text for the streamer, such as "(0, 0)" or "none", after 0.6
        /// s of frames so the streamer can react to the new position.
        /// </summary>
        private static string MoveAndLoad(GameObject player, PrefabChunkStreamer streamer, float x, float z)
        {
            player.transform.position = new Vector3(x, 0f, z);
            Host.RunSeconds(0.6f);
            return WorldScene.Loaded(streamer);
        }

        /// <summary>
        /// A size-3 streamer is taken here as nine chunks. At (150, 150) the four chunks from (1,
        /// 1) to (2, 2) load, so the other five must be inactive, including (0, 0), which was
        /// loaded earlier.
        /// </summary>
        [Fact]
        public void ClientLoadsChunksNearThePlayerAndUnloadsFarOnes()
        {
            Host.Reset();
            var player = WorldScene.StartWithPlayers(false);
            var streamer = WorldScene.BuildStreamer(3);

            Assert.Equal("(0, 0)", MoveAndLoad(player, streamer, 0f, 0f));
            Assert.Equal("(1, 1) (2, 1) (1, 2) (2, 2)", MoveAndLoad(player, streamer, 150f, 150f));
            Assert.Equal(5, streamer.transform.Cast<Transform>().Count(t => !t.gameObject.activeSelf));
        }

        /// <summary>
        /// The same checks run once as server and once as host. The size-2 streamer spawns four
        /// chunks with four distinct network ids as soon as it is built. A player announced far
        /// away at (1000, 0, 1000) through the CharacterAttached signal deactivates none of them.
        /// </summary>
        [Fact]
        public void ServerAndHostSpawnEveryChunkOnce()
        {
            foreach (bool host in new[] { false, true })
            {
                Host.Reset();
                MissionsScene.BuildNetwork(null);
                if (host)
                    NetworkManager.Singleton.StartHost();
                else
                    NetworkManager.Singleton.StartServer();
                var streamer = WorldScene.BuildStreamer(2);

                var spawned = streamer.transform.Cast<Transform>().Select(t => t.GetComponent<NetworkObject>()).Where(n => n.IsSpawned).ToList();
                Assert.Equal(4, spawned.Count);
                Assert.Equal(4, spawned.Select(n => n.NetworkObjectId).Distinct().Count());
                var player = new GameObject("Player");
                player.transform.position = new Vector3(1000f, 0f, 1000f);
                SignalDispatcher.DispatchSignal("CharacterAttached", player);
                Host.RunSeconds(0.6f);
                Assert.All(spawned, n => Assert.True(n.gameObject.activeSelf));
            }
        }

        /// <summary>
        /// Loading needs the player inside the load distance, but unloading waits for the unload
        /// distance. So 90 m from an unloaded state loads nothing, while 99 m after loading at 79 m
        /// keeps the chunk. A copy of the same definitions with a pool size of 0 loads nothing even
        /// at the origin.
        /// </summary>
        [Fact]
        public void Streaming_KeepsALoadedChunkUntilItsUnloadDistanceAndNeedsAPool()
        {
            Host.Reset();
            var player = WorldScene.StartWithPlayers(false);
            var streamer = WorldScene.BuildStreamer(1);
            streamer.unloadThreshold = 0.5f; // load within 80 m, unload past 100 m

            Assert.Equal("none", MoveAndLoad(player, streamer, 90f, 0f));
            Assert.Equal("(0, 0)", MoveAndLoad(player, streamer, 79f, 0f));
            Assert.Equal("(0, 0)", MoveAndLoad(player, streamer, 99f, 0f));
            Assert.Equal("none", MoveAndLoad(player, streamer, 101f, 0f));

            var definitions = new List<PrefabChunkStreamer.ChunkDefinition>(streamer.chunkDefinitions);
            var unpooled = WorldScene.Configure<PrefabChunkStreamer>("Unpooled", null, ("poolSizePerChunk", 0), ("chunkDefinitions", definitions));
            Assert.Equal("none", MoveAndLoad(player, unpooled, 0f, 0f));
        }

        /// <summary>
        /// The player is connected through ConnectClient, whose returned id indexes
        /// ConnectedClients. The player faces +x at (5, 0, 5) and is followed from (-5, 5, 5), 10
        /// units behind and 5 up. The camera looks at a point 1.5 above the player to within a dot
        /// product of 0.9998.
        /// </summary>
        [Fact]
        public void ServerFollowsAPlayerFromBehindAndAbove()
        {
            Host.Reset();
            WorldScene.StartWithPlayers(true);
            var player = NetworkManager.Singleton.ConnectedClients[NetworkManager.Singleton.ConnectClient()].PlayerObject.transform;
            player.position = new Vector3(5f, 0f, 5f);
            player.rotation = Quaternion.Euler(0f, 90f, 0f);
            var spectator = WorldScene.BuildSpectator(10f, 2f);
            spectator.GetComponent<NetworkObject>().Spawn();

            Host.RunSeconds(2f);

            Assert.Same(player, Host.GetField<Transform>(spectator, "currentTarget"));
            Assert.True(Vector3.Distance(new Vector3(-5f, 5f, 5f), spectator.transform.position) < 0.05f);
            Vector3 toTarget = (player.position + Vector3.up * 1.5f - spectator.transform.position).normalized;
            Assert.True(Vector3.Dot(toTarget, spectator.transform.forward) > 0.9998f);
        }

        /// <summary>
        /// Starting the server with no connected players logs a warning. Two clients then join: no
        /// target is chosen by 3.9 s, but one is by 7.1 s. The log from that later window holds two
        /// Spectating messages, counted by splitting on the word.
        /// </summary>
        [Fact]
        public void Spectator_WarnsWithNoPlayersThenPicksUpJoinersAtItsIntervals()
        {
            Host.Reset();
            var spectator = WorldScene.BuildSpectator(3f, 1f);
            string log = WmsLog.Capture(() => WorldScene.StartWithPlayers(true));
            Assert.Contains("[Warning] SpectatorCameraController: No players found to spectate.", log);

            NetworkManager.Singleton.ConnectClient();
            NetworkManager.Singleton.ConnectClient();
            log = WmsLog.Capture(() => Host.RunSeconds(3.9f));
            Assert.Null(Host.GetField<Transform>(spectator, "currentTarget"));
            log = WmsLog.Capture(() => Host.RunSeconds(3.2f));

            Assert.NotNull(Host.GetField<Transform>(spectator, "currentTarget"));
            Assert.Equal(2, log.Split("Spectating").Length - 1);
        }

        /// <summary>
        /// Started as a client rather than a server, the spectator deactivates its own object.
        /// </summary>
        [Fact]
        public void Spectator_DisablesItselfOnAClient()
        {
            Host.Reset();
            var spectator = WorldScene.BuildSpectator(3f, 1f);
            WorldScene.StartWithPlayers(false);

            Assert.False(spectator.gameObject.activeSelf);
        }

        /// <summary>
        /// The expected direction is the turret's offset from the target in the rig's local space
        /// plus m_Offset. (0, 0, 1) - (3, 0, 4) = (-3, 0, -3), and adding (0, 1, 0) gives (-3, 1,
        /// -3), which is normalised and compared with the turret's local forward after one frame.
        /// </summary>
        [Fact]
        public void LookAtTurnsAlongTheLocalOffsetFromItsTarget()
        {
            Host.Reset();
            var rig = new GameObject("Rig").transform;
            rig.rotation = Quaternion.Euler(0f, 90f, 0f);
            var target = new GameObject("Target").transform;
            target.SetParent(rig, false);
            target.localPosition = new Vector3(3f, 0f, 4f);
            var turret = WorldScene.Configure<LookAt>("Turret", rig, ("m_Target", target), ("m_Offset", new Vector3(0f, 1f, 0f)));
            turret.transform.localPosition = new Vector3(0f, 0f, 1f);

            Host.RunFrames(1);

            Vector3 expected = new Vector3(-3f, 1f, -3f).normalized;
            Assert.True(Vector3.Distance(expected, turret.transform.localRotation * Vector3.forward) < 1e-4f);
        }

        /// <summary>
        /// ObjectCleaner is added while Body is the only child, so Body counts as original. After a
        /// disable and re-enable, the active Debris added later is destroyed, the Renderer decal is
        /// detached and faded to zero alpha, and the inactive Hidden child stays.
        /// </summary>
        [Fact]
        public void ReEnableStripsAddedActiveChildrenAndFadesDecals()
        {
            Host.Reset();
            var wreck = new GameObject("Wreck");
            var body = new GameObject("Body").transform;
            body.SetParent(wreck.transform);
            wreck.AddComponent<ObjectCleaner>();
            var debris = new GameObject("Debris");
            debris.transform.SetParent(wreck.transform);
            var decal = new GameObject("BloodDecal").AddComponent<Renderer>();
            decal.transform.SetParent(wreck.transform);
            var hidden = new GameObject("Hidden");
            hidden.SetActive(false);
            hidden.transform.SetParent(wreck.transform);

            wreck.SetActive(false);
            wreck.SetActive(true);
            Host.RunFrames(1);

            Assert.True(debris == null);
            Assert.Null(decal.transform.parent);
            Assert.Equal(0f, decal.material.color.a);
            Assert.Same(wreck.transform, body.parent);
            Assert.Same(wreck.transform, hidden.transform.parent);
        }

        /// <summary>
        /// Disabling a timed object before its 1 s delay puts its falling piece back at local (0,
        /// 2, 0) with zero velocity and stops the countdown. The untouched object is destroyed one
        /// frame after the 1 s mark. Re-enabling the cancelled object restarts the full delay, so
        /// it is gone within 1.02 s.
        /// </summary>
        [Fact]
        public void DestroyedAfterDelayUnlessDisabledWhichResetsRigidbodies()
        {
            Host.Reset();
            var timed = WorldScene.BuildTimedDestroy("A", 1f);
            var cancelled = WorldScene.BuildTimedDestroy("B", 1f);
            var piece = cancelled.transform.GetChild(0);
            Host.RunSeconds(0.5f);
            Assert.True(piece.localPosition.y < 1f);
            cancelled.SetActive(false);
            Assert.Equal(new Vector3(0f, 2f, 0f), piece.localPosition);
            Assert.Equal(Vector3.zero, piece.GetComponent<Rigidbody>().linearVelocity);

            Host.RunSeconds(0.5f);
            Assert.True(timed != null);
            Host.RunFrames(1);
            Assert.True(timed == null);
            Host.RunSeconds(2f);
            Assert.True(cancelled != null);

            cancelled.SetActive(true);
            Host.RunSeconds(1.02f);
            Assert.True(cancelled == null);
        }

        /// <summary>
        /// A null entry in the hide list is skipped while the crosshair is toggled. HideHUD and
        /// ShowHUD are static and act only while a hider instance exists, so once the hider is
        /// destroyed, HideHUD leaves the crosshair shown.
        /// </summary>
        [Fact]
        public void HideAndShowSkipEmptyEntriesAndNeedAnInstance()
        {
            Host.Reset();
            var crosshair = new GameObject("Crosshair");
            var hider = WorldScene.Configure<HudHiderFiltered>("Hider", null, ("m_ObjectsToHide", new[] { null, crosshair }));

            HudHiderFiltered.HideHUD();
            Assert.False(crosshair.activeSelf);
            HudHiderFiltered.ShowHUD();
            Assert.True(crosshair.activeSelf);

            Object.Destroy(hider.gameObject);
            Host.RunFrames(1);
            HudHiderFiltered.HideHUD();
            Assert.True(crosshair.activeSelf);
        }

        /// <summary>
        /// The readout is captured once as the host, client 0, and once after switching the local
        /// client to the object's owner, client 1, so IsOwner flips from False to True.
        /// </summary>
        [Fact]
        public void OnGuiShowsTheObjectsNetworkStateForTheLocalClient()
        {
            ulong client = WorldScene.BuildNetworkDetails(out _);

            string host = WmsLog.Capture(() => Host.RunFrames(1));
            NetworkManager.Singleton.SetLocalClient(client);
            string asClient = WmsLog.Capture(() => Host.RunFrames(1));

            Assert.Contains("IsHost: True", host);
            Assert.Contains("IsOwner: False", host);
            Assert.Contains("OwnerClientId: 1", host);
            Assert.Contains("LocalClientId: 0", host);
            Assert.Contains("IsOwner: True", asClient);
            Assert.Contains("LocalClientId: 1", asClient);
        }

        /// <summary>
        /// The handle follows the drag relative to the background at (100, 100). Dragging to (130,
        /// 60) gives (30, -40), exactly 50 long and so within range. Dragging to (100, 400) gives
        /// (0, 300), which is clamped to the 50 range as (0, 50). Releasing the pointer recentres
        /// the handle at zero.
        /// </summary>
        [Fact]
        public void DragMovesHandleWithinRangeAndReleaseRecentres()
        {
            Host.Reset();
            var background = new GameObject("Background", typeof(RectTransform)).GetComponent<RectTransform>();
            background.anchoredPosition = new Vector2(100f, 100f);
            var handle = new GameObject("Handle", typeof(RectTransform)).GetComponent<RectTransform>();
            var joystick = WorldScene.Configure<JoystickToInputActions>("Joystick", null, ("background", background), ("handle", handle), ("maxRange", 50f));
            Host.RunFrames(1);

            joystick.OnDrag(new Vector2(130f, 60f));
            Assert.True(Vector2.Distance(new Vector2(30f, -40f), handle.anchoredPosition) < 1e-4f);
            joystick.OnDrag(new Vector2(100f, 400f));
            Assert.True(Vector2.Distance(new Vector2(0f, 50f), handle.anchoredPosition) < 1e-4f);
            joystick.OnPointerUp();
            Assert.Equal(Vector2.zero, handle.anchoredPosition);
        }
    }
}
