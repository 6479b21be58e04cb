using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// Represents a pickup item that provides health to the player.
    /// </summary>
    public class HealthPickup : MPPickup
    {
        [SerializeField]
        private float m_HealthAmount = 25f;

        /// <summary>
        /// Checks if the player can pickup the health item.
        /// </summary>
        /// <param name="player">The player network object.</param>
        /// <returns>True if the player can pickup the health item, false otherwise.</returns>
        protected override bool CanPickup(NetworkObject player)
        {
            if (player.TryGetComponent(out IDamageableObject damageable))
            {
                // A positive amount heals, and the heal's own result decides whether the pickup is
                // used up.
                if (m_HealthAmount > 0)
                {
                    return damageable.Heal(m_HealthAmount);
                }
                // Zero or a negative amount damages by its absolute value, for example -10 deals
                // 10, and always counts as picked up.
                damageable.Damage(Mathf.Abs(m_HealthAmount));
                return true;
            }
            return false;
        }
    }
}
