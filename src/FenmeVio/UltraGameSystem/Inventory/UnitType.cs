using System;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// Represents the unit type.
    /// </summary>
    [Serializable]
    public class UnitType : ItemType
    {
    }
}
