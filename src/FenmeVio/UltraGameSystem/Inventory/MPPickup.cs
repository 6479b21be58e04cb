using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// Base class for networked pickups.
    /// </summary>
    public class MPPickup : NetworkBehaviour
    {
        [Tooltip("The audio clip to play when the pickup is picked up.")]
        [SerializeField]
        private AudioClip m_PickupAudioClip;

        [Tooltip("Should the pickup be destroyed on pickup?")]
        [SerializeField]
        private bool m_DestroyOnPickup = true;

        [Tooltip("Should the pickup be disabled on pickup?")]
        [SerializeField]
        private bool m_DisableOnPickup = true;

        private GameObject m_GameObject;

        /// <summary>
        /// Caches gameObject the first time it is read, so later reads skip the engine lookup.
        /// </summary>
        public GameObject GameObject { get { if (m_GameObject == null) { m_GameObject = this.gameObject; } return m_GameObject; } }

        private bool m_DestroyLocalOnly = false;

        private void OnTriggerEnter(Collider other)
        {
            // Pickups are decided only on the server, so two clients touching at once cannot both
            // claim it.
            if (!IsServer)
            {
                return;
            }

            // Check if the colliding object is a player
            if (other.CompareTag("Player") && other.TryGetComponent(out NetworkObject playerNetworkObject))
            {
                ProcessPickup(playerNetworkObject);
            }
        }

        private void ProcessPickup(NetworkObject playerNetworkObject)
        {
            // Handle the pickup by the player
            if (CanPickup(playerNetworkObject))
            {
                // The RPC goes out before Pickup() runs, because destroying the object first would
                // leave nothing to send it from.
                PickupClientRpc(playerNetworkObject.OwnerClientId);
                Pickup();
            }
        }

        /// <summary>
        /// Runs on the server and every client; the server hides or destroys its copy in
        /// Pickup(), a client hides its copy until the server despawns it.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        private void PickupClientRpc(ulong clientId)
        {
            // Skips the RPC when networking has already shut down, so the object is not destroyed
            // during teardown.
            if (NetworkManager == null || !NetworkManager.IsListening)
            {
                return;
            }

            // Only the client that picked the item up hears the sound, at the pickup's position.
            if (clientId == NetworkManager.LocalClientId)
            {
                if (m_PickupAudioClip != null)
                {
                    AudioSource.PlayClipAtPoint(m_PickupAudioClip, transform.position);
                }

                // Nothing sets this to true, so the remove-or-hide steps below always run.
                if (m_DestroyLocalOnly)
                {
                    if (m_DestroyOnPickup)
                    {
                        Destroy(gameObject);
                    }
                    else if (m_DisableOnPickup)
                    {
                        GameObject.SetActive(false);
                    }
                    return;
                }
            }

            if (!IsServer && (m_DestroyOnPickup || m_DisableOnPickup))
            {
                GameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Checks if the player can pickup the item.
        /// </summary>
        /// <param name="playerNetworkObject">The player network object.</param>
        /// <returns>True if the player can pickup the item, false otherwise.</returns>
        protected virtual bool CanPickup(NetworkObject playerNetworkObject)
        {
            return true;
        }

        /// <summary>
        /// Pickup the item.
        /// </summary>
        protected virtual void Pickup()
        {
            // Destroy takes priority over disable; with both flags false the pickup stays and can
            // be taken again.
            if (m_DestroyOnPickup)
            {
                Destroy(gameObject);
            }
            else if (m_DisableOnPickup)
            {
                GameObject.SetActive(false);
            }
        }
    }
}
