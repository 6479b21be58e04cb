using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// Tags an object of a character (such as a holstered weapon) with an ID to find it by.
    /// </summary>
    public class ItemIdentifier : MonoBehaviour
    {
        [Tooltip("The ID the object is found by (e.g. a weapon's holster ID).")]
        [SerializeField] protected int m_ID;
        public int ID { get => m_ID; }
    }
}
