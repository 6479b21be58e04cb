using FenmeVio.UltraGameSystem.Addons.GameModes.DeathMatch;
using FenmeVio.UltraGameSystem.Addons.GameModes.Master;
using FenmeVio.UltraGameSystem.Shared;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Addons.GameModes.DeathMatch.Objectives.CTF
{
    /// <summary>
    /// MPDMCaptureZoneCTF is a MonoBehaviour used to define a capture zone for the Capture The Flag (CTF) game mode.
    /// The team id of this capture zone is used to determine which team the objective must be brought to score.
    /// The renderer of the capture zone is used to set the color of the capture zone.
    /// </summary>
    public class MPDMCaptureZoneCTF : MonoBehaviour
    {
        [Tooltip("The team id of this capture zone. The attacking/carrying team must bring the objective to this zone to score.\nThis value will be used to set the color of the capture zone via MPTeamManager.")]
        [SerializeField] protected int m_TeamId = 0;
        /// <summary>
        /// The team id of this capture zone. The attacking/carrying team must bring the objective to this zone to score.
        /// </summary>
        public int TeamId => m_TeamId;

        [Tooltip("The renderer of the capture zone. If not set, it will be searched for in the children.")]
        [SerializeField] protected Renderer m_Renderer;

        [Tooltip("The alpha value of the capture zone color.")]
        [SerializeField, Range(0f, 1f)] protected float m_Alpha = 0.15f;

        private bool m_Initialized = false;

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// This method is used to initialize the capture zone. 
        /// The method first checks if the game type of the MPMaster instance is CTF, if not it destroys the object. 
        /// Then it sets the color of the capture zone based on the team id using MPTeamManager.GetTeamColor and sets the alpha value. 
        /// If no renderer is specified or found, it logs an error message.
        /// It also sets the materials color to the team color.
        /// </summary>
        private void Initialize()
        {
            // Guards against a repeated call redoing the setup.
            if (m_Initialized) { return; }
            m_Initialized = true;

            // The zone is kept only when the master is an MPDMMaster running CTF; a missing or
            // other master also removes it.
            if (MPMaster.Instance as MPDMMaster != null)
            {
                if (MPMaster.Instance.CurrentGameType != GameType.CTF)
                {
                    // Destroy takes effect at the end of the frame, so the return is what stops
                    // the colour setup from running.
                    Destroy(gameObject);
                    return;
                }
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            Color col = MPTeamManager.GetTeamColor(m_TeamId);
            col.a = m_Alpha;

            // The renderer is looked for on this object first, then on its children.
            if (m_Renderer == null && !TryGetComponent(out m_Renderer))
            {
                m_Renderer = GetComponentInChildren<Renderer>();
            }

            // Without a renderer the zone stays in the scene, just untinted.
            if (m_Renderer == null)
            {
                Debug.LogError("No renderer specified or found on " + name + " or its children.");
                return;
            }

            // Reading Renderer.material gives this renderer its own material instance, so the tint
            // does not change the shared material or other zones that use it.
            m_Renderer.material.color = col;
        }
    }
}
