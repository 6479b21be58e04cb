using FenmeVio.UltraGameSystem.Inventory.Items.Weapons;
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// Represents a pickup for a character weapon in the game.
    /// </summary>
    public class CharacterWeaponPickup : MPPickup
    {
        [Tooltip("The weapon to pickup.")]
        [SerializeField]
        private CharacterWeapon m_WeaponToPickup;

        [Tooltip("Should the weapon be equipped on pickup?")]
        [SerializeField]
        private bool m_EquipOnPickup = true;

        /// <summary>
        /// Checks if the player can pickup the weapon.
        /// </summary>
        /// <param name="player">The player network object.</param>
        /// <returns>True if the player can pickup the weapon, false otherwise.</returns>
        protected override bool CanPickup(NetworkObject player)
        {
            // The inventory call both tests and performs the pickup, so by the time this returns
            // true the weapon is already in the inventory. Players without a CharacterInventory
            // can never pick it up.
            return player.TryGetComponent(out CharacterInventory inventory) && inventory.TryPickUpWeapon(m_WeaponToPickup, m_EquipOnPickup);
        }
    }
}
