/*
 * Runs a server-only follow camera that trails a randomly chosen player and changes target on a
 * timer. On spawn, non-server instances deactivate themselves. The server fills a list of player
 * transforms from PlayerManager, picks a target and starts two countdowns. Update refreshes the
 * list and picks a new target when those countdowns run out, and LateUpdate eases the camera
 * behind and above the target.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections.Generic;
using FenmeVio.UltraGameSystem.Character;
using IxroTro;

/// <summary>
/// Server-driven spectator camera: automatically follows random players
/// and switches targets at regular intervals.
/// </summary>
[RequireComponent(typeof(Camera), typeof(AudioListener))]
public class SpectatorCameraController : NetworkBehaviour
{
    [Header("Spectator Settings")]
    [Tooltip("Distance behind the target.")]
    public float followDistance = 10f;
    [Tooltip("Height above the target.")]
    public float height = 5f;
    public float smoothSpeed = 5f;
    public float rotationSpeed = 5f;

    [Tooltip("Seconds between automatic target switches.")]
    public float switchInterval = 10f;

    [Tooltip("How often (seconds) to refresh the player list from PlayerManager.")]
    public float refreshInterval = 2f;

    private Transform currentTarget;
    private readonly List<Transform> playerTransforms = new List<Transform>();
    private Camera cam;
    private AudioListener audioListener;
    private float switchTimer;
    private float refreshTimer;

    public override void OnNetworkSpawn()
    {
        if (!IsServer)
        {
            // Deactivating stops Update and LateUpdate on clients, and before spawn the IsServer
            // checks keep the camera idle.
            gameObject.SetActive(false);
            return;
        }

        RefreshPlayerList();
        PickRandomTarget();
        switchTimer  = switchInterval;
        refreshTimer = refreshInterval;
    }

    void Update()
    {
        if (!IsServer) return;

        refreshTimer -= Time.deltaTime;
        if (refreshTimer <= 0f)
        {
            RefreshPlayerList();
            refreshTimer = refreshInterval;
        }

        // While the list is empty the switch countdown pauses, and it resumes from its remaining
        // time once a refresh finds players.
        if (playerTransforms.Count > 0)
        {
            switchTimer -= Time.deltaTime;
            if (switchTimer <= 0f)
            {
                PickRandomTarget();
                switchTimer = switchInterval;
            }
        }
    }

    void LateUpdate()
    {
        if (!IsServer || currentTarget == null) return;

        // Worked example: with the default values, a target at the origin facing +Z gives a
        // desired position of (0,5,-10).
        Vector3 desiredPosition = currentTarget.position
                                  - currentTarget.forward * followDistance
                                  + Vector3.up * height;
        // Lerp clamps its factor, so each frame closes a fraction of the gap: 5*0.02 is 10% at 50
        // fps, and any factor of 1 or more snaps to the target.
        transform.position = Vector3.Lerp(transform.position,
                                          desiredPosition,
                                          smoothSpeed * Time.deltaTime);

        // Aims at a point 1.5 units above the target's pivot rather than at the pivot itself.
        Quaternion desiredRotation = Quaternion.LookRotation(
            (currentTarget.position + Vector3.up * 1.5f) - transform.position);
        
        transform.rotation = Quaternion.Slerp(transform.rotation,
                                              desiredRotation,
                                              rotationSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Pulls latest list of PlayerCharacter transforms from PlayerManager.
    /// Safe to call often; keeps spectator up-to-date as players join/leave.
    /// </summary>
    void RefreshPlayerList()
    {
        // Rebuilds the list from scratch so players who left drop out, but currentTarget is left
        // as it is.
        playerTransforms.Clear();
        if (PlayerManager.Instance != null)
        {
            foreach (var pc in PlayerManager.Instance.GetAllPlayers())
            {
                if (pc != null)
                    playerTransforms.Add(pc.transform);
            }
        }

        if (playerTransforms.Count == 0)
        {
            Debug.LogWarning("SpectatorCameraController: No players found to spectate.");
        }
    }

    /// <summary>
    /// Chooses a new random player to follow.
    /// </summary>
    void PickRandomTarget()
    {
        if (playerTransforms.Count == 0)
        {
            currentTarget = null;
            return;
        }

        // With int arguments the upper bound is excluded, so idx stays between 0 and Count-1, and
        // the same player can be picked twice in a row.
        int idx = UnityEngine.Random.Range(0, playerTransforms.Count);
        currentTarget = playerTransforms[idx];
        Debug.Log($"SpectatorCameraController: Spectating {currentTarget.name} (idx {idx}).");
    }
}
