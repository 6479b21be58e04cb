/*
 * Exercises the game-mode add-on in three runs, the first two resetting the host first. The
 * deathmatch run builds a master, a two-team manager and a scoreboard, then starts a host and one
 * client. It shoots the client through Health.Damage, adds extra team points and lets the round
 * and pause timers run out while printing the board. The capture-zone run rebuilds a zone under
 * four combinations of master type and renderer, showing whether the zone survives its first frame
 * and what colour it takes. The table run writes a mixed-type table through a network buffer and
 * compares each value read back with what was sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenmeVio.UltraGameSystem.Addons.GameModes;
using FenmeVio.UltraGameSystem.Addons.GameModes.DeathMatch;
using FenmeVio.UltraGameSystem.Addons.GameModes.DeathMatch.Objectives.CTF;
using FenmeVio.UltraGameSystem.Addons.GameModes.Master;
using FenmeVio.UltraGameSystem.Addons.GameModes.UI;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraGameSystem.Shared;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Game modes: deathmatch scoring and its scoreboard, CTF capture zones, the network table.
    /// </summary>
    public static class ModesScene
    {
        /// <summary>
        /// A deathmatch scene: its master, teams, scoreboard and the two connected players.
        /// </summary>
        public class Deathmatch
        {
            public MPDMMaster Master;
            public MPDMTeamManager TeamManager;
            public GameObject Panel;
            public Text Text;
            public MPPlayer HostPlayer;
            public MPPlayer ClientPlayer;
            /// <summary>
            /// The id ConnectClient returned, used to find ClientPlayer in MPPlayer.Players.
            /// </summary>
            public ulong ClientId;
        }

        public static void Run()
        {
            RunDeathmatch();
            RunCaptureZones();
            RunTable();
        }

        private static void RunDeathmatch()
        {
            Console.WriteLine("== deathmatch scoring ==");
            // A 3 s round and a 1 s pause; the RunSeconds calls below step past them, 3.1 s for
            // the round and then 1 s for the pause.
            var dm = BuildDeathmatch(3f, 1f);
            Console.WriteLine("teams: " + string.Join(", ", dm.TeamManager.Teams.Select(t => t.Name + " (" + t.GetType().Name + ")")));
            Console.WriteLine("host player on " + dm.HostPlayer.Team.Name + ", client " + dm.ClientId + " on " + dm.ClientPlayer.Team.Name);

            var health = dm.ClientPlayer.GetComponent<Health>();
            // Both 60-point hits come from the host's player object, so the host is the source its
            // stats can credit.
            health.Damage(60f, dm.HostPlayer.gameObject);
            health.Damage(60f, dm.HostPlayer.gameObject);
            Console.WriteLine("host shoots the client twice: client health " + health.Value + ", host Score " + dm.HostPlayer.Stats.Get("Score"));
            PrintScores(dm);

            // Teams[1] is Blue, the second team BuildTeamManager lists; it is read as a deathmatch
            // team so its score can be raised.
            dm.TeamManager.AddExtraScore((MPDMTeam)dm.TeamManager.Teams[1], 5);
            // The scores are printed only after RefreshTeams, which follows each AddExtraScore
            // here.
            dm.TeamManager.RefreshTeams();
            Console.WriteLine("Blue gets 5 extra points:");
            PrintScores(dm);

            Console.WriteLine("scoreboard in use: " + MPScoreBoard.UseScoreBoard + ", visible: " + dm.Panel.activeSelf);
            // Runs 0.1 s past the 3 s round, so the round has ended before the freeze and the
            // board are read.
            Host.RunSeconds(3.1f);
            Console.WriteLine("round over: frozen " + dm.Master.IsFrozen + ", board visible: " + dm.Panel.activeSelf + ", text: " + Flat(dm.Text.text));
            // Teams[0] is Red; adding points while the board shows checks whether the board
            // redraws.
            dm.TeamManager.AddExtraScore((MPDMTeam)dm.TeamManager.Teams[0], 2);
            dm.TeamManager.RefreshTeams();
            Console.WriteLine("Red gets 2 extra points, board redrawn: " + Flat(dm.Text.text));
            // 1 s covers the 1 s pause set in BuildDeathmatch.
            Host.RunSeconds(1f);
            Console.WriteLine("pause over: frozen " + dm.Master.IsFrozen + ", board visible: " + dm.Panel.activeSelf);
        }

        private static void RunCaptureZones()
        {
            Console.WriteLine("== CTF capture zones ==");
            var cases = new (string label, GameType? type, bool renderer)[]
            {
                ("CTF master", GameType.CTF, true),
                ("DeathMatch master", GameType.DeathMatch, true),
                ("no master", null, true),
                ("CTF master, no renderer", GameType.CTF, false),
            };
            foreach (var c in cases)
            {
                // Each case starts from an empty scene, so a master or zone from an earlier case
                // cannot affect it.
                Host.Reset();
                // A null type means the case has no master object at all.
                if (c.type.HasValue)
                {
                    BuildMaster(c.type.Value, 300f, 10f);
                }
                BuildTeamManager();
                var zone = BuildZone(1, 0.25f, c.renderer);
                // One frame lets the zone run its first frame before it is inspected.
                Host.RunFrames(1);
                // zone == null uses Unity's equality, which is true for a destroyed object, so a
                // removed zone yields no renderer.
                var renderer = zone == null ? null : zone.GetComponent<Renderer>();
                Console.WriteLine(c.label + ": zone " + (zone == null ? "destroyed" : "kept")
                    + (renderer != null ? ", colour " + renderer.material.color + " (Blue team " + MPTeamManager.GetTeamColor(1) + ")" : ""));
            }
        }

        private static void RunTable()
        {
            Console.WriteLine("== network table ==");
            var nested = new Hashtable { { "inner", 7 } };
            var table = BuildTable(nested);
            // A byte key is added after the build, so the table also holds a non-string key.
            table.Add((byte)3, "byte key");
            var copy = RoundTrip(table);
            foreach (var entry in table)
            {
                var back = copy.Get(entry.Key);
                // A nested table is shown by its "inner" entry; any other value is followed by its
                // type name, so a changed type is visible.
                string shown = back is Hashtable h ? "{inner=" + h.Get("inner") + "}" : back == null ? "null" : back + " (" + back.GetType().Name + ")";
                // Other values are compared with Equals, which for boxed numbers also needs the
                // same type, so a value read back as a different numeric type counts as unequal.
                bool equal = back is Hashtable inner ? Equals(inner.Get("inner"), nested.Get("inner")) : Equals(back, entry.Value);
                Console.WriteLine("  " + entry.Key + ": " + shown + (equal ? ", equal" : " (sent " + entry.Value.GetType().Name + " " + entry.Value + ")"));
            }
            // The byte key is looked up directly in the copy, both through the indexer and through
            // ContainsKey.
            Console.WriteLine("byte key 3 read back: " + copy[(byte)3] + ", contains: " + copy.ContainsKey((byte)3));
        }

        private static void PrintScores(Deathmatch dm)
        {
            // Score is read from the deathmatch team type, hence the cast on each team.
            Console.WriteLine("  " + string.Join(", ", dm.TeamManager.Teams.Select(t => t.Name + " " + ((MPDMTeam)t).Score)));
        }

        private static string Flat(string text)
        {
            // Puts the multi-line board text on one console line.
            return text.Replace("\n", " | ");
        }

        /// <summary>
        /// Network manager, deathmatch master, Red/Blue team manager and scoreboard; after the first
        /// frame the host starts and a client connects, each with a player on its own team.
        /// </summary>
        public static Deathmatch BuildDeathmatch(float roundTime, float pauseTime)
        {
            Host.Reset();
            // Statics outlive Host.Reset as they outlive a scene load; a fresh game starts clean.
            MPPlayer.Players.Clear();

            var dm = new Deathmatch();
            // The manager is created first and given its player prefab before StartHost, which
            // creates each client's player from it.
            var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            network.NetworkConfig.PlayerPrefab = BuildPlayerPrefab();
            dm.Master = BuildMaster(GameType.DeathMatch, roundTime, pauseTime);
            dm.TeamManager = BuildTeamManager();

            var canvas = new GameObject("Canvas");
            dm.Panel = new GameObject("ScorePanel");
            dm.Panel.transform.SetParent(canvas.transform);
            // The panel starts hidden; the printouts read activeSelf to see when the board shows
            // it.
            dm.Panel.SetActive(false);
            dm.Text = dm.Panel.AddComponent<Text>();
            var board = canvas.AddComponent<MPScoreBoard>();
            Host.SetField(board, "m_Panel", dm.Panel);
            Host.SetField(board, "m_Text", dm.Text);

            // One frame runs before the host starts, so the scene's components have had a frame
            // before any player exists.
            Host.RunFrames(1);
            network.StartHost();
            dm.ClientId = network.ConnectClient();
            // Players are found by client id in the static MPPlayer.Players, which is why it was
            // cleared above.
            dm.HostPlayer = MPPlayer.Players[network.LocalClientId];
            dm.ClientPlayer = MPPlayer.Players[dm.ClientId];
            return dm;
        }

        /// <summary>
        /// The player prefab: kept inactive, as a prefab asset is not a live scene object.
        /// </summary>
        public static GameObject BuildPlayerPrefab()
        {
            var player = new GameObject("Player");
            player.SetActive(false);
            player.AddComponent<NetworkObject>();
            player.AddComponent<Health>();
            player.AddComponent<MPPlayerStats>();
            player.AddComponent<MPLocalPlayer>();
            player.AddComponent<MPPlayer>();
            return player;
        }

        public static MPDMMaster BuildMaster(GameType type, float roundTime, float pauseTime)
        {
            var go = new GameObject("Master");
            go.AddComponent<NetworkObject>();
            var master = go.AddComponent<MPDMMaster>();
            // Game type, round time and pause time are private fields set after AddComponent.
            Host.SetField(master, "m_GameType", type);
            Host.SetField(master, "m_RoundTime", roundTime);
            Host.SetField(master, "m_PauseTime", pauseTime);
            return master;
        }

        public static MPDMTeamManager BuildTeamManager()
        {
            var manager = new GameObject("TeamManager").AddComponent<MPDMTeamManager>();
            // Red is listed first and Blue second; the Teams[0] and Teams[1] lookups in
            // RunDeathmatch rely on this order.
            Host.SetField(manager, "m_Teams", new List<MPTeam>
            {
                new MPTeam("Red", 0, 0, Color.red, null),
                new MPTeam("Blue", 1, 1, Color.blue, null),
            });
            return manager;
        }

        /// <summary>
        /// A capture zone of that team, set up before it wakes as a saved scene would be.
        /// </summary>
        public static MPDMCaptureZoneCTF BuildZone(int teamId, float alpha, bool withRenderer)
        {
            var go = new GameObject("CaptureZone");
            go.SetActive(false);
            if (withRenderer)
            {
                // Without this the zone has no renderer, which is the case the last capture-zone
                // run covers.
                go.AddComponent<Renderer>();
            }
            var zone = go.AddComponent<MPDMCaptureZoneCTF>();
            Host.SetField(zone, "m_TeamId", teamId);
            Host.SetField(zone, "m_Alpha", alpha);
            go.SetActive(true);
            return zone;
        }

        /// <summary>
        /// A table with every value type the network knows, the nested table, and a long, which it
        /// does not.
        /// </summary>
        public static Hashtable BuildTable(Hashtable nested)
        {
            return new Hashtable
            {
                { "int", 42 }, { "float", 1.5f }, { "string", "hello" }, { "Vector3", new Vector3(1f, 2f, 3f) },
                { "Quaternion", Quaternion.Euler(0f, 90f, 0f) }, { "byte", (byte)200 }, { "ulong", ulong.MaxValue },
                { "uint", 7u }, { "double", 2.25 }, { "table", nested }, { "long", 5L },
            };
        }

        /// <summary>
        /// Writes the table to a network buffer and reads it back.
        /// </summary>
        public static Hashtable RoundTrip(Hashtable table)
        {
            // With no larger maximum size given, the writer cannot grow past 1024 bytes, so the
            // whole table must fit in it.
            using var writer = new FastBufferWriter(1024, Allocator.Temp);
            writer.WriteValueSafe(in table);
            // The reader is built from the writer after the write, and the using declarations free
            // both buffers when the method returns.
            using var reader = new FastBufferReader(writer, Allocator.Temp);
            reader.ReadValueSafe(out Hashtable copy);
            return copy;
        }
    }
}
