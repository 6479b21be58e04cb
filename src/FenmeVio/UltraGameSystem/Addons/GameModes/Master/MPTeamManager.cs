using System.Collections.Generic;
using UnityEngine;

using Color = UnityEngine.Color;

namespace FenmeVio.UltraGameSystem.Addons.GameModes.Master
{
    /// <summary>
    /// Holds the scene's teams and gives every player one of them.
    /// </summary>
    public class MPTeamManager : MonoBehaviour
    {
        [Tooltip("The teams of the game, in order; a team id is the index in this list.")]
        [SerializeField] protected List<MPTeam> m_Teams = new List<MPTeam>();

        public List<MPTeam> Teams => m_Teams;

        /// <summary>
        /// The started team manager of the scene.
        /// </summary>
        public static MPTeamManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Called once before the first frame; subclasses rebuild the teams here.
        /// </summary>
        protected virtual void Start()
        {
        }

        /// <summary>
        /// Gives each player without a team the team with the fewest players. Runs when players
        /// join or leave and when stats change.
        /// </summary>
        public virtual void RefreshTeams()
        {
            var counts = new int[m_Teams.Count];
            foreach (var player in MPPlayer.Players.Values)
            {
                if (player != null && player.TeamIndex >= 0 && player.TeamIndex < counts.Length)
                {
                    counts[player.TeamIndex]++;
                }
            }

            foreach (var player in MPPlayer.Players.Values)
            {
                if (player == null)
                {
                    continue;
                }

                if (player.TeamIndex < 0 || player.TeamIndex >= counts.Length)
                {
                    player.TeamIndex = 0;
                    for (int i = 1; i < counts.Length; i++)
                    {
                        if (counts[i] < counts[player.TeamIndex])
                        {
                            player.TeamIndex = i;
                        }
                    }
                    counts[player.TeamIndex]++;
                }
                player.Team = m_Teams[player.TeamIndex];
            }
        }

        /// <summary>
        /// The colour of the team with that id.
        /// </summary>
        public static Color GetTeamColor(int teamId)
        {
            return Instance.Teams[teamId].Color;
        }

        /// <summary>
        /// Refreshes the teams of the scene's manager, once there is one.
        /// </summary>
        internal static void Refresh()
        {
            if (Instance != null)
            {
                Instance.RefreshTeams();
            }
        }
    }
}
