using System.Collections.Generic;
using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Character;
using FenmeVio.UltraGameSystem.Inventory.Items.Weapons;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// The character's weapons are its CharacterWeapon children; it holds those whose IDs it has
    /// picked up and equips one of them at a time.
    /// </summary>
    public class CharacterInventory : MonoBehaviour
    {
        [Tooltip("The IDs of the weapons held; pickups add to them.")]
        [SerializeField] protected List<int> m_HeldWeaponIDs = new List<int>();

        private CharacterWeapon[] m_Weapons;
        private CharacterWeapon m_EquippedWeapon;
        private ICharacterLocomotion m_CharacterLocomotion;
        private IKController m_IKController;

        private void Awake()
        {
            m_Weapons = GetComponentsInChildren<CharacterWeapon>(true);
            m_CharacterLocomotion = GetComponent<ICharacterLocomotion>();
            m_IKController = GetComponentInChildren<IKController>();
        }

        /// <summary>
        /// The weapons are set up while active when the character spawns; it starts with all holstered.
        /// </summary>
        private void Start()
        {
            Equip(null);
        }

        public CharacterWeapon GetEquippedWeapon()
        {
            return m_EquippedWeapon;
        }

        /// <summary>
        /// Unlocks the character's weapon with the picked-up weapon's ID; false when there is none
        /// or it is held already.
        /// </summary>
        public bool TryPickUpWeapon(CharacterWeapon weapon, bool equip)
        {
            if (FindWeapon(weapon.ID) == null || m_HeldWeaponIDs.Contains(weapon.ID))
            {
                return false;
            }
            m_HeldWeaponIDs.Add(weapon.ID);
            if (equip)
            {
                SwitchWeaponByID(weapon.ID);
            }
            return true;
        }

        public void EquipNext()
        {
            var held = HeldWeapons();
            if (held.Count > 0)
            {
                Equip(held[(held.IndexOf(m_EquippedWeapon) + 1) % held.Count]);
            }
        }

        public void EquipPrevious()
        {
            var held = HeldWeapons();
            int index = held.IndexOf(m_EquippedWeapon);
            if (held.Count > 0)
            {
                Equip(held[(index <= 0 ? held.Count : index) - 1]);
            }
        }

        /// <summary>
        /// Equips the held weapon with the ID; -1 holsters.
        /// </summary>
        public void SwitchWeaponByID(int id)
        {
            if (id == -1)
            {
                Equip(null);
            }
            else if (m_HeldWeaponIDs.Contains(id))
            {
                Equip(FindWeapon(id));
            }
        }

        /// <summary>
        /// Activates the weapon alone (none holsters), registers the character and its camera on it,
        /// sets the IK targets and dispatches "WeaponEquipped".
        /// </summary>
        private void Equip(CharacterWeapon weapon)
        {
            foreach (var other in m_Weapons)
            {
                if (other != weapon)
                {
                    other.gameObject.SetActive(false);
                }
            }
            m_EquippedWeapon = weapon;
            if (weapon == null)
            {
                if (m_IKController != null)
                {
                    m_IKController.SetItemIKTargets(null, null, null, null, null, null);
                }
                SignalDispatcher.DispatchSignal<CharacterWeapon, Transform, Transform, Transform, Transform, Transform>(
                    gameObject, "WeaponEquipped", null, null, null, null, null, null);
                return;
            }

            weapon.gameObject.SetActive(true);
            weapon.Register(gameObject, m_CharacterLocomotion.CameraController);
            if (m_IKController != null)
            {
                m_IKController.SetItemIKTargets(weapon, weapon.transform, weapon.LeftHandTarget, weapon.LeftElbowTarget,
                    weapon.RightHandTarget, weapon.RightElbowTarget);
            }
            SignalDispatcher.DispatchSignal(gameObject, "WeaponEquipped", weapon, weapon.transform, weapon.LeftHandTarget,
                weapon.LeftElbowTarget, weapon.RightHandTarget, weapon.RightElbowTarget);
        }

        private List<CharacterWeapon> HeldWeapons()
        {
            var held = new List<CharacterWeapon>();
            foreach (var weapon in m_Weapons)
            {
                if (m_HeldWeaponIDs.Contains(weapon.ID))
                {
                    held.Add(weapon);
                }
            }
            return held;
        }

        private CharacterWeapon FindWeapon(int id)
        {
            foreach (var weapon in m_Weapons)
            {
                if (weapon.ID == id)
                {
                    return weapon;
                }
            }
            return null;
        }
    }
}
