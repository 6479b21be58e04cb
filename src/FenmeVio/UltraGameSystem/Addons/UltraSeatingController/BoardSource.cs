/*
 * Runs a networked vehicle that characters can sit in: seat queries and seat assignment, driver
 * ownership, door animation, an occupant list, team ownership, vehicle-to-character collision,
 * camera switching on entry and exit, speed-driven attack colliders, and ejecting occupants when
 * the health object raises "Die". A seat whose ClientID is ulong.MaxValue is free, and ownership
 * calls use the same value to mean "no client". Changes started on a client reach the server
 * through a server RPC, which applies them and rebroadcasts through an Everyone RPC. Changes
 * started on the server apply locally and then broadcast. The vehicle camera, the character camera
 * controller and the saved auto-focus value are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using FenmeVio.Shared;
using FenmeVio.Shared.Debugging;
using FenmeVio.Shared.Utilities;
using FenmeVio.Shared.Signalling;

namespace FenmeVio.UltraGameSystem.Addons.UltraSeatingController
{
    /// <summary>
    /// Lifecycle order matters here. Awake caches components and finds the shared cameras, OnEnable
    /// subscribes to the death signal, and Start resets the attack colliders. OnNetworkSpawn then
    /// briefly disables the wheel colliders and sets which side raises the door event.
    /// </summary>
    public class BoardSource : NetworkBehaviour, IBoardSource
    {
        [Tooltip("If true, the vehicle will ignore collisions with itself.")]
        [SerializeField] protected bool m_AutoIgnoreSelfCollision = true;

        [Tooltip("If true, the vehicle will release ownership when the driver exits the driver seat of the vehicle.")]
        [SerializeField] protected bool m_AllowReleaseOwnershipOnExit = true;

        [Tooltip("If this Board Source is for a Remote Controlled Object you must add the Object here.")]
        [SerializeField] protected GameObject m_RemoteControlledObject = null;

        [Tooltip("When true character will enter the first available seat that is closest to them. When false the character will simply enter the first available seat.")]
        [SerializeField] protected bool m_ClosestSeatEntry = false;

        [Tooltip("Optional Icon for UI display.")]
        [SerializeField] protected int m_SeatMonitorUIID = -1;

        [Tooltip("Optional Icon for UI display.")]
        [SerializeField] protected Sprite m_Icon = null;

        [Tooltip("Keep the vehicle alive between scenes?")]
        [SerializeField] protected bool m_DontDestroyOnLoad = false;

        [Tooltip("The name that the ability will display when the hint is shown")]
        [SerializeField] protected string m_HintDisplayName = "Vehicle";

        [Tooltip("Disable vehicle GameObject when it gets destroyed? or leave it to Health component?")]
        [SerializeField] protected bool m_DisableOnDeath = true;

        [Tooltip("Instantly kill any player in the vehicle when it gets destroyed?")]
        [SerializeField] protected bool m_InstaKillPlayersOnDeath = true;

        [Tooltip("Colliders that should be disabled on this vehicle when player enters.")]
        [SerializeField, NonReorderable] protected GameObject[] m_DisableColliders = null;

        [Tooltip("Colliders on this vehicle that should be enabled to kill pedestrian players when speed is above Attack Threshold moving forward.")]
        [SerializeField, NonReorderable] protected Collider[] m_FrontAttackColliders = null;

        [Tooltip("Colliders on this vehicle that should be enabled to kill pedestrian players when speed is above Attack Threshold moving sideways to the left.")]
        [SerializeField, NonReorderable] protected Collider[] m_LeftSideAttackColliders = null;

        [Tooltip("Colliders on this vehicle that should be enabled to kill pedestrian players when speed is above Attack Threshold moving sideways to the right.")]
        [SerializeField, NonReorderable] protected Collider[] m_RightSideAttackColliders = null;

        [Tooltip("Colliders on this vehicle that should be enabled to kill pedestrian players when speed is above Attack Threshold in reverse.")]
        [SerializeField, NonReorderable] protected Collider[] m_RearAttackColliders = null;

        [Tooltip("The seats for this vehicle.")]
        [SerializeField] protected List<Seat> m_Seats = new List<Seat>();

        /// <summary>
        /// Compared in FixedUpdate against the local-space velocity components. With a value of 1,
        /// a forward speed of 1.5 enables the front colliders and a forward speed of -1.2 enables
        /// the rear ones. A speed of exactly 1 enables neither, because every comparison is strict.
        /// </summary>
        [Tooltip("Below this threshold the attack colliders will be disabled")]
        [SerializeField] protected float m_AttackThreshold = 1f;

        [Tooltip("Set the camera far clip plane here. Useful for aircraft etc. (-1 for no override)")]
        [SerializeField] protected float m_FarClipPlane = -1f;

        [Tooltip("Will try to only find the one attached to this object as it could disturb others (Vehicles should really only have one dedicated animator if any for performance reasons). You can specify any others to call the events on here.")]
        [SerializeField] protected Animator[] m_ExtraAnimators = null;

        /// <summary>
        /// EjectPlayers instantiates each entry at the pose of the remote-controlled object, or at
        /// the vehicle's pose when there is none. Whether the vehicle is then disabled depends on
        /// m_DisableOnDeath, not on this array.
        /// </summary>
        [Tooltip("The prefabs to spawn when the vehicle is destroyed. If null the vehicle will be disabled.")]
        [SerializeField, NonReorderable] protected GameObject[] m_DeathPrefabs = null;

        /// <summary>
        /// Static, so one value governs every instance. When it is false, SetTeamOwner and
        /// TransmitTeamOwnerInternal return at once and team changes are neither stored nor sent.
        /// </summary>
        public static bool UseTeams { get; set; } = false;

        /// <summary>
        /// The parameter hashes are computed once per type. OpenCloseDoorInternal sets this bool to
        /// the side of the door before firing the trigger hash on the next line.
        /// </summary>
        private static int s_OpenCloseDoorBool = Animator.StringToHash("IsOnLeftSide");
        private static int s_OpenCloseDoorParameter = Animator.StringToHash("OpenCloseDoor");
        /// <summary>
        /// Holds the vehicle camera's TPSAutoFocus value from before this code switched it off.
        /// EnableDisableVehicleCam and the delayed Invoke target write it back when control
        /// returns. It stays true if the camera is never found active.
        /// </summary>
        private static bool s_AutoFocus = true;

        //Use reactive callbacks to respond to vehicle enter/exit events rather than hard-coding stuff in!
        public event UnityAction<bool> OpenCloseDoorEvent; //bool isOnLeft, passes true if its the left door
        private RCCP_CarController m_RCC;
        /// <summary>
        /// Shared by all vehicles. The first Awake to run fills it, and later instances reuse it
        /// unless Unity has destroyed the object, in which case it compares equal to null and is
        /// searched for again.
        /// </summary>
        private static RCCP_Camera s_VehicleCamera;
        private static CharacterController.Camera.CameraController s_CameraController;
        public event UnityAction<ulong> SetOwnerEvent;
        public event UnityAction<SeatChangeData> SetSeatEvent;
        public event UnityAction<GameObject, bool, bool> EnablePlayerCollisonEvent;
        public event UnityAction<ulong> TryAddPlayerToListEvent;
        public event UnityAction<ulong> TryRemovePlayerFromListEvent;
        public event UnityAction<int, bool> SetTeamOwnerEvent;
        /// <summary>
        /// TrySetDriverOwner sets this to true for any client id and to false for ulong.MaxValue,
        /// before any ownership check runs. It therefore reflects the last request made, not
        /// whether the transfer happened.
        /// </summary>
        protected bool m_IsOwned = false;
        protected int m_TeamID;
        private IDamageableObject m_Health = null;
        protected Rigidbody m_RigidBody;
        protected Animator m_VehicleAnimator;
        /// <summary>
        /// The original parent to the camera to reset it on exit
        /// </summary>
        private Transform m_OriginalCameraPivot;

        /// <summary>
        /// Captured only on the entry that finds m_OriginalCameraPivot null, so changing seats
        /// while already inside does not overwrite the pre-entry values.
        /// </summary>
        private Vector3 m_OriginalCameraPosition;
        private Quaternion m_OriginalCameraRotation;
        /// <summary>
        /// Starts at LateUpdate. On entry it is overwritten only when the camera is not already in
        /// FixedUpdate, so a second entry cannot record FixedUpdate as the mode to restore on exit.
        /// </summary>
        private CharacterController.Camera.CameraController.UpdateType m_OriginalCameraUpdateType = CharacterController.Camera.CameraController.UpdateType.LateUpdate;
        /// <summary>
        /// While set, GetEmptySeat reports no seat, IsFull returns true and IsEmpty returns false.
        /// SetLocked only writes the local field and sends nothing over the network.
        /// </summary>
        private bool m_IsLocked;
        public GameObject RemoteControlledObject => m_RemoteControlledObject;
        public bool ClosestSeatEntry => m_ClosestSeatEntry;
        public int SeatMonitorUIID => m_SeatMonitorUIID;
        public float FarClipPlane => m_FarClipPlane;
        public Sprite Icon { get => m_Icon; set => m_Icon = value; }
        public int TeamID => m_TeamID;
        public bool InstaKillPlayersOnDeath { get => m_InstaKillPlayersOnDeath; set => m_InstaKillPlayersOnDeath = value; }
        
        /// <summary>
        /// These flags cache the current enabled state of each side, so FixedUpdate touches the
        /// colliders only on a change of state. OnEnable sets them true and Start, which runs after
        /// it, sets them false. After a later disable and enable they read true again, so the first
        /// FixedUpdate below the threshold switches those colliders off explicitly.
        /// </summary>
        private bool m_FrontAttackColsAreEnabled;
        private bool m_RearAttackColsAreEnabled;
        private bool m_LeftSideAttackColsAreEnabled;
        private bool m_RightSideAttackColsAreEnabled;
        /// <summary>
        /// Set by ValidateAttackColliders only when at least one non-null attack collider exists.
        /// Otherwise FixedUpdate skips all side checks.
        /// </summary>
        private bool m_HasAttackColliders;
        public string HintDisplayName => m_HintDisplayName;
        protected GameObject m_GameObject;
        protected Transform m_Transform;
        ulong IBoardSource.NetworkObjectId => NetworkObjectId;
        NetworkObject IBoardSource.NetworkObject => NetworkObject;
        public GameObject GameObject => m_GameObject;
        public Transform Transform => m_Transform;
        public Animator GetVehicleAnimator => m_VehicleAnimator;
        public Animator[] ExtraAnimators => m_ExtraAnimators;
        protected bool m_OpenedDoor = false;
        public bool GetDidOpenDoor => m_OpenedDoor;
        /// <summary>
        /// Client ids of occupants. Every add path checks Contains first, so an id appears at most
        /// once.
        /// </summary>
        protected readonly List<ulong> m_NetworkedPlayersInVehicle = new List<ulong>();
        /// <summary>
        /// Returns the field itself rather than a copy, so a caller that edits it changes this
        /// vehicle's occupant list directly.
        /// </summary>
        public List<ulong> GetNetworkPlayersInVehicle => m_NetworkedPlayersInVehicle;
        public List<Seat> GetSeats => m_Seats;
        protected Collider[] m_AllColliders;
        public Rigidbody RigidBody => m_RigidBody;

        /// <summary>
        /// Nothing in this class assigns it, so it keeps its default unless a subclass or the
        /// inspector path changes it. It gates every SetParent of the camera in
        /// EnableDisableVehicleCam.
        /// </summary>
        private bool m_ParentCamToVehicle;
        private bool m_ServerInvokesOpenCloseDoorEvent;
        private bool m_ClientInvokesOpenCloseDoorEvent;
        private bool m_OriginalPushRigidBodies;
        /// <summary>
        /// Projects the rigidbody velocity into local space and returns the z component, which is
        /// positive forward and negative in reverse. For example, a vehicle facing world +X and
        /// moving at (5,0,0) returns 5. It returns 0 when there is no rigidbody.
        /// </summary>
        public float GetSpeed
        {
            get
            {
                if (!m_RigidBody)
                    return 0f;

                return transform.InverseTransformDirection(m_RigidBody.linearVelocity).z;
            }
        }
        public Collider[] GetAllColliders => m_AllColliders;

        public void SetLocked(bool locked)
        {
            m_IsLocked = locked;
        }
        /// <summary>
        /// Scans the seats in list order and returns the first one whose ClientID is
        /// ulong.MaxValue. When the vehicle is locked, the seat list is null or every seat is
        /// taken, seatIndex stays -1 and the method returns false.
        /// </summary>
        public bool GetEmptySeat(out int seatIndex)
        {
            seatIndex = -1;

            if (m_IsLocked)
                return false;

            if (m_Seats == null)
                return false;

            for (int i = 0; i < m_Seats.Count; i++)
            {
                if (IsSeatEmptyInternal(i))
                {
                    seatIndex = i;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Keeps the nearest free seat to position. Because the comparison is strict, a tie keeps
        /// the lower index. For example, free seats 0 and 2 at distances 1.5 and 1.5 return seat 0.
        /// Occupied seats are measured but never chosen.
        /// </summary>
        public bool GetEmptySeat(Vector3 position, out int seatIndex)
        {
            seatIndex = -1;

            if (m_IsLocked)
                return false;

            if (m_Seats == null)
                return false;

            float closestDistance = Mathf.Infinity;
            for (int i = 0; i < m_Seats.Count; i++)
            {
                // Reads every seat's Transform, including occupied ones, so each seat needs a
                // Transform assigned or this line throws.
                float distance = Vector3.Distance(m_Seats[i].Transform.position, position);
                if (IsSeatEmptyInternal(i) && closestDistance > distance)
                {
                    seatIndex = i;
                    closestDistance = distance;
                }
            }
            return seatIndex > -1;
        }
        /// <summary>
        /// A locked vehicle counts as full, and so does one with a null or empty seat list, because
        /// GetEmptySeat then finds nothing.
        /// </summary>
        public bool IsFull()
        {
            return m_IsLocked || !GetEmptySeat(out _);
        }
        /// <summary>
        /// Returns false for a null list or a locked vehicle even when nobody is seated. With zero
        /// seats the loop never runs and the result is true.
        /// </summary>
        public bool IsEmpty()
        {
            if (m_Seats == null)
                return false;

            if (m_IsLocked)
                return false;

            for (int i = 0; i < m_Seats.Count; i++)
            {
                if (IsSeatEngagedInternal(i))
                    return false;
            }
            return true;
        }
        public bool IsSeatEmpty(int seatIndex)
        {
            return IsSeatEmptyInternal(seatIndex);
        }
        public bool IsSeatEngaged(int seatIndex)
        {
            return IsSeatEngagedInternal(seatIndex);
        }
        /// <summary>
        /// An out-of-range index is remapped with a warning rather than rejected. With three seats,
        /// -1 becomes index 2 and 5 becomes index 0. With an empty seat list both remaps still
        /// point outside the list, and the indexer throws.
        /// </summary>
        private bool IsSeatEmptyInternal(int seatIndex)
        {
            if (seatIndex < 0)
            {
                Debug.LogWarningFormat("Seat index {0} was out of range, will check seat index {1} instead!", seatIndex, m_Seats.Count - 1);
                seatIndex = m_Seats.Count - 1;
            }
            else if (seatIndex >= m_Seats.Count)
            {
                Debug.LogWarningFormat("Seat index {0} was out of range, will check seat index {1} instead!", seatIndex, 0);
                seatIndex = 0;
            }

            //Checking for 'ulong MaxValue' because uLong cannot be negative!
            return m_Seats[seatIndex].ClientID == ulong.MaxValue;
        }
        /// <summary>
        /// Applies the same remapping as IsSeatEmptyInternal, so for any index the two methods
        /// return opposite results.
        /// </summary>
        private bool IsSeatEngagedInternal(int seatIndex)
        {
            if (seatIndex < 0)
            {
                Debug.LogWarningFormat("Seat index {0} was out of range, will check seat index {1} instead!", seatIndex, m_Seats.Count - 1);
                seatIndex = m_Seats.Count - 1;
            }
            else if (seatIndex >= m_Seats.Count)
            {
                Debug.LogWarningFormat("Seat index {0} was out of range, will check seat index {1} instead!", seatIndex, 0);
                seatIndex = 0;
            }
            //Checking for 'ulong MaxValue' because uLong cannot be negative!
            return m_Seats[seatIndex].ClientID != ulong.MaxValue;
        }

        /// <summary>
        /// Awake runs before OnEnable, so m_Health is set in time for the signal registration that
        /// depends on it. Every seat's HandleComponents(false) is called here, before anyone can
        /// sit down.
        /// </summary>
        private void Awake()
        {
            m_GameObject = gameObject;
            // May be null when the object has no car controller. Every later use checks m_RCC
            // first.
            m_RCC = m_GameObject.GetComponent<RCCP_CarController>();

            if (m_RCC)
            {
                // The chained assignment gives engineRunning and canControl the same value. Both
                // are true only when an RCCP_AI component sits on the controller's object, so only
                // an AI-driven vehicle starts running. externalControl is then set true in every
                // case.
                m_RCC.engineRunning = m_RCC.canControl = m_RCC.GetComponent<RCCP_AI>() != null;
                m_RCC.externalControl = true;
            }

            if (s_VehicleCamera == null)
            {
                // FindObjectsInactive.Include lets the search find a camera that is already
                // disabled.
                s_VehicleCamera = FindFirstObjectByType<RCCP_Camera>(FindObjectsInactive.Include);

                // Only a camera found active has its auto-focus recorded and is then disabled. An
                // inactive camera is left as it is, and s_AutoFocus keeps its previous value.
                if (s_VehicleCamera && s_VehicleCamera.gameObject.activeInHierarchy)
                {
                    s_AutoFocus = s_VehicleCamera.TPSAutoFocus;
                    s_VehicleCamera.gameObject.SetActive(false);
                }
            }

            if(s_CameraController == null)
            {
                s_CameraController = FindFirstObjectByType<CharacterController.Camera.CameraController>();
            }

            m_VehicleAnimator = m_GameObject.GetComponent<Animator>();
            m_Transform = transform;

            if (m_AutoIgnoreSelfCollision)
            {
                Utility.IgnoreSelfCollisions(m_Transform);
            }

            // Looks for the health component on the remote-controlled object when one is assigned,
            // otherwise on this object. OnEnable and OnDisable choose the same object as the
            // target of the "Die" signal.
            m_Health = m_RemoteControlledObject != null ? m_RemoteControlledObject.GetComponent<IDamageableObject>() : m_GameObject.GetComponent<IDamageableObject>();

            // Captured once. Colliders added under the vehicle later are not in this array, so
            // EnablePlayerCollision will not pair them with characters.
            m_AllColliders = GetComponentsInChildren<Collider>();

            m_RigidBody = GetComponent<Rigidbody>();

            for (int i = 0; i < m_Seats.Count; i++)
            {
                m_Seats[i].HandleComponents(false);
            }
        }

        /// <summary>
        /// Registers EjectPlayers only when a health component was found. OnDisable removes the
        /// same handler under the same condition, so enabling and disabling stay balanced.
        /// </summary>
        private void OnEnable()
        {
            if (m_Health != null)
                SignalDispatcher.RegisterSignal<GameObject>(m_RemoteControlledObject != null ? m_RemoteControlledObject : m_GameObject, "Die", EjectPlayers);

            m_FrontAttackColsAreEnabled = m_RearAttackColsAreEnabled = m_LeftSideAttackColsAreEnabled = m_RightSideAttackColsAreEnabled = true;
        }

        /// <summary>
        /// This runs on every peer. The wheel colliders stay off until the delayed Invoke target
        /// turns them back on about 0.01 seconds later.
        /// </summary>
        public override void OnNetworkSpawn()
        {
            //If we disable the WC's while before spawning the vehicle's physics will get nerfed and its unplayable
            //so we need to wait a frame before disabling them to have updated phyics properly calculted!
            var wheelColliders = GetComponentsInChildren<WheelCollider>(true);
            foreach (var collider in wheelColliders)
                collider.enabled = false;

            // Invoke calls the method by its name string, so renaming that method without updating
            // this call stops the wheel colliders from being re-enabled.
            Invoke(nameof(Fix), 0.01f);

            if (s_VehicleCamera != null)
            {
                // Saves the current auto-focus and switches it off. On clients, the delayed Invoke
                // target restores the saved value.
                s_AutoFocus = s_VehicleCamera.TPSAutoFocus;
                s_VehicleCamera.TPSAutoFocus = false;
            }
            // The server raises the door event where it opens the door, every other peer when the door RPC reaches it.
            m_ServerInvokesOpenCloseDoorEvent = IsServer;
            m_ClientInvokesOpenCloseDoorEvent = !IsServer;
            // OnNetworkDespawn removes this subscription. Without that, the NetworkManager would
            // keep calling back into a despawned vehicle.
            NetworkManager.OnClientConnectedCallback += NetworkManager_OnClientConnectedCallback;
        }


        /// <summary>
        /// Called only through Invoke from OnNetworkSpawn. Each spawn adds another 0.1 to the
        /// rigidbody mass. Every wheel collider under the vehicle is then enabled, including ones
        /// that were disabled before spawn.
        /// </summary>
        private void Fix()
        {
            //This is bullshit, the vehicle netcode specific physics will be reset after the previous frame and no matter what we add to it the mass
            //will auto reset so after one frame later it increases mass slightly and then reenables the WC colliders ta add the correct physics back to vehicle
            if (m_RigidBody)
            {
                m_RigidBody.mass += 0.1f;
            }

            var wheelColliders = GetComponentsInChildren<WheelCollider>(true);
            foreach (var collider in wheelColliders)
                collider.enabled = true;

            // Only non-server peers that have a car controller restore the saved auto-focus. The
            // server keeps the false value set in OnNetworkSpawn.
            if (!IsServer && m_RCC && s_VehicleCamera != null)
            {
                //RCC Camera is disable when the server changes ownership so restore the vehicle camera state set before this
                s_VehicleCamera.TPSAutoFocus = s_AutoFocus;
            }
        }

        public override void OnNetworkDespawn()
        {
            NetworkManager.OnClientConnectedCallback -= NetworkManager_OnClientConnectedCallback;
        }

        private void NetworkManager_OnClientConnectedCallback(ulong clientID)
        {
        }

        /// <summary>
        /// Start runs after OnEnable, so the reset inside ValidateAttackColliders wins over the
        /// true values OnEnable wrote on the first activation.
        /// </summary>
        private void Start()
        {
            ValidateAttackColliders();

            if (m_DontDestroyOnLoad)
                DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Each of the four sides is evaluated on its own, so front and left colliders can be
        /// active together while drifting forward. A side whose array is null or empty is skipped
        /// entirely.
        /// </summary>
        private void FixedUpdate()
        {
            if (!m_HasAttackColliders || !m_RigidBody)
                return;

            float speed = GetSpeed;
            // This is the lateral velocity in local space. Negative values mean the vehicle is
            // sliding left, which arms the left colliders, and positive values arm the right ones.
            float xVel = transform.InverseTransformDirection(m_RigidBody.linearVelocity).x;

            if (m_FrontAttackColliders != null && m_FrontAttackColliders.Length > 0)
            {
                if (speed > m_AttackThreshold)
                {
                    if (!m_FrontAttackColsAreEnabled)
                    {
                        m_FrontAttackColsAreEnabled = true;

                        for (int i = 0; i < m_FrontAttackColliders.Length; i++)
                        {
                            if (m_FrontAttackColliders[i] != null)
                            {
                                m_FrontAttackColliders[i].enabled = true;
                            }
                        }
                    }
                }
                else if (m_FrontAttackColsAreEnabled)
                {
                    m_FrontAttackColsAreEnabled = false;

                    for (int i = 0; i < m_FrontAttackColliders.Length; i++)
                    {
                        if (m_FrontAttackColliders[i] != null)
                        {
                            m_FrontAttackColliders[i].enabled = false;
                        }
                    }
                }
            }
            if (m_LeftSideAttackColliders != null && m_LeftSideAttackColliders.Length > 0)
            {
                if (xVel < -m_AttackThreshold)
                {
                    if (!m_LeftSideAttackColsAreEnabled)
                    {
                        m_LeftSideAttackColsAreEnabled = true;

                        for (int i = 0; i < m_LeftSideAttackColliders.Length; i++)
                        {
                            if (m_LeftSideAttackColliders[i] != null)
                            {
                                m_LeftSideAttackColliders[i].enabled = true;
                            }
                        }
                    }
                }
                else if (m_LeftSideAttackColsAreEnabled)
                {
                    m_LeftSideAttackColsAreEnabled = false;

                    for (int i = 0; i < m_LeftSideAttackColliders.Length; i++)
                    {
                        if (m_LeftSideAttackColliders[i] != null)
                        {
                            m_LeftSideAttackColliders[i].enabled = false;
                        }
                    }
                }
            }
            if (m_RightSideAttackColliders != null && m_RightSideAttackColliders.Length > 0)
            {
                if (xVel > m_AttackThreshold)
                {
                    if (!m_RightSideAttackColsAreEnabled)
                    {
                        m_RightSideAttackColsAreEnabled = true;

                        for (int i = 0; i < m_RightSideAttackColliders.Length; i++)
                        {
                            if (m_RightSideAttackColliders[i] != null)
                            {
                                m_RightSideAttackColliders[i].enabled = true;
                            }
                        }
                    }
                }
                else if (m_RightSideAttackColsAreEnabled)
                {
                    m_RightSideAttackColsAreEnabled = false;

                    for (int i = 0; i < m_RightSideAttackColliders.Length; i++)
                    {
                        if (m_RightSideAttackColliders[i] != null)
                        {
                            m_RightSideAttackColliders[i].enabled = false;
                        }
                    }
                }
            }
            if (m_RearAttackColliders != null && m_RearAttackColliders.Length > 0)
            {
                // Reverse movement gives a negative forward speed. With a threshold of 1, a speed
                // of -1.5 enables the rear colliders and -0.5 disables them.
                if (speed < -m_AttackThreshold)
                {
                    if (!m_RearAttackColsAreEnabled)
                    {
                        m_RearAttackColsAreEnabled = true;

                        for (int i = 0; i < m_RearAttackColliders.Length; i++)
                        {
                            if (m_RearAttackColliders[i] != null)
                            {
                                m_RearAttackColliders[i].enabled = true;
                            }
                        }
                    }
                }
                else if (m_RearAttackColsAreEnabled)
                {
                    m_RearAttackColsAreEnabled = false;

                    for (int i = 0; i < m_RearAttackColliders.Length; i++)
                    {
                        if (m_RearAttackColliders[i] != null)
                        {
                            m_RearAttackColliders[i].enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters from the same object OnEnable registered on, which is chosen again from
        /// m_RemoteControlledObject.
        /// </summary>
        private void OnDisable()
        {
            if (m_Health != null)
                SignalDispatcher.UnregisterSignal<GameObject>(m_RemoteControlledObject != null ? m_RemoteControlledObject : m_GameObject, "Die", EjectPlayers);
        }

        /// <summary>
        /// Moves every non-null attack collider onto the "Ignore Raycast" layer and disables it, so
        /// none of them is live until FixedUpdate sees enough speed. The flags at the end match
        /// that disabled state.
        /// </summary>
        private void ValidateAttackColliders()
        {
            m_HasAttackColliders = false;
            int layer = LayerMask.NameToLayer("Ignore Raycast");

            if (m_FrontAttackColliders != null && m_FrontAttackColliders.Length > 0)
            {
                for (int i = 0; i < m_FrontAttackColliders.Length; i++)
                {
                    if (m_FrontAttackColliders[i] != null)
                    {
                        m_HasAttackColliders = true;
                        m_FrontAttackColliders[i].gameObject.layer = layer;
                        m_FrontAttackColliders[i].enabled = false;
                    }
                }
            }
            if (m_RearAttackColliders != null && m_RearAttackColliders.Length > 0)
            {
                for (int i = 0; i < m_RearAttackColliders.Length; i++)
                {
                    if (m_RearAttackColliders[i] != null)
                    {
                        m_HasAttackColliders = true;
                        m_RearAttackColliders[i].gameObject.layer = layer;
                        m_RearAttackColliders[i].enabled = false;
                    }
                }
            }
            if (m_LeftSideAttackColliders != null && m_LeftSideAttackColliders.Length > 0)
            {
                for (int i = 0; i < m_LeftSideAttackColliders.Length; i++)
                {
                    if (m_LeftSideAttackColliders[i] != null)
                    {
                        m_HasAttackColliders = true;
                        m_LeftSideAttackColliders[i].gameObject.layer = layer;
                        m_LeftSideAttackColliders[i].enabled = false;
                    }
                }
            }
            if (m_RightSideAttackColliders != null && m_RightSideAttackColliders.Length > 0)
            {
                for (int i = 0; i < m_RightSideAttackColliders.Length; i++)
                {
                    if (m_RightSideAttackColliders[i] != null)
                    {
                        m_HasAttackColliders = true;
                        m_RightSideAttackColliders[i].gameObject.layer = layer;
                        m_RightSideAttackColliders[i].enabled = false;
                    }
                }
            }
            m_FrontAttackColsAreEnabled = m_RearAttackColsAreEnabled = m_LeftSideAttackColsAreEnabled = m_RightSideAttackColsAreEnabled = false;
        }
        /// <summary>
        /// ulong.MaxValue means releasing the vehicle. SetOwnerEvent fires on the calling peer
        /// before any authority check, even when no transfer follows. The server applies the change
        /// directly, while a client asks the server through OnSetOwnershipServerRpc.
        /// </summary>
        public void TrySetDriverOwner(ulong clientId)
        {
            if (clientId == ulong.MaxValue)
                m_IsOwned = false;
            else
                m_IsOwned = true;

            SetOwnerEvent?.Invoke(clientId);

            // An owner that claims the vehicle again has nothing to transfer, so it returns before
            // the wheel-collider toggle. A release by the owner still goes through.
            if (IsOwner && clientId != ulong.MaxValue)
                return;

            if (IsServer)
            {
                ChangeOwnerInternal(clientId);
            }
            else if (IsClient)
            {
                OnSetOwnershipServerRpc(clientId);
            }

            if (m_RCC)
            {
                // Toggles only the first usable wheel collider off and on, then breaks out of the
                // loop. Null entries and entries without a WheelCollider are skipped over.
                var wheelColliders = m_RCC.AllWheelColliders;
                if (wheelColliders != null && wheelColliders.Length > 0)
                {
                    for (int i = 0; i < wheelColliders.Length; i++)
                    {
                        if (wheelColliders[i] == null || wheelColliders[i].WheelCollider == null)
                            continue;

                        wheelColliders[i].WheelCollider.enabled = false;
                        wheelColliders[i].WheelCollider.enabled = true;

                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing on clients. A release is skipped when m_AllowReleaseOwnershipOnExit is
        /// false or when the server already owns the vehicle. A remote-controlled object that has
        /// its own NetworkObject follows the vehicle's ownership in both directions.
        /// </summary>
        private void ChangeOwnerInternal(ulong clientId)
        {
            if (!IsServer)
                return;

            if (clientId == ulong.MaxValue)
            {
                if (!m_AllowReleaseOwnershipOnExit)
                    return;

                if (NetworkObject.OwnerClientId == NetworkManager.ServerClientId)
                    return;

                // RemoveOwnership hands ownership back to the server, which is why the log line
                // below reads OwnerClientId rather than the released id.
                NetworkObject.RemoveOwnership();

                if (m_RemoteControlledObject != null && m_RemoteControlledObject.TryGetComponent<NetworkObject>(out var netObj))
                    netObj.RemoveOwnership();

                OnScreenDebug.Log(gameObject.name + " is now owned by " + OwnerClientId);
            }
            else
            {
                NetworkObject.ChangeOwnership(clientId);

                if (m_RemoteControlledObject != null && m_RemoteControlledObject.TryGetComponent<NetworkObject>(out var netObj))
                    netObj.ChangeOwnership(clientId);

                OnScreenDebug.Log(gameObject.name + " is now owned by " + clientId);
            }
        }
        /// <summary>
        /// RequireOwnership = false lets non-owners call this RPC, so the sender check below is the
        /// only gate. For example, client 3 asking for id 3 is accepted and client 3 asking for id
        /// 5 is dropped. A release from client 3 is accepted only while client 3 is the current
        /// owner.
        /// </summary>
        [Rpc(SendTo.Server, RequireOwnership = false)]
        private void OnSetOwnershipServerRpc(ulong clientId, RpcParams rpcParams = default)
        {
            // A client takes the vehicle only for itself and releases it only while it owns it.
            if (rpcParams.Receive.SenderClientId != (clientId == ulong.MaxValue ? OwnerClientId : clientId))
                return;

            ChangeOwnerInternal(clientId);
        }
        public void OnPlayerDeathInsideVehicle(Vector3 pos, Vector3 force, GameObject attacker)
        {
            Debug.Log("Player died while in vehicle, attacker was: " + (attacker ? attacker.name : "FUBAR"));
        }
        /// <summary>
        /// Raises SetSeatEvent locally first. Only when data.Transmit is set is the change
        /// replicated, so listeners on remote peers see the seat change only through the RPC path.
        /// </summary>
        public void SetSeatActive(SeatChangeData data)
        {
            SetSeatEvent?.Invoke(data);

            if (data.Transmit)
            {
                TransmitUpdatedSeat(data.SeatIndex, data.ClientNetworkObjectID, data.ClientId);
            }
        }
        /// <summary>
        /// On the server, the seat change is applied locally and then broadcast to Everyone, which
        /// includes the server, so the server also runs the update a second time through the RPC. A
        /// client only sends the change to the server. targetPlayer does nothing beyond choosing
        /// the onJoin flag on the client path.
        /// </summary>
        private void TransmitUpdatedSeat(int seatIndex, ulong clientNetworkObjectID = ulong.MaxValue, ulong clientID = ulong.MaxValue, ulong targetPlayer = ulong.MaxValue)
        {
            if (IsServer)
            {
                ReceiveSeatUpdateInternal(clientNetworkObjectID, seatIndex, clientID, NetworkObjectId, false);
                ReceiveSeatUpdateClientRpc(clientNetworkObjectID, seatIndex, clientID, NetworkObjectId, false);
            }
            else
            {
                if (targetPlayer != ulong.MaxValue)
                {
                    ReceiveSeatUpdateServerRpc(clientNetworkObjectID, seatIndex, clientID, NetworkObjectId, true);
                }
                else
                {
                    ReceiveSeatUpdateServerRpc(clientNetworkObjectID, seatIndex, clientID, NetworkObjectId, false);
                }
            }
        }
        /// <summary>
        /// The server applies the update and rebroadcasts it. Peers therefore receive it through
        /// ReceiveSeatUpdateClientRpc, never directly from the client that requested it.
        /// </summary>
        [Rpc(SendTo.Server)]
        public void ReceiveSeatUpdateServerRpc(ulong clientNetworkObjectID, int seatIndex, ulong clientID, ulong vehicleID, bool onJoin)
        {
            ReceiveSeatUpdateInternal(clientNetworkObjectID, seatIndex, clientID, vehicleID, onJoin);
            ReceiveSeatUpdateClientRpc(clientNetworkObjectID, seatIndex, clientID, vehicleID, onJoin);
        }
        [Rpc(SendTo.Everyone)]
        private void ReceiveSeatUpdateClientRpc(ulong clientNetworkObjectID, int seatIndex, ulong clientID, ulong vehicleID, bool onJoin)
        {
            ReceiveSeatUpdateInternal(clientNetworkObjectID, seatIndex, clientID, vehicleID, onJoin);
        }
        /// <summary>
        /// Every peer runs this. It ignores updates addressed to another vehicle id, writes the
        /// seat's ClientID and object id, shows or hides the character's skinned meshes, points the
        /// Board at the seat and sets up its IK. The server also handles parenting and teleporting.
        /// Unlike IsSeatEmptyInternal, seatIndex is used here without any range remapping.
        /// </summary>
        public void ReceiveSeatUpdateInternal(ulong clientNetworkObjectID, int seatIndex, ulong clientID, ulong vehicleID, bool onJoin)
        {
            Debug.Log(string.Format("ReceiveSeatUpdateInternal for {0} in seat {1}, clientID is {2}", clientNetworkObjectID, seatIndex, clientID));

            if (vehicleID != NetworkObjectId)
                return;
            //Same fix as the for the weird mass-reset issue that occurs on ClientRPC only.

            if (m_RCC)
            {
                var wheelColliders = m_RCC.AllWheelColliders;
                if (wheelColliders != null && wheelColliders.Length > 0)
                {
                    for (int i = 0; i < wheelColliders.Length; i++)
                    {
                        if (wheelColliders[i] == null || wheelColliders[i].WheelCollider == null)
                            continue;

                        wheelColliders[i].WheelCollider.enabled = false;
                        wheelColliders[i].WheelCollider.enabled = true;

                        break;
                    }
                }
            }

            Seat seat = m_Seats[seatIndex];

            // The seat fields are written before the player lookup, so a missing player object
            // still leaves the seat marked as taken or free.
            seat.ClientID = clientID;
            seat.ClientNetworkObjectID = clientNetworkObjectID;

            // To vacate a seat the caller must pass the leaving player's object id, not
            // ulong.MaxValue. Otherwise this lookup fails and only the seat fields are cleared.
            NetworkObject clientObject = GetNetworkObject(clientNetworkObjectID);

            if (clientObject == null)
            {
                Debug.LogError($"<color=red>no player object found for {clientNetworkObjectID}</color>");
                return;
            }

            bool assigned = clientID != ulong.MaxValue;
            // Meshes are hidden only when someone is being seated in a seat with VisiblePlayer
            // off. Vacating always turns the meshes back on.
            bool shouldDisable = !seat.VisiblePlayer && assigned;

            var meshRenderers = clientObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var meshRenderer in meshRenderers)
                meshRenderer.enabled = !shouldDisable;

            // Assumes the player object carries a Board component, since the result is used
            // without a null check.
            var board = clientObject.GetComponent<Board>();

            board.CurrentSeatIndex = seatIndex;

            if (assigned)
                board.SeatLocation = seat.Transform;
            else
                board.SeatLocation = null;

            if (IsServer)
            {
                // With AutoObjectParentSync on, network parenting replicates the parent to the
                // other peers. Otherwise only the server's transform is reparented.
                if (board.NetworkObject && board.NetworkObject.AutoObjectParentSync)
                {
                    if (assigned)
                    {
                        board.NetworkObject.TrySetParent(m_Transform);
                    }
                    else
                    {
                        board.NetworkObject.TryRemoveParent();
                    }
                }
                else
                {
                    //Our player object doesn't have a NetworkObject component or 'AutoObjectParentSync' is disabled!
                    board.Transform.SetParent(assigned ? m_Transform : null);
                }

                if (assigned && seat.TeleportToSeat)
                {
                    // Lifts the character along the seat's up axis by its Board.OffsetY. For a
                    // seat at (0,1,0) with up (0,1,0) and an offset of 0.5, the character lands at
                    // (0,1.5,0) with the seat's rotation.
                    var position = seat.Transform.position + seat.Transform.up * board.OffsetY;
                    clientObject.transform.SetPositionAndRotation(position, seat.Transform.rotation);
                }
            }

            if (!assigned)
            {
                // When a seat is vacated, each of its weapons is registered with nulls so it is
                // detached from the leaving player.
                for (int i = 0; i < seat.ControllableVehicleWeapons.Count; i++)
                    seat.ControllableVehicleWeapons[i].Register(null, null);
            }

            board.SetupIK(assigned, seat);

            // The IKController components are switched off while the character sits and back on
            // when the seat is vacated. SetupIK on the line above receives the opposite assigned
            // flag.
            EnableDisableIKInternal(clientNetworkObjectID, !assigned);
        }

        public void TransmitTeamOwner(int teamNumber)
        {
            TransmitTeamOwnerInternal(teamNumber);
        }
        /// <summary>
        /// Every caller, the server included, routes through the server RPC. The server then
        /// applies the change and fans it out to the other peers.
        /// </summary>
        private void TransmitTeamOwnerInternal(int teamNumber)
        {
            if (!UseTeams)
                return;

            ReceiveTeamOwnerServerRpc(teamNumber);
        }
        /// <summary>
        /// Passing false for transmit stops SetTeamOwner from sending the change again, which would
        /// otherwise loop between server and clients.
        /// </summary>
        [Rpc(SendTo.Server)]
        private void ReceiveTeamOwnerServerRpc(int teamNumber)
        {
            SetTeamOwner(teamNumber, false);
            ReceiveTeamOwnerClientRpc(teamNumber);
        }
        /// <summary>
        /// NotServer leaves out the server, which already applied the change in
        /// ReceiveTeamOwnerServerRpc.
        /// </summary>
        [Rpc(SendTo.NotServer)]
        private void ReceiveTeamOwnerClientRpc(int teamNumber)
        {
            SetTeamOwner(teamNumber, false);
        }

        public void EnterOrExitVehicle(bool enter, Board boardAbility)
        {

        }
        /// <summary>
        /// The colliders listed in m_DisableColliders are switched off while the vehicle is enabled
        /// for a driver, and back on when it is released. Each entry must be non-null with a
        /// Collider on it, or GetComponent returns null and the assignment throws. With a car
        /// controller, enabling registers the player, hands control over (canControl on,
        /// externalControl off) and starts the engine. Disabling reverses each of these steps.
        /// </summary>
        public void EnableDisableVehicle(bool enable)
        {
            for (int i = 0; i < m_DisableColliders.Length; i++)
            {
                m_DisableColliders[i].GetComponent<Collider>().enabled = !enable;
            }
            if (m_RCC)
            {
                if (enable)
                    RCCP_Singleton<RCCP_SceneManager>.Instance.RegisterPlayer(m_RCC);
                else
                    RCCP_Singleton<RCCP_SceneManager>.Instance.DeRegisterPlayer();

                m_RCC.canControl = enable;
                m_RCC.externalControl = !enable;

                if (enable)
                    m_RCC.StartEngine();
                else
                    m_RCC.KillEngine();
            }
        }

        /// <summary>
        /// First swaps between the character camera and the shared vehicle camera according to
        /// enableRCCCam. It then handles the update mode and camera pivot on entry or exit, and
        /// finally picks the pivot for this seat. The exit path returns early, so the seat override
        /// camera and pivot logic below run only on entry or on a seat change.
        /// </summary>
        public void EnableDisableVehicleCam(int seatIndex, bool enable, bool enableRCCCam, bool isEntering, bool isExiting, CharacterController.Camera.CameraController cameraController)
        {
            if (cameraController == null)
                return;

            var seat = m_Seats[seatIndex];
            var vehicleCamera = seat.OverrideCamera;

            if (s_VehicleCamera != null)
            {
                if (enableRCCCam)
                {
                    if(s_CameraController != null)
                    {
                        s_CameraController.gameObject.SetActive(false);
                    }

                    // Auto-focus is saved and turned off while the vehicle camera is active. The
                    // else branch writes the saved value back.
                    cameraController.gameObject.SetActive(false);
                    s_VehicleCamera.gameObject.SetActive(true);
                    s_VehicleCamera.SetTarget(m_RCC);
                    s_AutoFocus = s_VehicleCamera.TPSAutoFocus;
                    s_VehicleCamera.TPSAutoFocus = false;
                }
                else
                {
                    if (s_CameraController != null)
                    {
                        s_CameraController.gameObject.SetActive(true);
                    }

                    s_VehicleCamera.gameObject.SetActive(false);
                    cameraController.gameObject.SetActive(true);
                    // Puts the character camera where the vehicle camera was, so the view does not
                    // jump on exit.
                    cameraController.transform.position = s_VehicleCamera.transform.position;
                    s_VehicleCamera.TPSAutoFocus = s_AutoFocus;
                    s_VehicleCamera.RemoveTarget();
                }
            }

            if (isExiting)
            {
                cameraController.CameraUpdateType = m_OriginalCameraUpdateType;

                if (m_ParentCamToVehicle)
                    cameraController.transform.SetParent(m_OriginalCameraPivot);

                // Clearing the saved pivot lets the next entry capture a fresh parent and pose.
                m_OriginalCameraPivot = null;

                if (vehicleCamera)
                {
                    cameraController.gameObject.SetActive(true);
                    vehicleCamera.gameObject.SetActive(false);
                }
                return;
            }
            else if (isEntering)
            {
                if (cameraController.CameraUpdateType != CharacterController.Camera.CameraController.UpdateType.FixedUpdate)
                    m_OriginalCameraUpdateType = cameraController.CameraUpdateType;

                cameraController.CameraUpdateType = CharacterController.Camera.CameraController.UpdateType.FixedUpdate;

                if (m_OriginalCameraPivot == null)
                {
                    m_OriginalCameraPivot = cameraController.transform.parent;
                    m_OriginalCameraPosition = cameraController.transform.localPosition;
                    m_OriginalCameraRotation = cameraController.transform.localRotation;
                }

                if (m_ParentCamToVehicle)
                    cameraController.Transform.SetParent(m_Transform);
            }

            if (vehicleCamera)
            {
                cameraController.gameObject.SetActive(!enable);
                vehicleCamera.gameObject.SetActive(enable);
            }

            // Because && binds tighter than ||, the test reads as (!enableRCCCam &&
            // UseCustomCameraPivot) || the seat has weapons. A seat with weapons therefore takes
            // this branch and switches to FixedUpdate even while the vehicle camera is in use.
            if (!enableRCCCam && seat.UseCustomCameraPivot || (seat.ControllableVehicleWeapons != null && seat.ControllableVehicleWeapons.Count > 0))
            {
                //If use custom camera pivot is enabled then parent the camera to it rather then the vehicle, this is useful for smooth turret follow etc.
                //So do the same if we can control a vehicle weapon
                cameraController.CameraUpdateType = CharacterController.Camera.CameraController.UpdateType.FixedUpdate;

                if (m_ParentCamToVehicle)
                    cameraController.transform.SetParent(seat.CameraPivot);
            }
            else if (!enableRCCCam && m_OriginalCameraPivot != null)
            {
                cameraController.CameraUpdateType = CharacterController.Camera.CameraController.UpdateType.FixedUpdate;

                if (m_ParentCamToVehicle)
                    cameraController.transform.SetParent(m_Transform);
            }
        }

        /// <summary>
        /// Runs only on the server and does nothing for seats that teleport the character. The side
        /// comes from the Board's IsOnLeft. The server raises OpenCloseDoorEvent here, while the
        /// check inside OpenCloseDoorInternal keeps it from being raised again there, so each peer
        /// raises it once.
        /// </summary>
        public virtual void OpenCloseDoor(Board board, int seatIndex)
        {
            if (!IsServer)
                return;

            if (m_Seats[seatIndex].TeleportToSeat)
                return;

            // Toggled on the server only. Each call flips the state, so two calls in a row open
            // the door and then close it.
            m_OpenedDoor = !m_OpenedDoor;

            bool isOnLeft = board.IsOnLeft;

            OpenCloseDoorInternal(isOnLeft);

            if (m_ServerInvokesOpenCloseDoorEvent)
                OpenCloseDoorEvent?.Invoke(isOnLeft);

            OpenCloseDoorClientRpc(isOnLeft);
        }
        [Rpc(SendTo.Everyone)]
        private void OpenCloseDoorClientRpc(bool isOnLeft)
        {
            OpenCloseDoorInternal(isOnLeft);
        }

        /// <summary>
        /// The side bool is set before the trigger fires on the vehicle animator and on each
        /// non-null extra animator. A transition triggered this way can read which door to animate.
        /// </summary>
        private void OpenCloseDoorInternal(bool isOnLeft)
        {
            if (m_VehicleAnimator)
            {
                m_VehicleAnimator.SetBool(s_OpenCloseDoorBool, isOnLeft);
                m_VehicleAnimator.SetTrigger(s_OpenCloseDoorParameter);
            }

            if(m_ExtraAnimators != null && m_ExtraAnimators.Length > 0)
            {
                for (int i = 0; i < m_ExtraAnimators.Length; i++)
                {
                    if(m_ExtraAnimators[i] != null)
                    {
                        m_ExtraAnimators[i].SetBool(s_OpenCloseDoorBool, isOnLeft);
                        m_ExtraAnimators[i].SetTrigger(s_OpenCloseDoorParameter);
                    }
                }
            }

            if (m_ClientInvokesOpenCloseDoorEvent)
                OpenCloseDoorEvent?.Invoke(isOnLeft);
        }

        /// <summary>
        /// Adds the id locally, raises the event, and then replicates. The Contains check in
        /// AddPlayerToListInternal makes the replicated add harmless on the peer that has already
        /// added the id.
        /// </summary>
        public void TryAddPlayerToList(ulong clientID)
        {
            if (m_NetworkedPlayersInVehicle.Contains(clientID))
                return;

            m_NetworkedPlayersInVehicle.Add(clientID);
            TryAddPlayerToListEvent?.Invoke(clientID);

            TransmitAddPlayerToList(clientID);
        }
        /// <summary>
        /// The server broadcasts the removal to every peer, while a client asks the server, which
        /// removes the id and broadcasts it.
        /// </summary>
        private void TransmitRemovePlayerFromList(ulong clientId)
        {
            if (IsServer)
            {
                RemovePlayerFromListClientRpc(clientId);
            }
            else
            {
                RemovePlayerFromListServerRpc(clientId);
            }
        }
        /// <summary>
        /// When the server's list does not hold the id, it returns without broadcasting, so the
        /// other peers keep their copies.
        /// </summary>
        [Rpc(SendTo.Server, RequireOwnership = false)]
        public void RemovePlayerFromListServerRpc(ulong clientId)
        {
            if (!m_NetworkedPlayersInVehicle.Contains(clientId))
                return;

            m_NetworkedPlayersInVehicle.Remove(clientId);

            RemovePlayerFromListClientRpc(clientId);
        }
        [Rpc(SendTo.Everyone)]
        public void RemovePlayerFromListClientRpc(ulong clientId)
        {
            if (!m_NetworkedPlayersInVehicle.Contains(clientId))
                return;

            m_NetworkedPlayersInVehicle.Remove(clientId);
        }
        private void TransmitAddPlayerToList(ulong clientId)
        {
            if (IsServer)
            {
                AddPlayerToListInternal(clientId);
                AddPlayerToListClientRpc(clientId);
            }
            else
            {
                TransmitAddPlayerToListServerRpc(clientId);
            }
        }
        private void AddPlayerToListInternal(ulong clientId)
        {
            if (!m_NetworkedPlayersInVehicle.Contains(clientId))
                m_NetworkedPlayersInVehicle.Add(clientId);
        }
        [Rpc(SendTo.Server, RequireOwnership = false)]
        private void TransmitAddPlayerToListServerRpc(ulong clientId)
        {
            AddPlayerToListInternal(clientId);
            AddPlayerToListClientRpc(clientId);
        }
        [Rpc(SendTo.Everyone)]
        public void AddPlayerToListClientRpc(ulong clientId)
        {
            AddPlayerToListInternal(clientId);
        }
        /// <summary>
        /// A character without a NetworkObject is ignored. The server sends straight to Everyone,
        /// so it applies the change through the RPC as well. Note that the two RPCs take their
        /// arguments in different orders: (enable, id) and (id, enable).
        /// </summary>
        public void TransmitEnableDisableIK(GameObject character, bool enable)
        {
            if (IsServer)
            {
                if (character.TryGetComponent<NetworkObject>(out var characterNetworkObject))
                    EnableDisableIKClientRpc(enable, characterNetworkObject.NetworkObjectId);
            }
            else
            {
                if (character.TryGetComponent<NetworkObject>(out var characterNetworkObject))
                    TransmitEnableDisableIKServerRpc(characterNetworkObject.NetworkObjectId, enable);
            }
        }
        /// <summary>
        /// The true argument makes GetComponentsInChildren include inactive IKController
        /// components.
        /// </summary>
        private void EnableDisableIKInternal(ulong clientNetworkObjectID, bool enable)
        {
            var clientObject = GetNetworkObject(clientNetworkObjectID);
            if (clientObject != null)
            {
                var ik = clientObject.GetComponentsInChildren<Character.IKController>(true);
                foreach (var eik in ik)
                    eik.enabled = enable;
            }
        }
        [Rpc(SendTo.Server, RequireOwnership = false)]
        public void TransmitEnableDisableIKServerRpc(ulong clientNetworkObjectID, bool enable)
        {
            EnableDisableIKInternal(clientNetworkObjectID, enable);
            EnableDisableIKClientRpc(enable, clientNetworkObjectID);
        }
        [Rpc(SendTo.Everyone)]
        private void EnableDisableIKClientRpc(bool enable, ulong clientNetworkObjectID)
        {
            EnableDisableIKInternal(clientNetworkObjectID, enable);
        }

        /// <summary>
        /// Removes the id locally and raises the event before replicating. When the caller is the
        /// server, the broadcast repeats the removal on every peer, and the Contains checks make
        /// that repeat harmless.
        /// </summary>
        public void TryRemovePlayerFromList(ulong clientID)
        {
            if (!m_NetworkedPlayersInVehicle.Contains(clientID))
                return;

            m_NetworkedPlayersInVehicle.Remove(clientID);
            TryRemovePlayerFromListEvent?.Invoke(clientID);

            TransmitRemovePlayerFromList(clientID);
        }
        /// <summary>
        /// Setting the current team again changes nothing and raises nothing, which also ends any
        /// echo of a transmitted change.
        /// </summary>
        public void SetTeamOwner(int teamNumber, bool transmit)
        {
            if (!UseTeams)
                return;

            if (m_TeamID != teamNumber)
            {
                m_TeamID = teamNumber;
                SetTeamOwnerEvent?.Invoke(teamNumber, transmit);

                if (transmit)
                    TransmitTeamOwnerInternal(teamNumber);
            }
        }

        /// <summary>
        /// Handles the "Die" signal on each peer that receives it. It finds every
        /// UnityEngine.CharacterController under the vehicle, which covers occupants parented by
        /// ReceiveSeatUpdateInternal. Each is unparented, its Board ability is stopped, and it may
        /// be killed. The method then spawns the death prefabs and finally hides the vehicle or
        /// remote object.
        /// </summary>
        public void EjectPlayers(GameObject attacker)
        {
            var characterControllers = GetComponentsInChildren<UnityEngine.CharacterController>();
            if (characterControllers.Length > 0)
            {
                Debug.Log("Ejecting players, attacker was: " + (attacker ? attacker.name : "FUBAR"));

                for (int i = 0; i < characterControllers.Length; i++)
                {
                    characterControllers[i].transform.SetParent(null);
                    // Assumes each character controller found carries a Board component.
                    characterControllers[i].GetComponent<Board>().AbilityStopped(true);

                    if (m_InstaKillPlayersOnDeath)
                    {
                        var character = characterControllers[i].gameObject.GetComponent<IDamageableObject>();
                        if (character != null)
                        {
                            // Invincibility is cleared first, so infinite damage kills the
                            // occupant whatever its current state.
                            character.Invincible = false;

                            if (attacker != null)
                                character.Damage(float.PositiveInfinity, attacker);
                            else
                                character.Damage(float.PositiveInfinity);
                        }
                    }
                }
            }

            if (m_DeathPrefabs != null && m_DeathPrefabs.Length > 0)
            {
                for (int i = 0; i < m_DeathPrefabs.Length; i++)
                {
                    // Object.Instantiate creates the prefab only on the peer that runs this
                    // method. Nothing here spawns it on the network.
                    var newObject = Instantiate(m_DeathPrefabs[i], m_RemoteControlledObject ? m_RemoteControlledObject.transform.position : m_Transform.position, m_RemoteControlledObject ? m_RemoteControlledObject.transform.rotation : m_Transform.rotation);

                    if (m_RigidBody != null)
                    {
                        if (m_RigidBody.linearVelocity.magnitude > 0f)
                        {
                            var rigidbodies = newObject.GetComponentsInChildren<Rigidbody>();
                            if (rigidbodies != null && rigidbodies.Length > 0)
                            {
                                for (int x = 0; x < rigidbodies.Length; x++)
                                {
                                    // Each rigidbody in the debris gains the vehicle's velocity
                                    // divided by its own mass. For example, a vehicle moving at
                                    // (10,0,0) gives a piece of mass 2 an extra (5,0,0), and a
                                    // piece of mass 0.5 an extra (20,0,0). Angular velocity is
                                    // scaled the same way.
                                    rigidbodies[x].linearVelocity += m_RigidBody.linearVelocity / rigidbodies[x].mass;
                                    rigidbodies[x].angularVelocity += m_RigidBody.angularVelocity / rigidbodies[x].mass;
                                }
                            }
                        }
                    }
                }
            }

            if (m_DisableOnDeath)
            {
                if (m_RemoteControlledObject)
                    m_RemoteControlledObject.SetActive(false);
                else
                    m_GameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Calls Physics.IgnoreCollision for every pair of a vehicle collider from Awake and a
        /// character collider, inactive ones included. For example, 12 vehicle colliders and 3
        /// character colliders make 36 calls. Passing !enable means disabling collision sets ignore
        /// to true. The CharacterController's detectCollisions flag is set to match.
        /// </summary>
        public void EnablePlayerCollision(GameObject character, bool enable, bool transmit)
        {
            if (character == null)
                return;

            Collider[] cols = character.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < m_AllColliders.Length; i++)
            {
                if (m_AllColliders[i] != null)
                {
                    for (int j = 0; j < cols.Length; j++)
                    {
                        Physics.IgnoreCollision(m_AllColliders[i], cols[j], !enable);
                    }
                }
            }

            if (character.TryGetComponent<UnityEngine.CharacterController>(out var characterController))
                characterController.detectCollisions = enable;

            EnablePlayerCollisonEvent?.Invoke(character, enable, transmit);

            // On the server, the change is applied through EnableDisableCollisionsInternal and
            // then broadcast, and the method returns before the debug log. A client instead sends
            // the change to the server. A character without a Board returns at that point without
            // being replicated.
            if (transmit)
            {
                if (!character.TryGetComponent<Board>(out var boardAbility))
                    return;

                if (IsServer)
                {
                    EnableDisableCollisionsInternal(boardAbility.NetworkObject.NetworkObjectId, enable);
                    EnableDisableCollisionsClientRpc(boardAbility.NetworkObject.NetworkObjectId, enable);
                    return;
                }
                else
                {
                    TransmitEnableDisableCollisionsServerRpc(boardAbility.NetworkObject.NetworkObjectId, enable);
                }
            }

            OnScreenDebug.Log("Player collision enabled: " + enable);
        }
        [Rpc(SendTo.Server, RequireOwnership = false)]
        private void TransmitEnableDisableCollisionsServerRpc(ulong playerNetworkObjectId, bool enable)
        {
            EnableDisableCollisionsInternal(playerNetworkObjectId, enable);
            EnableDisableCollisionsClientRpc(playerNetworkObjectId, enable);
        }
        /// <summary>
        /// Calls EnablePlayerCollision with transmit set to false, so a replicated change never
        /// sends itself again.
        /// </summary>
        private void EnableDisableCollisionsInternal(ulong playerNetworkObjectId, bool enable)
        {
            var playerNetworkObject = GetNetworkObject(playerNetworkObjectId);
            if (playerNetworkObject == null)
                return;

            EnablePlayerCollision(playerNetworkObject.gameObject, enable, false);
        }
        [Rpc(SendTo.Everyone)]
        private void EnableDisableCollisionsClientRpc(ulong playerNetworkObjectId, bool enable)
        {
            EnableDisableCollisionsInternal(playerNetworkObjectId, enable);
        }
        /// <summary>
        /// This path only broadcasts the door animation. It skips the seat check and the
        /// m_OpenedDoor toggle, and the server does not raise OpenCloseDoorEvent for it, because
        /// the check inside OpenCloseDoorInternal is off on the server.
        /// </summary>
        [Rpc(SendTo.Server, RequireOwnership = false)]
        private void RequestOpenCloseDoorServerRpc(bool isOnLeft)
        {
            OpenCloseDoorClientRpc(isOnLeft);
        }

        private void OnCollisionEnter(Collision other)
        {          
            bool killCharacter = other.transform.root.GetComponent<UnityEngine.CharacterController>() != null;
        }
        private void OnCollisionExit(Collision other)
        {
            var character = other.transform.root.GetComponent<UnityEngine.CharacterController>();
        }
    }
}
