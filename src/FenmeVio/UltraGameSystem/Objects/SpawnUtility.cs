using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Objects
{
    /// <summary>
    /// Spawning of network objects on the server.
    /// </summary>
    public static class SpawnUtility
    {
        /// <summary>
        /// Instantiates the prefab and spawns it owned by the client.
        /// </summary>
        public static GameObject NetworkInstantiate(GameObject prefab, Vector3 position, Quaternion rotation, ulong ownerClientId)
        {
            GameObject instance = Object.Instantiate(prefab, position, rotation);
            instance.GetComponent<NetworkObject>().SpawnWithOwnership(ownerClientId);
            return instance;
        }
    }
}
