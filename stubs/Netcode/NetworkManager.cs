// Stand-in for Unity Netcode for GameObjects' NetworkManager, NetworkClient and NetworkConfig: the
// whole session lives in one process. The host starts it (StartHost/StartServer/StartClient),
// connects further clients (ConnectClient) and picks which client this process acts as
// (SetLocalClient), so ownership and local-player checks follow that client.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkClient
    {
        public NetworkObject PlayerObject;
    }

    [Serializable]
    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public const ulong ServerClientId = 0;

        public NetworkConfig NetworkConfig = new NetworkConfig();

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public bool IsConnectedClient => IsClient && IsListening;
        public ulong LocalClientId { get; private set; }

        public readonly Dictionary<ulong, NetworkClient> ConnectedClients = new Dictionary<ulong, NetworkClient>();
        public IReadOnlyList<NetworkClient> ConnectedClientsList => new List<NetworkClient>(ConnectedClients.Values);

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        private ulong m_NextClientId = 1;

        private void Awake()
        {
            Singleton = this;
        }

        /// <summary>Server and local client 0 at once; client 0 gets its player object.</summary>
        public bool StartHost()
        {
            Begin(true, true, 0);
            AddClient(0);
            return true;
        }

        public bool StartServer()
        {
            Begin(true, false, 0);
            return true;
        }

        /// <summary>A client only, connected as client 1 to a server outside this process.</summary>
        public bool StartClient()
        {
            Begin(false, true, 1);
            m_NextClientId = 2;
            AddClient(1);
            return true;
        }

        /// <summary>Host side: another client connects and gets its player object.</summary>
        public ulong ConnectClient()
        {
            ulong clientId = m_NextClientId++;
            AddClient(clientId);
            return clientId;
        }

        /// <summary>Which client this process shows; IsOwner and IsLocalPlayer follow it.</summary>
        public void SetLocalClient(ulong clientId)
        {
            LocalClientId = clientId;
        }

        internal static void HostReset()
        {
            Singleton = null;
            NetworkObject.Spawned.Clear();
            NetworkObject.NextId = 1;
        }

        private void Begin(bool server, bool client, ulong localClientId)
        {
            IsServer = server;
            IsClient = client;
            IsListening = true;
            LocalClientId = localClientId;
            m_NextClientId = 1;
            // In-scene placed network objects (active, not yet spawned) spawn with the session.
            foreach (var networkObject in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
            {
                if (!networkObject.IsSpawned)
                {
                    networkObject.Spawn();
                }
            }
        }

        private void AddClient(ulong clientId)
        {
            ConnectedClients[clientId] = new NetworkClient();
            if (NetworkConfig.PlayerPrefab != null)
            {
                GameObject player = Instantiate(NetworkConfig.PlayerPrefab);
                player.SetActive(true);
                player.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
            }
            OnClientConnectedCallback?.Invoke(clientId);
        }
    }
}
