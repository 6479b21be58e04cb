// Stand-in for Unity Netcode for GameObjects' NetworkObject: spawning gives the object a unique id,
// an owner and a place in the spawned lookup, and calls OnNetworkSpawn on its NetworkBehaviours;
// despawning (or destroying it while spawned) calls OnNetworkDespawn. One process: a client owns
// an object when it is the client this process acts as (NetworkManager.LocalClientId).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkObject : MonoBehaviour
    {
        internal static readonly Dictionary<ulong, NetworkObject> Spawned = new Dictionary<ulong, NetworkObject>();
        internal static ulong NextId = 1;

        public bool AutoObjectParentSync = true;

        [NonSerialized] private ulong m_NetworkObjectId;
        [NonSerialized] private ulong m_OwnerClientId;
        [NonSerialized] private bool m_IsSpawned;
        [NonSerialized] private bool m_IsPlayerObject;

        public ulong NetworkObjectId => m_NetworkObjectId;
        public ulong OwnerClientId => m_OwnerClientId;
        public bool IsSpawned => m_IsSpawned;
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsOwner => NetworkManager != null && m_OwnerClientId == NetworkManager.LocalClientId;
        public bool IsLocalPlayer => m_IsPlayerObject && IsOwner;

        public void Spawn(bool destroyWithScene = false)
        {
            SpawnInternal(0, false);
        }

        public void SpawnWithOwnership(ulong clientId)
        {
            SpawnInternal(clientId, false);
        }

        public void SpawnAsPlayerObject(ulong clientId)
        {
            SpawnInternal(clientId, true);
        }

        public void Despawn(bool destroy = true)
        {
            if (m_IsSpawned)
            {
                m_IsSpawned = false;
                Spawned.Remove(m_NetworkObjectId);
                foreach (var behaviour in Behaviours())
                {
                    behaviour.OnNetworkDespawn();
                }
            }
            if (destroy)
            {
                Destroy(gameObject);
            }
        }

        public void ChangeOwnership(ulong newOwnerClientId)
        {
            m_OwnerClientId = newOwnerClientId;
        }

        /// <summary>Ownership goes back to the server.</summary>
        public void RemoveOwnership()
        {
            ChangeOwnership(0);
        }

        public bool TrySetParent(Transform parent, bool worldPositionStays = true)
        {
            transform.SetParent(parent, worldPositionStays);
            return true;
        }

        public bool TryRemoveParent(bool worldPositionStays = true)
        {
            return TrySetParent(null, worldPositionStays);
        }

        private void SpawnInternal(ulong ownerClientId, bool playerObject)
        {
            m_NetworkObjectId = NextId++;
            m_OwnerClientId = ownerClientId;
            m_IsPlayerObject = playerObject;
            m_IsSpawned = true;
            Spawned[m_NetworkObjectId] = this;
            if (playerObject && NetworkManager != null && NetworkManager.ConnectedClients.TryGetValue(ownerClientId, out var client))
            {
                client.PlayerObject = this;
            }
            foreach (var behaviour in Behaviours())
            {
                behaviour.OnNetworkSpawn();
            }
        }

        /// <summary>The NetworkBehaviours under this object that no nearer NetworkObject claims.</summary>
        private List<NetworkBehaviour> Behaviours()
        {
            var list = new List<NetworkBehaviour>();
            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
            {
                if (behaviour.NetworkObject == this)
                {
                    list.Add(behaviour);
                }
            }
            return list;
        }

        // A spawned object destroyed without Despawn leaves the session the same way.
        private void OnDestroy()
        {
            Despawn(false);
        }
    }
}
