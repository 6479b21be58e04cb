using UnityEngine;

using Color = UnityEngine.Color;

namespace FenmeVio.UltraGameSystem.Addons.GameModes
{
    /// <summary>
    /// Stores score information for a GameModeAreaDM.
    /// </summary>
    [System.Serializable]
    public class MPDMTeam : MPTeam
    {
        /// <summary>
        /// The amount of times the team has scored a goal.
        /// </summary>
        public int Score = 0;

        /// <summary>
        /// The amount of additional points the team has scored.
        /// </summary>
        public int ExtraScore = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the team.</param>
        /// <param name="grouping">The grouping of the team.</param>
        /// <param name="objectiveGrouping">The objective grouping of the team.</param>
        /// <param name="color">The color of the team</param>
        /// <param name="character">The character reference for the team.</param>
        /// <param name="modelIndex">Index of the model this team uses.</param>
        public MPDMTeam(string name, int grouping, int objectiveGrouping, Color color, GameObject character, int modelIndex = -1): 
            base(name, grouping, objectiveGrouping, color, character, modelIndex)
        {
        }
    }
}
