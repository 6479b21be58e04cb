using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mission the UI can name: its id and display name.
/// </summary>
[System.Serializable]
public class MissionInfo
{
    public int missionId;
    public string missionName;
}

/// <summary>
/// This client's list of missions and the events raised when one of its missions starts or
/// completes.
/// </summary>
public class MissionManager : MonoBehaviour
{
    public static MissionManager Instance { get; private set; }

    public List<MissionInfo> availableMissions = new List<MissionInfo>();

    public event System.Action<int> OnMissionStarted;
    public event System.Action OnMissionCompleted;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Raises OnMissionStarted with the mission's id.
    /// </summary>
    public void StartMission(int missionId)
    {
        OnMissionStarted?.Invoke(missionId);
    }

    /// <summary>
    /// Raises OnMissionCompleted.
    /// </summary>
    public void CompleteMission()
    {
        OnMissionCompleted?.Invoke();
    }
}
