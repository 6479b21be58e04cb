using System;
using FenmeVio.Shared.Utilities;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// Represents an instance of an item within the inventory system.
    /// </summary>
    [Serializable]
    public class ItemInstance
    {
        [SerializeField]
        private ItemType m_Type;

        // The unique ID of the item instance.
        public int ID;

        // The type of the item.
        public ItemType Type { get => m_Type; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemInstance"/> class.
        /// </summary>
        /// <param name="type">The type of the item.</param>
        /// <param name="id">The unique ID of the item.</param>
        [SerializeField]
        public ItemInstance(ItemType type, int id)
        {
            // The ID is taken as given; nothing here checks it against other instances for
            // uniqueness.
            ID = id;
            m_Type = type;
        }

        /// <summary>
        /// Sets the unique ID.
        /// </summary>
        public virtual void SetUniqueID()
        {
            // Replaces whatever ID the constructor set, so call this only before the instance is
            // stored or looked up by ID.
            ID = Utility.UniqueID;
        }
    }
}
