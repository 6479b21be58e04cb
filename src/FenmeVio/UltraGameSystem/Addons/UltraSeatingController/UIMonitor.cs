using FenmeVio.Shared.Signalling;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Addons.UltraSeatingController
{
    /// <summary>
    /// Base of a HUD element that follows the local player's character.
    /// </summary>
    public abstract class UIMonitor : MonoBehaviour
    {
        protected GameObject m_GameObject;
        protected GameObject m_Character;

        protected virtual void Awake()
        {
            m_GameObject = gameObject;
            SignalDispatcher.RegisterSignal<GameObject>("CharacterAttached", OnCharacterAttached);
        }

        /// <summary>
        /// The local player's character has spawned (null when it is gone).
        /// </summary>
        protected virtual void OnCharacterAttached(GameObject character)
        {
            m_Character = character;
        }

        /// <summary>
        /// Can the monitor be shown?
        /// </summary>
        protected virtual bool CanShowUI()
        {
            return m_Character != null;
        }
    }
}
