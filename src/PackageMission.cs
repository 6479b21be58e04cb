using IxroTro;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// A package delivery spawned for one client: it starts on that client's MissionManager and
/// completes when that client's player reaches the delivery point.
/// </summary>
public class PackageMission : NetworkBehaviour
{
    [SerializeField] private Transform m_DeliveryPoint;
    [SerializeField] private float m_DeliveryRadius = 2f;

    private ulong m_ClientId;
    private bool m_Active;

    /// <summary>
    /// Server: gives the mission to the client and starts it there.
    /// </summary>
    public void InitializeMissionWithID(int missionId, ulong clientId)
    {
        m_ClientId = clientId;
        m_Active = true;
        StartMissionClientRpc(missionId, clientId);
    }

    private void Update()
    {
        if (!IsServer || !m_Active)
            return;

        foreach (var player in PlayerManager.Instance.GetAllPlayers())
        {
            if (player.OwnerClientId == m_ClientId &&
                Vector3.Distance(player.transform.position, m_DeliveryPoint.position) <= m_DeliveryRadius)
            {
                m_Active = false;
                CompleteMissionClientRpc(m_ClientId);
                MissionSpawner.Instance.CleanupExistingMission(m_ClientId);
                return;
            }
        }
    }

    [ClientRpc]
    private void StartMissionClientRpc(int missionId, ulong clientId)
    {
        if (NetworkManager.Singleton.LocalClientId == clientId)
            MissionManager.Instance.StartMission(missionId);
    }

    [ClientRpc]
    private void CompleteMissionClientRpc(ulong clientId)
    {
        if (NetworkManager.Singleton.LocalClientId == clientId)
            MissionManager.Instance.CompleteMission();
    }
}
