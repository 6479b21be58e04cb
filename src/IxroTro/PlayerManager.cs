using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace IxroTro
{
    /// <summary>
    /// Scene access to the connected clients' player objects.
    /// </summary>
    public class PlayerManager : MonoBehaviour
    {
        public static PlayerManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// The player object of every connected client that has one.
        /// </summary>
        public List<NetworkObject> GetAllPlayers()
        {
            var players = new List<NetworkObject>();
            foreach (var client in NetworkManager.Singleton.ConnectedClientsList)
            {
                if (client.PlayerObject != null)
                    players.Add(client.PlayerObject);
            }
            return players;
        }
    }
}
