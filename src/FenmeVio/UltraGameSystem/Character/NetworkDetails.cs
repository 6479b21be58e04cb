/*
 * Exposes a network object's Netcode state as read-only properties and draws the same values as
 * on-screen labels on every GUI pass. Values that describe the whole connection come from
 * NetworkManager.Singleton and fall back to false or 0 when no manager exists.
 */
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Character
{
    public class NetworkDetails : NetworkBehaviour
    {
        #region Network State Accessors
        public bool GetIsServer => IsServer;
        public bool GetIsClient => IsClient;
        public bool GetIsHost => IsHost;
        public bool GetIsOwner => IsOwner;
        public bool GetIsLocalPlayer => IsLocalPlayer;
        public bool GetIsSpawned => IsSpawned;
        /// <summary>
        /// Checks the singleton first, so this reads false instead of throwing when no
        /// NetworkManager is present.
        /// </summary>
        public bool GetIsConnectedClient => NetworkManager.Singleton && NetworkManager.Singleton.IsConnectedClient;
        public ulong GetNetworkObjectId => NetworkObjectId;
        public ulong GetOwnerClientId => OwnerClientId;
        /// <summary>
        /// Returns 0 when there is no manager, but 0 is also the server's client id, so 0 alone
        /// does not mean there is no manager.
        /// </summary>
        public ulong GetLocalClientId => NetworkManager.Singleton ? NetworkManager.Singleton.LocalClientId : 0;
        #endregion

        /// <summary>
        /// Unity may call OnGUI several times per frame, and each call stacks these labels top-down
        /// in the default layout area.
        /// </summary>
        void OnGUI()
        {
            GUILayout.Label($"IsServer: {IsServer}");
            GUILayout.Label($"IsClient: {IsClient}");
            GUILayout.Label($"IsHost: {IsHost}");
            GUILayout.Label($"IsOwner: {IsOwner}");
            GUILayout.Label($"IsLocalPlayer: {IsLocalPlayer}");
            GUILayout.Label($"IsSpawned: {IsSpawned}");
            // Uses the guarded property instead of the singleton, so this label still draws when
            // no manager exists.
            GUILayout.Label($"IsConnectedClient: {GetIsConnectedClient}");
            GUILayout.Label($"NetworkObjectId: {NetworkObjectId}");
            GUILayout.Label($"OwnerClientId: {OwnerClientId}");
            GUILayout.Label($"LocalClientId: {GetLocalClientId}");
        }
    }
}
