/*
 * Replaces the base team list with deathmatch teams that carry a score. Each refresh recomputes a
 * team's score as its extra points plus the Score stat of every non-null player on it, then
 * redraws the scoreboard if it is shown.
 */
using FenmeVio.UltraGameSystem.Addons.GameModes.Master;
using FenmeVio.UltraGameSystem.Addons.GameModes.UI;
using System.Collections.Generic;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Addons.GameModes.DeathMatch
{
    /// <summary>
    /// DMチームマネージャー
    /// </summary>
    public class MPDMTeamManager : MPTeamManager
    {
        /// <inheritdoc cref="MPTeamManager.Start"/>
        protected override void Start()
        {
            base.Start();

            // Copies each team's settings into a new MPDMTeam. Walking backwards here and again
            // below keeps the original order, so A,B,C becomes C,B,A and then A,B,C.
            var newTeam = new List<MPDMTeam>();
            for (var i = Teams.Count - 1; i > -1; i--)
            {
                var tm = new MPDMTeam(Teams[i].Name,
                                Teams[i].Grouping,
                                Teams[i].ObjectiveGrouping,
                                Teams[i].Color,
                                Teams[i].CharacterPrefab,
                                Teams[i].ModelIndex);

                newTeam.Add(tm);
            }

            Teams.Clear();
            for (var i = newTeam.Count - 1; i > -1; i--)
                Teams.Add(newTeam[i]);
        }

        /// <summary>
        /// チームに追加スコアを加算する
        /// </summary>
        public void AddExtraScore(MPDMTeam team, int score)
        {
            team.ExtraScore += score;
        }

        /// <inheritdoc cref="MPTeamManager.RefreshTeams"/>
        public override void RefreshTeams()
        {
            base.RefreshTeams();

            // Every team must already be an MPDMTeam, as Start arranges, or this cast throws.
            // Starting from ExtraScore keeps repeated refreshes from double-counting: extra 5 plus
            // players with 3 and 4 gives 12.
            foreach (var t in Teams)
                ((MPDMTeam)t).Score = ((MPDMTeam)t).ExtraScore;

            foreach (var player in MPPlayer.Players.Values)
            {
                if (player == null)
                    continue;

                ((MPDMTeam)player.Team).Score += (int)player.Stats.Get("Score");
            }

            if (MPScoreBoard.ShowScore)
                MPScoreBoard.Refresh();
        }
    }
}
