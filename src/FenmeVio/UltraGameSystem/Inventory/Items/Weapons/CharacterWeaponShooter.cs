/*
 * Reads the local player's input each frame and drives the equipped weapon from it: reload, weapon
 * switching, aim and fire flags, and an "Aim" signal sent whenever the aim state changes.
 * OnNetworkSpawn caches the locomotion, its PlayerInput and the inventory from this same object,
 * and Update relies on all three being set. Only the local player's copy acts on input.
 */
using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Addons;
using FenmeVio.UltraGameSystem.Character;
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory.Items.Weapons
{
    /// <summary>
    /// Controls the firing and shooting behavior of a character's weapon.
    /// </summary>
    public class CharacterWeaponShooter : NetworkBehaviour
    {
        /// <summary>
        /// Passed to PlayerInput.Fire each frame; what it changes is decided there.
        /// </summary>
        public bool AutoFire = true;

        /// <summary>
        /// Overwritten each frame with the equipped weapon; keeps the last weapon while nothing is
        /// equipped.
        /// </summary>
        [SerializeField]
        protected ShooterBase m_Shooter = default;
        public ShooterBase Shooter { get => m_Shooter; }

        // Component references
        private CharacterInventory m_Inventory = default;
        private ICharacterLocomotion m_CharacterLocomotion;
        private PlayerInput m_PlayerInput;

        // Last input variables
        private bool m_LastAim = false;

        /// <summary>
        /// Called when the network object is spawned.
        /// </summary>
        public override void OnNetworkSpawn()
        {
            // The lookups expect these components on this same object; without a locomotion the
            // next line throws.
            m_CharacterLocomotion = GetComponent<ICharacterLocomotion>();
            m_PlayerInput = m_CharacterLocomotion.PlayerInput;
            m_Inventory = GetComponent<CharacterInventory>();
        }

        private void OnSetSeat(Addons.UltraSeatingController.SeatChangeData data)
        {
        }

        /// <summary>
        /// Checks the input for switching weapons and equips the corresponding weapon.
        /// </summary>
        private void UpdateSwitchWeaponInput()
        {
            // Next and previous take priority over the numbered keys, and only the first numbered
            // key found pressed is used.
            if (m_PlayerInput.EquipNextItem)
            {
                m_Inventory.EquipNext();
            }
            else if (m_PlayerInput.EquipPreviousItem)
            {
                m_Inventory.EquipPrevious();
            }
            else
            {
                if (m_PlayerInput.EquipItem0)
                {
                    // Key 0 maps to ID -1 and keys 1 to 9 map to IDs 0 to 8.
                    m_Inventory.SwitchWeaponByID(-1);
                }
                else if (m_PlayerInput.EquipItem1)
                {
                    m_Inventory.SwitchWeaponByID(0);
                }
                else if (m_PlayerInput.EquipItem2)
                {
                    m_Inventory.SwitchWeaponByID(1);
                }
                else if (m_PlayerInput.EquipItem3)
                {
                    m_Inventory.SwitchWeaponByID(2);
                }
                else if (m_PlayerInput.EquipItem4)
                {
                    m_Inventory.SwitchWeaponByID(3);
                }
                else if (m_PlayerInput.EquipItem5)
                {
                    m_Inventory.SwitchWeaponByID(4);
                }
                else if (m_PlayerInput.EquipItem6)
                {
                    m_Inventory.SwitchWeaponByID(5);
                }
                else if (m_PlayerInput.EquipItem7)
                {
                    m_Inventory.SwitchWeaponByID(6);
                }
                else if (m_PlayerInput.EquipItem8)
                {
                    m_Inventory.SwitchWeaponByID(7);
                }
                else if (m_PlayerInput.EquipItem9)
                {
                    m_Inventory.SwitchWeaponByID(8);
                }
            }
        }

        private void Update()
        {
            // Remote copies skip all input handling.
            if (!IsLocalPlayer)
            {
                return;
            }

            CharacterWeapon equippedWeapon = m_Inventory.GetEquippedWeapon();

            if (m_PlayerInput.Reload && equippedWeapon != null)
            {
                // A reload that starts ends the frame, so no switch, aim or fire happens on it; a
                // refused reload falls through.
                if (equippedWeapon.Reload())
                {
                    return;
                }
            }

            // Both flags are false while weapon input is blocked, and firing always counts as
            // aiming too.
            bool fireInput = m_CharacterLocomotion.AllowWeaponInput && (m_PlayerInput.Fire(AutoFire));
            bool aimInput = fireInput || (m_CharacterLocomotion.AllowWeaponInput && m_PlayerInput.Aim);

            if (!m_CharacterLocomotion.AllowWeaponInput)
            {
                if (equippedWeapon == null)
                {
                    // With input blocked and no weapon, switching is still allowed so one can be
                    // equipped.
                    UpdateSwitchWeaponInput();
                    return;
                }
                else
                {
                    m_CharacterLocomotion.IsAiming = aimInput;
                    equippedWeapon.IsAiming = false;
                    equippedWeapon.IsFiring = false;
                }
            }

            // equippedWeapon was read before this switch, so the flags below go to the previously
            // held weapon on this frame.
            UpdateSwitchWeaponInput();

            if (equippedWeapon == null)
            {
                return;
            }

            m_Shooter = equippedWeapon;

            m_CharacterLocomotion.IsAiming = aimInput;
            equippedWeapon.IsAiming = aimInput;
            equippedWeapon.IsFiring = fireInput;

            // Dispatch the aim input signal
            if (m_LastAim != aimInput)
            {
                // Sent only on change, e.g. true once when aiming starts and false once when it
                // stops.
                m_LastAim = aimInput;
                SignalDispatcher.DispatchSignal(gameObject, "Aim", m_LastAim);
            }
        }
    }
}
