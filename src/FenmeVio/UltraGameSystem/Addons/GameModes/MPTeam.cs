using UnityEngine;

using Color = UnityEngine.Color;

namespace FenmeVio.UltraGameSystem.Addons.GameModes
{
    /// <summary>
    /// The settings of one team, as set in the scene.
    /// </summary>
    [System.Serializable]
    public class MPTeam
    {
        public string Name;
        public int Grouping;
        public int ObjectiveGrouping;
        public Color Color;
        public GameObject CharacterPrefab;
        public int ModelIndex;

        public MPTeam(string name, int grouping, int objectiveGrouping, Color color, GameObject character, int modelIndex = -1)
        {
            Name = name;
            Grouping = grouping;
            ObjectiveGrouping = objectiveGrouping;
            Color = color;
            CharacterPrefab = character;
            ModelIndex = modelIndex;
        }
    }
}
