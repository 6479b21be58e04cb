/*
 * Turns a fixed list of scene objects on and off through the static HideHUD and ShowHUD calls,
 * which pass the request to the single registered instance. Awake registers the instance and a
 * later Awake replaces it, so only the most recently awakened component responds. OnDestroy clears
 * the slot only while it still points at itself. Calls made before any instance awakes, or after
 * it is destroyed, do nothing.
 */
using UnityEngine;

namespace FenmeVio.UltraSeatingController
{
    public class HudHiderFiltered : MonoBehaviour
    {
        /// <summary>
        /// HideHUD deactivates these objects and ShowHUD reactivates them. Null entries are
        /// skipped, and a null or empty array makes both calls do nothing.
        /// </summary>
        [SerializeField] protected GameObject[] m_ObjectsToHide;

        private static HudHiderFiltered s_Instance;
        private GameObject m_GameObject;

        protected void Awake()
        {
            s_Instance = this;

            m_GameObject = gameObject;
        }

        protected void OnDestroy()
        {
            if (s_Instance == this)
            {
                s_Instance = null;
            }
        }

        private void HideHUDInternal()
        {
            if (m_ObjectsToHide == null || m_ObjectsToHide.Length == 0)
            {
                return;
            }

            for (var i = 0; i < m_ObjectsToHide.Length; i++)
            {
                if (m_ObjectsToHide[i] == null)
                {
                    continue;
                }

                m_ObjectsToHide[i].SetActive(false);
            }
        }

        private void ShowHUDInternal()
        {
            if (m_ObjectsToHide == null || m_ObjectsToHide.Length == 0)
            {
                return;
            }

            for (var i = 0; i < m_ObjectsToHide.Length; i++)
            {
                if (m_ObjectsToHide[i] == null)
                {
                    continue;
                }

                m_ObjectsToHide[i].SetActive(true);
            }
        }

        #region Public API

        public static void HideHUD()
        {
            if (s_Instance != null)
            {
                s_Instance.HideHUDInternal();
            }
        }

        public static void ShowHUD()
        {
            if (s_Instance != null)
            {
                s_Instance.ShowHUDInternal();
            }
        }

        #endregion Public API
    }
}
