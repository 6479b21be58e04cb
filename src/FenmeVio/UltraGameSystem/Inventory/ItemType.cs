/*
 * A ScriptableObject asset holding an item kind's name, description, icon and article.
 */
using System;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory
{
    /// <summary>
    /// Represents an item type in the game.
    /// </summary>
    [Serializable]
    public class ItemType : ScriptableObject
    {
        /// <summary>
        /// Built on each read from the article, one space, then DisplayName, e.g. "a Rifle".
        /// </summary>
        [SerializeField]
        public string DisplayNameFull { get { return IndefiniteArticle + " " + DisplayName; } }

        public string DisplayName;
        public string Description;
        public Texture2D Icon;
        public string IndefiniteArticle = "a";
    }
}
