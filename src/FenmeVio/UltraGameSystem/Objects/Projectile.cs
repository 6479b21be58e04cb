/*
 * Each FixedUpdate casts a ray over exactly the distance the projectile would move this physics
 * step, so it cannot pass through a thin collider between steps. If the ray is clear the
 * projectile advances. Otherwise it snaps to the hit point, damages whatever IDamageableObject it
 * finds, and despawns. Initialize must run first: until then the projectile does not move, and it
 * also starts the lifetime timer.
 */
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Objects
{
    /// <summary>
    /// A fired projectile, moved by the server: it flies along its velocity and, on hitting an
    /// impact layer, damages what it hit (credited to its owner's player) and is despawned.
    /// </summary>
    public class Projectile : NetworkBehaviour
    {
        [Tooltip("The damage dealt to what the projectile hits.")]
        [SerializeField] protected float m_DamageAmount = 25f;
        [Tooltip("Seconds before a projectile that hit nothing is despawned.")]
        [SerializeField] protected float m_Lifetime = 5f;

        private Vector3 m_Velocity;
        private LayerMask m_ImpactLayers;
        private ulong m_OwnerClientId;
        private bool m_Flying;

        public void Initialize(Vector3 velocity, LayerMask impactLayers, ulong ownerClientId)
        {
            m_Velocity = velocity;
            m_ImpactLayers = impactLayers;
            m_OwnerClientId = ownerClientId;
            m_Flying = true;
            // The lifetime timer starts only here, so a projectile that is never initialized
            // neither moves nor expires on its own.
            Invoke(nameof(Despawn), m_Lifetime);
        }

        private void FixedUpdate()
        {
            if (!m_Flying)
            {
                return;
            }

            // For example, a velocity of 100 m/s with a 0.02 s fixed step gives a 2 m step, and
            // the ray below covers just that 2 m segment, ignoring triggers.
            Vector3 step = m_Velocity * Time.fixedDeltaTime;
            if (!Physics.Raycast(transform.position, step.normalized, out RaycastHit hit, step.magnitude, m_ImpactLayers.value, QueryTriggerInteraction.Ignore))
            {
                transform.position += step;
                return;
            }

            transform.position = hit.point;
            var damageable = hit.transform.gameObject.GetComponent<IDamageableObject>();
            if (damageable == null)
            {
                // A collider on a child part may lack the component, so the search falls back to
                // anything under the hit object's root and uses the first one found.
                damageable = hit.transform.root.gameObject.GetComponentInChildren<IDamageableObject>();
            }
            if (damageable != null)
            {
                // The attacker is null when the owner has disconnected or has no player object;
                // the damage is still dealt and credited to the owner id.
                GameObject attacker = NetworkManager.ConnectedClients.TryGetValue(m_OwnerClientId, out var client) && client.PlayerObject != null ? client.PlayerObject.gameObject : null;
                damageable.Damage(new IDamageableObject.DamageInfo(m_OwnerClientId, m_DamageAmount, hit.point, m_Velocity.normalized, attacker, null));
            }
            Despawn();
        }

        private void Despawn()
        {
            // Cleared first so no further flight step runs on this object.
            m_Flying = false;
            NetworkObject.Despawn();
        }
    }
}
