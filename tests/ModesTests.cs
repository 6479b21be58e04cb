/*
 * Tests deathmatch scoring, the scoreboard around the match freeze, capture-flag zone setup and a
 * key/value table's round trip. ModesScene builds each arrangement after Host.Reset. Kills come
 * from Health.Damage with an attacker object, and they raise the attacker's Score stat and its
 * team's score. RefreshTeams recomputes each team's score from its players' Score stats plus any
 * extra score, and the scoreboard text is redrawn from those scores. The table tests pin which key
 * and value types survive RoundTrip.
 */
using Example;
using FenmeVio.UltraGameSystem.Addons.GameModes;
using FenmeVio.UltraGameSystem.Addons.GameModes.Master;
using FenmeVio.UltraGameSystem.Addons.GameModes.DeathMatch.Objectives.CTF;
using FenmeVio.UltraGameSystem.Addons.GameModes.UI;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraGameSystem.Shared;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ModesTests
    {
        /// <summary>
        /// A direct cast, so a team of any other type throws InvalidCastException instead of
        /// yielding null.
        /// </summary>
        private static MPDMTeam Team(ModesScene.Deathmatch dm, int index)
        {
            return (MPDMTeam)dm.TeamManager.Teams[index];
        }

        [Fact]
        public void KillAddsToKillerAndItsTeam()
        {
            Host.Reset();
            var dm = ModesScene.BuildDeathmatch(300f, 10f);

            // 150 damage kills the client's player. Naming the host's player as attacker gives it
            // 1 Score and gives team 0 its point, while the victim's side gets nothing.
            dm.ClientPlayer.GetComponent<Health>().Damage(150f, dm.HostPlayer.gameObject);

            Assert.Equal(1, dm.HostPlayer.Stats.Get("Score"));
            Assert.Equal(0, dm.ClientPlayer.Stats.Get("Score"));
            Assert.Equal(1, Team(dm, 0).Score);
            Assert.Equal(0, Team(dm, 1).Score);
        }

        [Fact]
        public void Teams_RebuiltInOrderAndScoreIsExtraPlusPlayers()
        {
            Host.Reset();
            var dm = ModesScene.BuildDeathmatch(300f, 10f);
            // A third player joins the team with the fewest players: both have one, so the first.
            var third = MPPlayer.Players[Unity.Netcode.NetworkManager.Singleton.ConnectClient()];

            // After the rebuild, teams come back named Red then Blue in that order, and each one
            // is an MPDMTeam.
            Assert.Equal(new[] { "Red", "Blue" }, dm.TeamManager.Teams.ConvertAll(t => t.Name));
            Assert.All(dm.TeamManager.Teams, t => Assert.IsType<MPDMTeam>(t));
            Assert.Same(Team(dm, 0), third.Team);

            dm.HostPlayer.Stats.Set("Score", 3);
            third.Stats.Set("Score", 4);
            dm.ClientPlayer.Stats.Set("Score", 2);
            // Red becomes host 3 + third player 4 + extra 5 = 12, and Blue holds only the client's
            // 2.
            dm.TeamManager.AddExtraScore(Team(dm, 0), 5);
            dm.TeamManager.RefreshTeams();

            Assert.Equal(12, Team(dm, 0).Score);
            Assert.Equal(2, Team(dm, 1).Score);
        }

        [Fact]
        public void Kill_WithoutAnotherPlayerAsAttackerScoresNothing()
        {
            Host.Reset();
            var dm = ModesScene.BuildDeathmatch(300f, 10f);

            // A self-inflicted kill and a kill with no attacker both leave every player's and
            // team's score at 0.
            dm.ClientPlayer.GetComponent<Health>().Damage(150f, dm.ClientPlayer.gameObject);
            dm.HostPlayer.GetComponent<Health>().Damage(150f);

            Assert.Equal(0, dm.HostPlayer.Stats.Get("Score"));
            Assert.Equal(0, dm.ClientPlayer.Stats.Get("Score"));
            Assert.Equal(0, Team(dm, 0).Score + Team(dm, 1).Score);
        }

        [Fact]
        public void Scoreboard_ShownAtFreezeRedrawnOnRefreshHiddenAfterPause()
        {
            Host.Reset();
            MPScoreBoard.ShowScore = true; // as a match that ended frozen leaves it
            // The timings show the meaning of the two numbers: the freeze starts once 1 s has
            // passed and ends about 0.5 s later.
            var dm = ModesScene.BuildDeathmatch(1f, 0.5f);
            dm.ClientPlayer.GetComponent<Health>().Damage(150f, dm.HostPlayer.gameObject);
            Assert.True(MPScoreBoard.UseScoreBoard);
            // The board is in use, but its panel stays hidden until the freeze.
            Assert.False(dm.Panel.activeSelf);

            // 1.1 s passes the 1 s mark, so the master freezes and the panel lists one line per
            // team, including Red's kill from above.
            Host.RunSeconds(1.1f);
            Assert.True(dm.Master.IsFrozen);
            Assert.True(dm.Panel.activeSelf);
            Assert.Equal("Red: 1\nBlue: 0", dm.Text.text);

            // Blue's line moving from 0 to 4 on refresh alone shows that the panel redraws while
            // frozen.
            dm.TeamManager.AddExtraScore(Team(dm, 1), 4);
            dm.TeamManager.RefreshTeams();
            Assert.Equal("Red: 1\nBlue: 4", dm.Text.text);

            // Another 0.5 s ends the freeze, and the panel hides with it.
            Host.RunSeconds(0.5f);
            Assert.False(dm.Master.IsFrozen);
            Assert.False(dm.Panel.activeSelf);

            // Without the deathmatch master the board is not used, even while scores are shown.
            dm.Master.enabled = false;
            MPScoreBoard.ShowScore = true;
            // One frame lets the board re-evaluate with the master disabled.
            Host.RunFrames(1);
            Assert.False(MPScoreBoard.UseScoreBoard);
            Assert.False(dm.Panel.activeSelf);
        }

        [Fact]
        public void CtfZoneTakesTeamColourWithItsAlpha()
        {
            Host.Reset();
            ModesScene.BuildMaster(GameType.CTF, 300f, 10f);
            ModesScene.BuildTeamManager();
            // Team index 1, alpha 0.25, renderer present.
            var zone = ModesScene.BuildZone(1, 0.25f, true);
            Host.RunFrames(1);

            var expected = Color.blue;
            expected.a = 0.25f;
            // The expected colour is team 1's blue with the zone's own 0.25 alpha in place of the
            // colour's alpha.
            Assert.Equal(expected, zone.GetComponent<Renderer>().material.color);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Zone_DestroyedUnlessMasterRunsCtf(bool deathMatchMaster)
        {
            Host.Reset();
            // With false, no master exists at all. In both cases the zone must be destroyed on its
            // first frame.
            if (deathMatchMaster)
            {
                ModesScene.BuildMaster(GameType.DeathMatch, 300f, 10f);
            }
            ModesScene.BuildTeamManager();
            var zone = ModesScene.BuildZone(0, 0.25f, true);
            Host.RunFrames(1);

            Assert.True(zone == null);
        }

        [Fact]
        public void Zone_WithoutRendererLogsErrorAndStays()
        {
            Host.Reset();
            ModesScene.BuildMaster(GameType.CTF, 300f, 10f);
            ModesScene.BuildTeamManager();
            // The error is logged while the zone is built, so only BuildZone is captured. The zone
            // is then located by type.
            string log = WmsLog.Capture(() => ModesScene.BuildZone(0, 0.25f, false));
            var zone = UnityEngine.Object.FindFirstObjectByType<MPDMCaptureZoneCTF>();
            Host.RunFrames(1);

            Assert.Contains("No renderer specified or found on CaptureZone", log);
            // The zone logs its missing renderer but is not destroyed.
            Assert.True(zone != null);
        }

        [Fact]
        public void TableRoundTripsEverySupportedType()
        {
            Host.Reset();
            var table = ModesScene.BuildTable(new Hashtable { { "inner", 7 }, { (byte)1, "x" } });
            // The long entry is removed first: as the next test shows, a long value comes back as
            // null and would fail the equality loop.
            table.Remove("long");

            var copy = ModesScene.RoundTrip(table);

            Assert.Equal(table.Count, copy.Count);
            // Nested tables are checked through their two known entries rather than compared as
            // whole objects.
            foreach (var entry in table)
            {
                if (entry.Value is Hashtable nested)
                {
                    var back = Assert.IsType<Hashtable>(copy.Get(entry.Key));
                    Assert.Equal(7, back.Get("inner"));
                    Assert.Equal("x", back[(byte)1]);
                }
                else
                {
                    Assert.Equal(entry.Value, copy.Get(entry.Key));
                }
            }
        }

        [Fact]
        public void Table_UnsupportedValueReadsNullAndUnsupportedKeyIsDropped()
        {
            Host.Reset();
            // Three entries go in. The long value's key survives with a null value, the bool key
            // is dropped, and the entry after it still arrives, so Count is 2.
            var table = new Hashtable { { "long", 5L }, { true, 1 }, { "after", 2 } };

            var copy = ModesScene.RoundTrip(table);

            Assert.True(copy.ContainsKey("long"));
            Assert.Null(copy.Get("long"));
            Assert.Equal(2, copy.Count);
            Assert.Equal(2, copy.Get("after"));
        }

        [Fact]
        public void Table_ByteKeysSetOverwriteAndReadMissingAsNull()
        {
            Host.Reset();
            var table = new Hashtable();
            // Writing the same byte key twice keeps only the last value.
            table[(byte)9] = "a";
            table[(byte)9] = "b";

            var copy = ModesScene.RoundTrip(table);

            Assert.Equal("b", copy[(byte)9]);
            // Indexing a missing byte key yields null instead of throwing.
            Assert.Null(copy[(byte)10]);
            copy.Remove((byte)9);
            Assert.False(copy.ContainsKey((byte)9));
        }
    }
}
