using System;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// Represents a unit bank type.
    /// </summary>
    [Serializable]
    public class UnitBankType : ItemType
    {
        [SerializeField]
        private UnitType m_Unit;
        public UnitType Unit { get => m_Unit; }

        /// <summary>
        /// How many units the bank holds; defaults to 10.
        /// </summary>
        [SerializeField]
        private int m_Capacity = 10;
        public int Capacity { get => m_Capacity; }

        [SerializeField]
        private bool m_IsReloadable = true;
        public bool IsReloadable { get => m_IsReloadable; }

        /// <summary>
        /// Only stored here; the code using the bank decides what happens when it runs out.
        /// </summary>
        [SerializeField]
        private bool m_RemoveWhenDepleted;
        public bool RemoveWhenDepleted { get => m_RemoveWhenDepleted; }

        /// <summary>
        /// Broad weapon category of the bank. It is separate from Unit, which names the ammunition
        /// item type.
        /// </summary>
        [SerializeField]
        private Type m_UnitType;
        public Type UnitType { get => m_UnitType; }

        [SerializeField]
        private Grip m_GripType;
        public Grip GripType { get => m_GripType; }

        /// <summary>
        /// Enumeration for the unit type.
        /// </summary>
        public enum Type
        {
            Custom,
            Firearm,
            Melee,
            Thrown
        }

        /// <summary>
        /// Enumeration for the unit grip type.
        /// </summary>
        public enum Grip
        {
            /// <summary>
            /// Custom comes first, so a newly created asset defaults to Custom for both enums.
            /// </summary>
            Custom,
            OneHanded,
            TwoHanded,
            TwoHandedHeavy
        }
    }
}
