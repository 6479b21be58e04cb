using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

[System.Serializable]
public class MissionPrefabMapping
{
    [SerializeField] private GameObject m_MissionPrefab;
    [SerializeField] private int m_MissionId;
    [SerializeField] private Transform m_SpawnPoint;

    public GameObject MissionPrefab => m_MissionPrefab;
    public int MissionId => m_MissionId;
    public Transform SpawnPoint => m_SpawnPoint;
}

/// <summary>
/// Server-side trigger that spawns a random mission for the player entering it and tracks one
/// mission per client ID.
/// </summary>
public class MissionSpawner : NetworkBehaviour
{
    public static MissionSpawner Instance { get; private set; }

    [SerializeField] private LayerMask triggerLayers;
    [SerializeField] private MissionPrefabMapping[] m_MissionPrefabs;

    // Track active missions per player using the player's client ID
    private Dictionary<ulong, GameObject> activeMissions = new Dictionary<ulong, GameObject>();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public override void OnNetworkSpawn()
    {
        if (!IsServer) return; // Only the server handles mission spawning

        if (m_MissionPrefabs == null || m_MissionPrefabs.Length == 0)
        {
            Debug.LogError("[MissionSpawner] No mission prefabs assigned!");
            return;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!IsServer) return; // Ensure only the server processes mission spawning

        // Check if the entering object is a player via player layer
        if ((triggerLayers.value & (1 << other.gameObject.layer)) != 0)
        {
            Debug.Log("[MissionSpawner] Player entered trigger zone");

            // Get the NetworkObject component to identify the player
            if (other.TryGetComponent(out NetworkObject playerNetworkObject))
            {
                // Select a random mission prefab
                int randomIndex = Random.Range(0, m_MissionPrefabs.Length);
                var selectedMissionMapping = m_MissionPrefabs[randomIndex];

                // A player holds one mission at a time: the one from an earlier entry goes first.
                CleanupExistingMission(playerNetworkObject.OwnerClientId);

                // Spawn the mission at this spawner's position
                GameObject spawnedMission = Instantiate(selectedMissionMapping.MissionPrefab, transform.position, Quaternion.identity);
                // The prefab must carry a NetworkObject; the result of GetComponent is not
                // checked.
                spawnedMission.GetComponent<NetworkObject>().Spawn();

                // Register the mission with this player's ID
                activeMissions[playerNetworkObject.OwnerClientId] = spawnedMission;

                // Initialize mission with player-specific ID
                if (spawnedMission.TryGetComponent<PackageMission>(out var mission))
                {
                    // The selected mapping's ID is passed so clients can match it against
                    // MissionManager's mission list.
                    mission.InitializeMissionWithID(selectedMissionMapping.MissionId,playerNetworkObject.OwnerClientId);
                }

                // Notify all clients that the mission trigger fired
                ShowEffectClientRpc();
            }
        }
    }

    [ClientRpc]
    private void ShowEffectClientRpc()
    {
        Debug.Log("[MissionSpawner] Mission trigger effect played");
    }


    public void CleanupExistingMission(ulong clientId)
    {
        if (!activeMissions.TryGetValue(clientId, out var mission))
            return;

        // Unity's overloaded null check catches objects destroyed elsewhere; their dictionary
        // entry is left in place.
        if (!mission) // Unity's null-safe operator
            return;

        // Only try to get the NetworkObject if it exists
        if (mission.TryGetComponent<NetworkObject>(out var networkObject))
        {
            // Despawn runs before Destroy so the network layer drops the object on clients first.
            networkObject.Despawn();
        }
        Destroy(mission);
        activeMissions.Remove(clientId);
    }
}
