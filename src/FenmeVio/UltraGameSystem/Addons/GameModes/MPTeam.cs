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
        [Tooltip("The name of the team.")]
        public string Name;
        [Tooltip("The grouping of the team.")]
        public int Grouping;
        [Tooltip("The objective grouping of the team.")]
        public int ObjectiveGrouping;
        [Tooltip("The color of the team.")]
        public Color Color;
        [Tooltip("The character reference for the team.")]
        public GameObject CharacterPrefab;
        [Tooltip("Index of the model this team uses.")]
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
