using FenmeVio.UltraGameSystem.Addons.GameModes.Master;
using Unity.Netcode;

namespace FenmeVio.UltraGameSystem.Character
{
    /// <summary>
    /// A player's stats by name, kept by the server; a client's change is sent to it.
    /// </summary>
    public class MPPlayerStats : NetworkBehaviour
    {
        private readonly Hashtable m_Stats = new Hashtable { { "Score", 0 }, { "Shots", 0 } };

        /// <summary>
        /// The stat's value, null when there is none.
        /// </summary>
        public object Get(string key)
        {
            return m_Stats.Get(key);
        }

        public void Set(string key, object value)
        {
            SetStatsRpc(new Hashtable { { key, value } });
        }

        /// <summary>
        /// Stores the changed stats on the server and refreshes the teams' scores.
        /// </summary>
        [Rpc(SendTo.Server, RequireOwnership = false)]
        private void SetStatsRpc(Hashtable changed)
        {
            foreach (var stat in changed)
            {
                m_Stats[stat.Key] = stat.Value;
            }
            MPTeamManager.Refresh();
        }
    }
}
