using System.Collections.Generic;
using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Character;
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Addons.GameModes.Master
{
    /// <summary>
    /// A player of the game on its character: its team and stats. A kill by another player adds 1
    /// to that player's "Score".
    /// </summary>
    public class MPPlayer : NetworkBehaviour
    {
        /// <summary>
        /// The spawned players by client id.
        /// </summary>
        public static readonly Dictionary<ulong, MPPlayer> Players = new Dictionary<ulong, MPPlayer>();

        /// <summary>
        /// The index of the player's team in MPTeamManager.Teams, -1 until it has one.
        /// </summary>
        public int TeamIndex { get; set; } = -1;

        public MPTeam Team { get; set; }

        public MPPlayerStats Stats { get; private set; }

        private void Awake()
        {
            Stats = GetComponent<MPPlayerStats>();
            SignalDispatcher.RegisterSignal<GameObject>(gameObject, "Die", OnDie);
        }

        public override void OnNetworkSpawn()
        {
            Players[OwnerClientId] = this;
            MPTeamManager.Refresh();
        }

        public override void OnNetworkDespawn()
        {
            Players.Remove(OwnerClientId);
            MPTeamManager.Refresh();
        }

        private void OnDie(GameObject attacker)
        {
            var killer = attacker == null ? null : attacker.GetComponentInParent<MPPlayer>();
            if (killer == null || killer == this)
            {
                return;
            }

            killer.Stats.Set("Score", (int)killer.Stats.Get("Score") + 1);
        }
    }
}
