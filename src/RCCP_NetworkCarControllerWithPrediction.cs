using System.Collections.Generic;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using FenmeVio.UniversalSeatingController;

/// <summary>
/// A server-authoritative transform that also lets the owning client predict its car, while the
/// server checks each pose it reports.
/// </summary>
public class RCCP_NetworkCarControllerWithPrediction : NetworkTransform, IRCCP_NetworkCarController
{
    // Server Authority Settings
    [Header("Validation Settings")]
    public float maxPhysicallyPossibleSpeed = 200f;  // km/h
    public float maxPhysicallyPossibleRotationRate = 360f;  // degrees per second
    
    [Header("Reconciliation Settings")]
    public float reconciliationSpeed = 10f;
    /// <summary>
    /// The owner adds one entry every frame, so at 60 fps 200 entries cover about 3.3 seconds.
    /// </summary>
    public int maxStoredStates = 200;  // Store more states for better reconciliation

    // Network Variables
    public NetworkVariable<Vector3> serverPosition = new NetworkVariable<Vector3>();
    public NetworkVariable<Quaternion> serverRotation = new NetworkVariable<Quaternion>();
    /// <summary>
    /// Only the server increments this, at 30 per second. Owners use it to pace their sends.
    /// </summary>
    public NetworkVariable<ulong> serverTick = new NetworkVariable<ulong>();

    private IRCCP_NetworkCarController m_NetworkController;
    private RCCP_CarController m_CarController;
    
    // Local Components
    private Rigidbody rb;
    
    // Prediction System
    private Queue<StateSnapshot> predictedStates = new Queue<StateSnapshot>();
    public ulong lastProcessedTick = 0;
    private class StateSnapshot
    {
        public RCCP_Inputs Inputs;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Velocity;
        public Vector3 AngularVelocity;
        public ulong Tick;
        public float TimeStamp;
    }

    // Timing
    public const float TICK_RATE = 1f / 30f;  // 30Hz physics updates
    public float tickAccumulator = 0f;

    // Reconciliation
    public bool needsHardCorrection = false; 
    public float reconciliationTime = 0f;
    private RCCP_Input m_Input;
    public float Speed => m_CarController == null? 0 : m_CarController.speed;

    protected override void Awake()
    {
        base.Awake();
        
        // Get components
        m_NetworkController = GetComponentInChildren<IRCCP_NetworkCarController>();
        m_Input = GetComponentInChildren<RCCP_Input>();

        rb = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        // Initialize network variables directly; only the server may write them
        if (IsServer)
        {
            serverPosition.Value = transform.position;
            serverRotation.Value = transform.rotation;
        }
    }

    private void Update()
    {
        // Client prediction
        if (IsClient && IsOwner)
        {
            ProcessClientMovement();
        }

        // Process fixed timestep updates
        tickAccumulator += Time.deltaTime;
        // Catches up on missed ticks and carries the remainder. A 0.1 s frame runs about three
        // ticks, and a long hitch runs many in one frame.
        while (tickAccumulator >= TICK_RATE)
        {
            ProcessTick();
            tickAccumulator -= TICK_RATE;
        }

        // Client reconciliation
        if (IsClient && IsOwner && needsHardCorrection)
        {
            // Runs after the tick loop, so a correction that came in during this frame starts on
            // the same frame.
            ApplyHardCorrection();
        }

        // Smooth interpolation for non-owners
        if (IsClient && !IsOwner)
        {
            // Vector3.Lerp clamps t. With speed 10 at 60 fps, each frame closes about 16% of the
            // gap, and a frame of 0.1 s or longer snaps straight to the server pose.
            transform.position = Vector3.Lerp(transform.position, serverPosition.Value, reconciliationSpeed * Time.deltaTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, serverRotation.Value, reconciliationSpeed * Time.deltaTime);
        }
    }

    private void ProcessClientMovement()
    {
        if (!IsOwner) return;
        // Get and apply inputs predictively
        var inputs = RCCP_Singleton<RCCP_InputManager>.Instance.GetInputs();
        if (m_NetworkController != null)
        {
            m_NetworkController.ApplyInputs(inputs);
        }

        // Store predicted state
        StorePredictedState(inputs);
    }

    private void ProcessTick()
    {
        // Server-side processing
        if (IsServer)
        {
            // Update server tick and state
            serverTick.Value++;
            serverPosition.Value = transform.position;
            serverRotation.Value = transform.rotation;
        }

        // Owner-side sending
        if (IsClient && IsOwner)
        {
            // Process new tick only if server has moved forward
            if (lastProcessedTick < serverTick.Value)
            {
                lastProcessedTick = serverTick.Value;
                
                // Get current inputs and state
                var inputs = RCCP_Singleton<RCCP_InputManager>.Instance.GetInputs();
                var currentState = new StateSnapshot
                {
                    Position = transform.position,
                    Rotation = transform.rotation,
                    Velocity = rb.linearVelocity,
                    AngularVelocity = rb.angularVelocity,
                    Inputs = inputs,
                    Tick = lastProcessedTick,
                    TimeStamp = Time.time
                };

                // Send to server
                SendStateToServerRpc(
                    currentState.Position,
                    currentState.Rotation,
                    currentState.Velocity,
                    currentState.AngularVelocity,
                    inputs.throttleInput,
                    inputs.brakeInput,
                    inputs.steerInput,
                    inputs.handbrakeInput,
                    inputs.clutchInput,
                    inputs.nosInput,
                    lastProcessedTick,
                    Time.time
                );
            }
        }
    }

    /// <summary>
    /// Several frames share one lastProcessedTick, so each tick can hold many snapshots.
    /// </summary>
    private void StorePredictedState(RCCP_Inputs inputs)
    {
        // Store state for potential reconciliation
        var state = new StateSnapshot()
        {
            Inputs = inputs,
            Position = transform.position,
            Rotation = transform.rotation,
            Velocity = rb.linearVelocity,
            AngularVelocity = rb.angularVelocity,
            Tick = lastProcessedTick,
            TimeStamp = Time.time
        };

        // Maintain a fixed size queue of predicted states
        if (predictedStates.Count >= maxStoredStates)
        {
            // When full, the oldest snapshot is dropped first.
            predictedStates.Dequeue();
        }

        predictedStates.Enqueue(state);
    }

    /// <summary>
    /// By default only the owning client may call this.
    /// </summary>
    [ServerRpc]
    private void SendStateToServerRpc(
        Vector3 position,
        Quaternion rotation,
        Vector3 velocity,
        Vector3 angularVelocity,
        float throttle,
        float brake,
        float steer,
        float handbrake,
        float clutch,
        float nos,
        ulong tick,
        float timeStamp)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // Create input object
        RCCP_Inputs inputs = new RCCP_Inputs
        {
            throttleInput = throttle,
            brakeInput = brake,
            steerInput = steer,
            handbrakeInput = handbrake,
            clutchInput = clutch,
            nosInput = nos
        };

        // Apply inputs to server's physics simulation
        if (m_NetworkController != null)
        {
            // The inputs are applied whether or not the reported pose passes validation.
            m_NetworkController.ApplyInputs(inputs);
        }

        // Create state snapshot
        var state = new StateSnapshot
        {
            Position = position,
            Rotation = rotation,
            Velocity = velocity,
            AngularVelocity = angularVelocity,
            Inputs = inputs,
            Tick = tick,
            TimeStamp = timeStamp
        };

        // Validate movement before accepting
        if (ValidateMovement(state))
        {
            // Update server state, and the server's car takes the accepted pose
            serverPosition.Value = state.Position;
            serverRotation.Value = state.Rotation;
            // The server's own car jumps to the accepted pose. The transform sync then spreads it.
            transform.SetPositionAndRotation(state.Position, state.Rotation);
            
            // Broadcast to all clients
            BroadcastValidatedStateClientRpc(state.Position, state.Rotation);
        }
        else
        {
            // Cheating detected - force position back to last valid state
            BroadcastValidatedStateClientRpc(serverPosition.Value, serverRotation.Value, true);
        }

    }

    /// <summary>
    /// Moves this car one fixed step along its current velocity, compares the result with the
    /// client's report, then restores the saved pose and velocities.
    /// </summary>
    private bool ValidateMovement(StateSnapshot state)
    {
        // Check if movement is physically possible
        var currentlyPredictedState = new StateSnapshot{
            Position = transform.position,
            Rotation = transform.rotation,
            Velocity = rb.linearVelocity,
            AngularVelocity = rb.angularVelocity,
            Tick = lastProcessedTick,
            TimeStamp = Time.time
        };
        // This dereference assumes m_NetworkController is set. The RPC handler checks it, but this
        // method does not.
        m_NetworkController.ApplyInputs(state.Inputs);
        // Only this car is stepped, one physics step along its velocity.
        transform.position += rb.linearVelocity * Time.fixedDeltaTime;

        // For example, at 20 units/s with a fixed step of 0.02 s the projection moves 0.4 units,
        // so the client may differ from that by less than 1 unit.
        float positionDelta = Vector3.Distance(transform.position, state.Position);
        // Nothing steps the physics between here and the save above, so this compares the server's
        // current velocity with the client's.
        float velocityDelta = Vector3.Distance(rb.linearVelocity, state.Velocity);
        transform.position = currentlyPredictedState.Position;
        transform.rotation = currentlyPredictedState.Rotation;
        rb.linearVelocity = currentlyPredictedState.Velocity;
        rb.angularVelocity = currentlyPredictedState.AngularVelocity;
        
        // These tolerances are fixed here and do not read the validation settings fields.
        return positionDelta < 1f && velocityDelta < 5f;
    }

    [ClientRpc]
    private void BroadcastValidatedStateClientRpc(Vector3 validatedPosition, Quaternion validatedRotation, bool forceCorrection = false)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // Skip for owner unless correction is forced
        
        if (!IsOwner)
        {
            // Non-owners directly apply validated state
            transform.position = Vector3.Lerp(transform.position, validatedPosition, reconciliationSpeed * Time.deltaTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, validatedRotation, reconciliationSpeed * Time.deltaTime);
        }
        else if (forceCorrection)
        {
            // Owner needs hard correction
            needsHardCorrection = true;
            // Resetting this restarts the correction ramp from zero.
            reconciliationTime = 0;
            
            // Clear predicted states after correction
            predictedStates.Clear();
            
            // A host updates its server position immediately; a client's arrives with the variables
            if (IsServer)
            {
                serverPosition.Value = validatedPosition;
                serverRotation.Value = validatedRotation;
            }
        }
    }

    private void ApplyHardCorrection()
    {
        // Lerp towards server state
        reconciliationTime += Time.deltaTime;
        // t grows over time while each frame lerps from the already-moved pose. With speed 10 the
        // ramp reaches 1 after 0.1 s, and the car then snaps.
        float lerpFactor = reconciliationTime * reconciliationSpeed;

        // If fully corrected, disable hard correction
        if (lerpFactor >= 1f)
        {
            transform.position = serverPosition.Value;
            transform.rotation = serverRotation.Value;
            needsHardCorrection = false;
            return;
        }

        // Apply smooth correction
        transform.position = Vector3.Lerp(transform.position, serverPosition.Value, lerpFactor);
        transform.rotation = Quaternion.Slerp(transform.rotation, serverRotation.Value, lerpFactor);
    }

    /// <summary>
    /// Makes the server's transform the one that gets replicated. Owners send state through the RPC
    /// instead.
    /// </summary>
    protected override bool OnIsServerAuthoritative()
    {
        return true;
    }
    public void ApplyInputs(RCCP_Inputs inputs)
    {
        // The owner's and the server's inputs drive the car in place of the local device's
        if (m_Input != null)
        {
            // Overrides the car's local input component with the inputs given.
            m_Input.OverrideInputs(inputs);
        }
    }

    public void BroadcastInputsToClients(RCCP_Inputs inputs)
    {
        // This method should be empty as we broadcast state instead of inputs
    }
}
