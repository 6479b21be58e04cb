using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Addons.GameModes.Master;
using FenmeVio.UltraGameSystem.CharacterController.Camera;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Character
{
    /// <summary>
    /// The player character: its owner moves it through the CharacterController from its input,
    /// relative to the camera, and keeps the look point where the camera points.
    /// </summary>
    [RequireComponent(typeof(UnityEngine.CharacterController))]
    public class CharacterLocomotion : NetworkBehaviour, ICharacterLocomotion
    {
        [Tooltip("How input moves and turns the character: adventure, combat or tank control.")]
        [SerializeField] protected ICharacterLocomotion.MovementSyle m_MovementStyle = ICharacterLocomotion.MovementSyle.ThirdPersonAdventure;
        [Tooltip("Turn to the camera's heading while aiming?")]
        [SerializeField] protected bool m_FaceAimDirection = true;
        [Tooltip("Walking speed in metres per second.")]
        [SerializeField] protected float m_WalkSpeed = 3f;
        [Tooltip("The speed multiplier while sprinting.")]
        [SerializeField] protected float m_SprintMultiplier = 2f;
        [Tooltip("The speed multiplier while crouching.")]
        [SerializeField] protected float m_CrouchMultiplier = 0.5f;
        [Tooltip("Degrees per second.")]
        [SerializeField] protected float m_TurnSpeed = 540f;
        [Tooltip("Downward acceleration from gravity (m/s²).")]
        [SerializeField] protected float m_Gravity = 9.81f;
        [Tooltip("How far ahead of the camera the look position lies.")]
        [SerializeField] protected float m_LookDistance = 50f;
        [Tooltip("How fast the smoothed look position follows the look position, per second.")]
        [SerializeField] protected float m_LookSmoothing = 10f;

        private GameObject m_GameObject;
        private Transform m_Transform;
        private UnityEngine.CharacterController m_CharacterController;
        private NetworkTransform m_NetworkTransform;
        private PlayerInput m_PlayerInput;
        private CameraController m_CameraController;
        private UnityEngine.Camera m_Camera;

        private bool m_Dead;
        private bool m_IsAiming;
        private Vector2 m_RawMoveInput;
        private Vector3 m_MoveDirection;
        private float m_VerticalSpeed;
        private bool m_IsSprinting;
        private bool m_IsCrouching;
        private Vector3 m_LookPosition;
        private Vector3 m_LookPositionSmoothed;

        public GameObject GameObject { get => m_GameObject; }
        public Transform Transform { get => m_Transform; }
        public PlayerInput PlayerInput { get => m_PlayerInput; }
        public CameraController CameraController { get => m_CameraController; }
        public UnityEngine.Camera Camera { get => m_Camera; }
        public bool Enabled { get => enabled; }
        /// <summary>
        /// Input moves the character unless it is dead or the master has frozen play.
        /// </summary>
        public bool AllowMovementInput { get => !m_Dead && (MPMaster.Instance == null || !MPMaster.Instance.IsFrozen); }
        /// <summary>
        /// Weapon input follows the same rule as movement input, so a dead or frozen character can
        /// neither move nor fire.
        /// </summary>
        public bool AllowWeaponInput { get => AllowMovementInput; }
        public bool IsAiming { get => m_IsAiming; set => m_IsAiming = value; }
        public bool Dead { get => m_Dead; }
        /// <summary>
        /// This is false when the object has no NetworkTransform.
        /// </summary>
        public bool IsServerAuthoritative { get => m_NetworkTransform != null && m_NetworkTransform.AuthorityMode == NetworkTransform.AuthorityModes.Server; }
        public Vector3 LookPosition { get => m_LookPosition; }
        public Vector3 LookPositionSmoothed { get => m_LookPositionSmoothed; }
        public Vector3 Up { get => m_Transform.up; }
        public Vector3 MoveDirection { get => m_MoveDirection; }
        /// <summary>
        /// This falls back to the character's own forward until a camera is found. Only the local
        /// player's character ever looks one up.
        /// </summary>
        public Vector3 CameraForward { get => m_CameraController != null ? m_CameraController.Transform.forward : m_Transform.forward; }
        public Vector2 RawMoveInput { get => m_RawMoveInput; }
        public bool IsGrounded { get => m_CharacterController.isGrounded; }
        public bool IsSprinting { get => m_IsSprinting; }
        public bool IsCrouching { get => m_IsCrouching; }
        public ICharacterLocomotion.MovementSyle GetMoveStyle { get => m_MovementStyle; }
        public bool FaceAimDirection { get => m_FaceAimDirection; }

        private void Awake()
        {
            m_GameObject = gameObject;
            m_Transform = transform;
            m_CharacterController = GetComponent<UnityEngine.CharacterController>();
            m_NetworkTransform = GetComponent<NetworkTransform>();
            m_PlayerInput = GetComponent<PlayerInput>();
            // The look points start straight ahead at LookDistance, so the smoothed point does not
            // sweep in from the world origin on the first frame.
            m_LookPosition = m_LookPositionSmoothed = m_Transform.position + m_Transform.forward * m_LookDistance;
            // The handler is registered on this object's own "Die" signal and removed in OnDestroy
            // with the same handler.
            SignalDispatcher.RegisterSignal<GameObject>(m_GameObject, "Die", OnDie);
        }

        public override void OnNetworkSpawn()
        {
            // The local player's character takes the scene's camera and announces itself.
            if (IsLocalPlayer)
            {
                // When the scene has no CameraController, both camera fields stay null and
                // movement and looking use the character's own heading.
                m_CameraController = FindFirstObjectByType<CameraController>();
                m_Camera = m_CameraController != null ? m_CameraController.GetComponentInChildren<UnityEngine.Camera>() : null;
                // CameraController listens for this signal to take this character as the one it
                // follows.
                SignalDispatcher.DispatchSignal("CharacterAttached", m_GameObject);
            }
        }

        public override void OnDestroy()
        {
            SignalDispatcher.UnregisterSignal<GameObject>(m_GameObject, "Die", OnDie);
            base.OnDestroy();
        }

        private void OnDie(GameObject attacker)
        {
            // Nothing here clears the flag, so once dead this instance keeps movement and weapon
            // input off.
            m_Dead = true;
        }

        private void Update()
        {
            // Only the owner moves its character; the others get its pose through the network.
            if (!IsOwner)
            {
                return;
            }

            float deltaTime = Time.deltaTime;
            // Input is zeroed rather than the update skipped, so gravity and turning still run
            // while dead or frozen.
            m_RawMoveInput = AllowMovementInput ? m_PlayerInput.Move : Vector2.zero;
            // Sprinting counts only with move input, so holding sprint while standing still does
            // not report sprinting.
            m_IsSprinting = AllowMovementInput && m_PlayerInput.Sprint && m_RawMoveInput != Vector2.zero;
            m_IsCrouching = AllowMovementInput && m_PlayerInput.Crouch;

            Vector3 cameraForward = CameraForward;
            // Movement stays on the ground plane. When the camera looks straight up or down, the
            // flattened vector is zero and the character's heading is used instead.
            cameraForward.y = 0f;
            cameraForward = cameraForward.sqrMagnitude > 0f ? cameraForward.normalized : m_Transform.forward;
            Vector3 move;
            if (m_MovementStyle == ICharacterLocomotion.MovementSyle.ThirdPersonTankControl)
            {
                // Tank control turns with sideways input and moves along the character's heading.
                m_Transform.rotation = Quaternion.AngleAxis(m_RawMoveInput.x * m_TurnSpeed * deltaTime, Vector3.up) * m_Transform.rotation;
                // Forward input moves along the heading just after this frame's turn.
                move = m_Transform.forward * m_RawMoveInput.y;
            }
            else
            {
                // Crossing up with the heading gives its right-hand side; for a heading of (0,0,1)
                // the result is (1,0,0).
                Vector3 cameraRight = Vector3.Cross(Vector3.up, cameraForward);
                // The clamp stops diagonal input (1,1), of length 1.41, from moving faster than
                // straight input.
                move = Vector3.ClampMagnitude(cameraRight * m_RawMoveInput.x + cameraForward * m_RawMoveInput.y, 1f);
                // Combat style, and aiming with aim-facing, keep the camera's heading; otherwise the
                // character turns toward where it walks.
                Vector3 facing = m_MovementStyle == ICharacterLocomotion.MovementSyle.ThirdPersonCombat || (m_IsAiming && m_FaceAimDirection) ? cameraForward : move;
                // With no input in adventure style the facing is zero. The check skips
                // LookRotation of a zero vector and keeps the current rotation.
                if (facing.sqrMagnitude > 0f)
                {
                    // The turn is capped at TurnSpeed × deltaTime degrees; 540°/s at 60 frames per
                    // second is 9° per frame.
                    m_Transform.rotation = Quaternion.RotateTowards(m_Transform.rotation, Quaternion.LookRotation(facing, Vector3.up), m_TurnSpeed * deltaTime);
                }
            }

            // The multipliers stack: sprinting while crouching gives 3 × 2 × 0.5 = 3 m/s.
            float speed = m_WalkSpeed * (m_IsSprinting ? m_SprintMultiplier : 1f) * (m_IsCrouching ? m_CrouchMultiplier : 1f);
            // Gravity pulls every frame, so a grounded character keeps pressing on the ground.
            m_VerticalSpeed = (m_CharacterController.isGrounded ? 0f : m_VerticalSpeed) - m_Gravity * deltaTime;
            m_CharacterController.Move((move * speed + Vector3.up * m_VerticalSpeed) * deltaTime);
            // MoveDirection reports the velocity with the vertical part dropped once the move
            // leaves the character grounded, so the constant downward press does not show.
            m_MoveDirection = move * speed + Vector3.up * (m_CharacterController.isGrounded ? 0f : m_VerticalSpeed);

            // The look point is taken after the character has moved and turned this frame.
            UpdateLookPosition(deltaTime);
        }

        private void UpdateLookPosition(float deltaTime)
        {
            Transform look = m_CameraController != null ? m_CameraController.Transform : m_Transform;
            m_LookPosition = look.position + look.forward * m_LookDistance;
            // Lerp moves MoveSmoothing × deltaTime of the remaining gap: 10 × 0.016 = 0.16 per
            // frame. Lerp clamps that to 1, so at frame times of 0.1 s or more it snaps.
            m_LookPositionSmoothed = Vector3.Lerp(m_LookPositionSmoothed, m_LookPosition, m_LookSmoothing * deltaTime);
        }
    }
}
