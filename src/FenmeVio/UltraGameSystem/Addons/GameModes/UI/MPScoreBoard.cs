using System.Text;
using FenmeVio.UltraGameSystem.Addons.GameModes.Master;
using UnityEngine;
using UnityEngine.UI;

namespace FenmeVio.UltraGameSystem.Addons.GameModes.UI
{
    /// <summary>
    /// The scoreboard panel: shown while the mode uses it and the scores are to be shown, listing
    /// each team with its score.
    /// </summary>
    public class MPScoreBoard : MonoBehaviour
    {
        /// <summary>
        /// Whether the running mode has a scoreboard.
        /// </summary>
        public static bool UseScoreBoard;

        /// <summary>
        /// Whether the scores are to be shown now.
        /// </summary>
        public static bool ShowScore;

        private static MPScoreBoard s_Instance;

        [Tooltip("The panel shown with the scores.")]
        [SerializeField] protected GameObject m_Panel;
        [Tooltip("The text listing the teams' scores.")]
        [SerializeField] protected Text m_Text;

        private void Awake()
        {
            s_Instance = this;
            // A new scene's board starts hidden, whatever the last match left.
            ShowScore = false;
        }

        private void Update()
        {
            bool show = UseScoreBoard && ShowScore;
            if (show == m_Panel.activeSelf)
            {
                return;
            }

            m_Panel.SetActive(show);
            if (show)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Redraws the scene's board with the current team scores.
        /// </summary>
        public static void Refresh()
        {
            if (s_Instance == null)
            {
                return;
            }

            var text = new StringBuilder();
            foreach (var team in MPTeamManager.Instance.Teams)
            {
                text.Append(team.Name).Append(": ").Append(((MPDMTeam)team).Score).Append('\n');
            }
            s_Instance.m_Text.text = text.ToString().TrimEnd('\n');
        }
    }
}
