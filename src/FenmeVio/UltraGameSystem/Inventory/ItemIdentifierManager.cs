using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// Finds identified items under a root.
    /// </summary>
    public static class ItemIdentifierManager
    {
        /// <summary>
        /// The object under the root, inactive ones included, whose ItemIdentifier has the ID; null when none.
        /// </summary>
        public static GameObject GetItemInRootByID(Transform root, int id)
        {
            foreach (var identifier in root.GetComponentsInChildren<ItemIdentifier>(true))
            {
                if (identifier.ID == id)
                {
                    return identifier.gameObject;
                }
            }
            return null;
        }
    }
}
