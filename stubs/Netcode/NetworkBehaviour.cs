// Stand-in for Unity Netcode for GameObjects' NetworkBehaviour, NetworkVariable<T> and the RPC
// attributes. One process: the network state is read from the NetworkManager and the nearest
// NetworkObject; an RPC method call simply runs its body here, sent by the local client.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private NetworkObject m_NetworkObject;

        public NetworkObject NetworkObject
        {
            get
            {
                if (m_NetworkObject == null)
                {
                    m_NetworkObject = GetComponentInParent<NetworkObject>(true);
                }
                return m_NetworkObject;
            }
        }

        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsLocalPlayer => NetworkObject != null && NetworkObject.IsLocalPlayer;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnNetworkDespawn()
        {
        }

        public virtual void OnDestroy()
        {
        }

        /// <summary>The spawned object with that id, or null.</summary>
        protected NetworkObject GetNetworkObject(ulong networkId)
        {
            return NetworkObject.Spawned.TryGetValue(networkId, out var networkObject) ? networkObject : null;
        }
    }

    [Serializable]
    public class NetworkVariable<T>
    {
        private T m_Value;

        public NetworkVariable(T value = default)
        {
            m_Value = value;
        }

        public T Value
        {
            get => m_Value;
            set => m_Value = value;
        }
    }

    public enum SendTo
    {
        Server,
        NotServer,
        Everyone
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target)
        {
        }

        public bool RequireOwnership { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    /// <summary>An RPC's receive side. One process: the sender is the client this process acts as.</summary>
    public struct ServerRpcParams
    {
        public RpcReceiveParams Receive;
    }

    public struct RpcParams
    {
        public RpcReceiveParams Receive;
    }

    public struct RpcReceiveParams
    {
        public ulong SenderClientId => NetworkManager.Singleton != null ? NetworkManager.Singleton.LocalClientId : 0;
    }
}
