/*
 * Tests a networked mission flow. A player walks into a trigger and gets a mission object for its
 * own client, then walks to that mission's delivery point to finish it, while the mission text and
 * background fade in and out over simulated time. Each test calls Host.Reset, builds a fresh scene
 * through MissionsScene and advances frames or seconds with Host. Missions are looked up by client
 * id in the spawner's active map. WmsLog redirects Console.Out around an action so tests can
 * assert on what was logged.
 */
using System;
using System.IO;
using Example;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Captures what the code logs to the console while the action runs.
    /// </summary>
    internal static class WmsLog
    {
        /// <summary>
        /// Returns only what the action writes to Console.Out, because a fresh StringWriter is
        /// installed just before the action runs.
        /// </summary>
        public static string Capture(Action action)
        {
            // Kept so the finally block can restore the console even if the action throws. Without
            // that, later output from other tests would keep landing in this capture buffer.
            TextWriter previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            // Runs only after the normal path has restored the console. If the action throws,
            // nothing is returned and the exception propagates to the test.
            return writer.ToString();
        }
    }

    public class MissionsTests
    {
        /// <summary>
        /// Yields null when the client has no entry, so WalkTo predicates can poll for a mission
        /// appearing or disappearing.
        /// </summary>
        private static GameObject MissionOf(MissionsScene.Missions m, ulong clientId)
        {
            return MissionsScene.Active(m.Spawner).TryGetValue(clientId, out var mission) ? mission : null;
        }

        /// <summary>
        /// Takes the mission's first child as its delivery point, so a mission object with no
        /// children cannot be used here.
        /// </summary>
        private static Vector3 DeliveryOf(GameObject mission)
        {
            return mission.transform.GetChild(0).position;
        }

        [Fact]
        public void WalkInGetsMissionShownThenDeliveryCompletesAndHidesIt()
        {
            Host.Reset();
            var m = MissionsScene.Build();
            // The predicate waits for client 0, the host's own player, to hold a mission.
            MissionsScene.WalkTo(m.Player, Vector3.zero, 5f, () => MissionOf(m, 0) != null);
            var mission = MissionOf(m, 0);
            Assert.True(mission.GetComponent<NetworkObject>().IsSpawned);
            // A little over one second, so the fade-in that the UI test times at one second has
            // finished before alpha is read.
            Host.RunSeconds(1.1f);
            // Accepts any available mission name, since which mission the spawner picked is not
            // fixed by this test.
            Assert.Contains(m.Manager.availableMissions, i => i.missionName == m.Text.text);
            Assert.Equal(1f, m.Text.color.a);

            MissionsScene.WalkTo(m.Player, DeliveryOf(mission), 5f, () => MissionOf(m, 0) == null);
            // One more frame lets the deferred Destroy complete before the null check below.
            Host.RunFrames(1);
            // Uses == instead of Assert.Null because Unity's overloaded equality reports a
            // destroyed object as null while the C# reference is still set.
            Assert.True(mission == null);
            // 11.1 s covers the delay after completion and the fade-out: the UI test shows alpha
            // still 1 at 9.9 s, mid-fade at 10.5 s and 0 by 11.1 s.
            Host.RunSeconds(11.1f);
            Assert.Equal(0f, m.Text.color.a);
            Assert.Equal(0f, m.Background.color.a);
        }

        [Fact]
        public void Trigger_OnlyANetworkedObjectOnATriggerLayerStartsAMission()
        {
            Host.Reset();
            var m = MissionsScene.Build();
            // The crate has a NetworkObject but sits on layer 0. The ghost below is on the player
            // layer but has no NetworkObject. Neither may start a mission.
            var crate = MissionsScene.BuildMover("Crate", 0, new Vector3(-6f, 0f, -1.5f));
            crate.AddComponent<NetworkObject>();
            var ghost = MissionsScene.BuildMover("Ghost", MissionsScene.PlayerLayer, new Vector3(6f, 0f, 1.5f));
            // Opposite velocities along x carry both movers toward the trigger at the origin
            // during the half-second run.
            crate.GetComponent<Rigidbody>().linearVelocity = new Vector3(10f, 0f, 0f);
            ghost.GetComponent<Rigidbody>().linearVelocity = new Vector3(-10f, 0f, 0f);

            string log = WmsLog.Capture(() => Host.RunSeconds(0.5f));

            Assert.Empty(MissionsScene.Active(m.Spawner));
            Assert.Equal("", m.Text.text);
            // Splitting on the message and subtracting one counts how often it was logged. A count
            // of one means the ghost passed the layer check and was logged, yet still got no
            // mission.
            Assert.Equal(1, log.Split("Player entered trigger zone").Length - 1); // the ghost only
        }

        [Fact]
        public void Trigger_EnteringAgainReplacesThePlayersMission()
        {
            Host.Reset();
            var m = MissionsScene.Build();
            MissionsScene.WalkTo(m.Player, Vector3.zero, 5f, () => MissionOf(m, 0) != null);
            var first = MissionOf(m, 0);

            // A predicate that is never true makes the walk run its full length, taking the player
            // out of the zone toward z = -8.
            MissionsScene.WalkTo(m.Player, new Vector3(0f, 0f, -8f), 5f, () => false);
            // Waits until client 0's mission is a different object from the first, which happens
            // only after re-entry replaces it.
            MissionsScene.WalkTo(m.Player, Vector3.zero, 5f, () => MissionOf(m, 0) != first);
            Host.RunFrames(1);

            Assert.NotNull(MissionOf(m, 0));
            // The replaced mission must be destroyed, not just unregistered. The check again
            // relies on Unity's destroyed-object equality.
            Assert.True(first == null);
        }

        [Fact]
        public void Spawner_WithoutPrefabsLogsError()
        {
            Host.Reset();
            MissionsScene.BuildNetwork(null);
            // Shifting 1 by PlayerLayer builds a layer mask with only that layer's bit set.
            MissionsScene.BuildSpawner(Vector3.zero, 1 << MissionsScene.PlayerLayer);

            // The error is expected during StartHost, so only the host start is captured, not the
            // scene build.
            string log = WmsLog.Capture(() => NetworkManager.Singleton.StartHost());

            Assert.Contains("[Error] [MissionSpawner] No mission prefabs assigned!", log);
        }

        [Fact]
        public void Mission_IsPerClientAndOnlyItsPlayerDelivers()
        {
            Host.Reset();
            var m = MissionsScene.Build();
            // The counters prove that a mission held by another client raises neither manager
            // event, and the host's text stays hidden at the end.
            int started = 0, completed = 0;
            m.Manager.OnMissionStarted += id => started++;
            m.Manager.OnMissionCompleted += () => completed++;
            ulong other = NetworkManager.Singleton.ConnectClient();
            var otherPlayer = NetworkManager.Singleton.ConnectedClients[other].PlayerObject.gameObject;
            // The second player starts 10 m away along z, so it has to walk into the zone.
            otherPlayer.transform.position = new Vector3(0f, 0f, 10f);

            MissionsScene.WalkTo(otherPlayer, Vector3.zero, 5f, () => MissionOf(m, other) != null);
            var mission = MissionOf(m, other);
            Assert.Null(MissionOf(m, 0));
            // The host's player detours first and then stands on the other client's delivery
            // point. The mission must survive this, because only its own player can deliver it.
            MissionsScene.WalkTo(m.Player, new Vector3(10f, 0f, -10f), 5f, () => false);
            MissionsScene.WalkTo(m.Player, DeliveryOf(mission), 5f, () => false);
            Assert.Same(mission, MissionOf(m, other));
            MissionsScene.WalkTo(otherPlayer, DeliveryOf(mission), 5f, () => MissionOf(m, other) == null);

            Assert.Null(MissionOf(m, other));
            Assert.Equal(0, started);
            Assert.Equal(0, completed);
            Assert.Equal(0f, m.Text.color.a);
        }

        [Fact]
        public void Ui_FadesInOverASecondAndOutAfterItsDelay()
        {
            Host.Reset();
            var m = MissionsScene.Build();
            // One frame runs before the manager is called directly, as in the next UI test.
            Host.RunFrames(1);

            m.Manager.StartMission(1);
            Host.RunSeconds(0.5f);
            // Halfway through the one-second fade, text alpha is about 0.5. If the background
            // fades linearly, its 0.15–0.2 at the same moment points to a lower full alpha of
            // roughly 0.3 to 0.4.
            Assert.InRange(m.Text.color.a, 0.45f, 0.55f);
            Assert.InRange(m.Background.color.a, 0.15f, 0.2f);
            Host.RunSeconds(0.6f);
            Assert.Equal(1f, m.Text.color.a);

            m.Manager.CompleteMission();
            // After completion the text stays fully opaque for about 10 s. It is still 1 at 9.9 s,
            // between 0.4 and 0.6 at 10.5 s, and 0 by 11.1 s.
            Host.RunSeconds(9.9f);
            Assert.Equal(1f, m.Text.color.a);
            Host.RunSeconds(0.6f);
            Assert.InRange(m.Text.color.a, 0.4f, 0.6f);
            Host.RunSeconds(0.6f);
            Assert.Equal(0f, m.Text.color.a);
        }

        [Fact]
        public void Ui_UnknownMissionIgnoredAndNewMissionWhileShownSwapsText()
        {
            Host.Reset();
            var m = MissionsScene.Build();
            Host.RunFrames(1);

            // Id 99 has no entry, so nothing is shown and alpha stays 0.
            m.Manager.StartMission(99);
            Host.RunSeconds(0.5f);
            Assert.Equal(0f, m.Text.color.a);

            m.Manager.StartMission(1);
            Host.RunSeconds(1.1f);
            // Starting mission 2 while mission 1 is fully shown swaps the text within one frame at
            // full alpha. Id 2 maps to availableMissions[1], so mission ids count from 1.
            m.Manager.StartMission(2);
            Host.RunFrames(1);
            Assert.Equal(m.Manager.availableMissions[1].missionName, m.Text.text);
            Assert.Equal(1f, m.Text.color.a);

            // A mission that starts while the last one waits to fade out stays shown.
            m.Manager.CompleteMission();
            // Three seconds into the post-completion wait, well before the fade would begin at
            // about 10 s.
            Host.RunSeconds(3f);
            m.Manager.StartMission(1);
            // Twelve seconds runs past the point where the old fade-out would have ended, so an
            // alpha of 1 shows the pending fade was dropped.
            Host.RunSeconds(12f);
            Assert.Equal(1f, m.Text.color.a);
        }
    }
}
