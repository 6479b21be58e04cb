using Unity.Netcode;

namespace FenmeVio.UltraGameSystem.Character
{
    /// <summary>
    /// Marks the local player's character, giving access to its stats.
    /// </summary>
    public class MPLocalPlayer : NetworkBehaviour
    {
        /// <summary>
        /// The local player's, once its character has spawned.
        /// </summary>
        public static MPLocalPlayer Instance { get; private set; }

        public MPPlayerStats Stats { get; private set; }

        public override void OnNetworkSpawn()
        {
            if (IsLocalPlayer)
            {
                Stats = GetComponent<MPPlayerStats>();
                Instance = this;
            }
        }
    }
}
