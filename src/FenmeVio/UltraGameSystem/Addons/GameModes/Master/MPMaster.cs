using FenmeVio.UltraGameSystem.Shared;
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Addons.GameModes.Master
{
    /// <summary>
    /// Runs the rounds: on the server, when a round's time is up play is frozen for everyone, and
    /// after the pause it is released for the next round.
    /// </summary>
    public class MPMaster : NetworkBehaviour
    {
        [Tooltip("The game type this master runs.")]
        [SerializeField] protected GameType m_GameType = GameType.DeathMatch;
        [Tooltip("The length of a round in seconds.")]
        [SerializeField] protected float m_RoundTime = 300f;
        [Tooltip("The pause between rounds in seconds.")]
        [SerializeField] protected float m_PauseTime = 10f;

        private float m_Timer;

        /// <summary>
        /// The enabled master of the scene.
        /// </summary>
        public static MPMaster Instance { get; private set; }

        public GameType CurrentGameType => m_GameType;

        /// <summary>
        /// True from round end until the pause is over.
        /// </summary>
        public bool IsFrozen { get; private set; }

        public virtual void OnEnable()
        {
            Instance = this;
        }

        public virtual void OnDisable()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            if (!IsServer)
            {
                return;
            }

            m_Timer += Time.deltaTime;
            if (m_Timer < (IsFrozen ? m_PauseTime : m_RoundTime))
            {
                return;
            }

            m_Timer = 0f;
            if (IsFrozen)
            {
                ReceiveUnFreezeRpc();
            }
            else
            {
                ReceiveFreezeRpc();
            }
        }

        /// <summary>
        /// Freezes play on every client.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        public virtual void ReceiveFreezeRpc()
        {
            IsFrozen = true;
        }

        /// <summary>
        /// Releases play on every client.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        public virtual void ReceiveUnFreezeRpc()
        {
            IsFrozen = false;
        }
    }
}
