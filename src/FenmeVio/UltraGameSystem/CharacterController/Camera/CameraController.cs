/*
 * Moves a third-person camera around whichever character the "CharacterAttached" signal names, in
 * the update loop that CameraUpdateType picks. Awake registers for that signal and OnDestroy
 * removes the registration. The attached character supplies the look input, which builds up into
 * yaw and pitch. ApplyShake stores a punch and a start time, and a fading cosine of that punch is
 * laid over the computed pose until the duration runs out.
 */
using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Character;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.CharacterController.Camera
{
    /// <summary>
    /// Third-person camera: orbits the attached character with its look input, in the update loop
    /// CameraUpdateType names, with recoil shake added on top.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        public enum UpdateType
        {
            Update,
            LateUpdate,
            FixedUpdate
        }

        [Tooltip("The update loop the camera moves in.")]
        [SerializeField] protected UpdateType m_UpdateType = UpdateType.LateUpdate;
        [Tooltip("The camera's offset from the character, in the camera's yaw frame.")]
        [SerializeField] protected Vector3 m_Offset = new Vector3(0.5f, 1.8f, -3.5f);
        [Tooltip("Degrees turned per unit of look input.")]
        [SerializeField] protected float m_LookSensitivity = 1f;
        [Tooltip("The lowest pitch in degrees (negative looks up).")]
        [SerializeField] protected float m_MinPitch = -60f;
        [Tooltip("The highest pitch in degrees (positive looks down).")]
        [SerializeField] protected float m_MaxPitch = 70f;

        private Transform m_Transform;
        private Transform m_Character;
        private PlayerInput m_PlayerInput;
        private float m_Yaw;
        private float m_Pitch;

        private Vector3 m_ShakePosition;
        private Vector3 m_ShakeRotation;
        private float m_ShakeDuration;
        private float m_ShakeFrequency;
        /// <summary>
        /// Starting at negative infinity makes the elapsed time infinite, so no shake plays until
        /// ApplyShake is called.
        /// </summary>
        private float m_ShakeStartTime = float.NegativeInfinity;

        public UpdateType CameraUpdateType { get => m_UpdateType; set => m_UpdateType = value; }
        public Transform Transform { get => m_Transform; }

        private void Awake()
        {
            m_Transform = transform;
            SignalDispatcher.RegisterSignal<GameObject>("CharacterAttached", OnCharacterAttached);
        }

        private void OnDestroy()
        {
            SignalDispatcher.UnregisterSignal<GameObject>("CharacterAttached", OnCharacterAttached);
        }

        private void OnCharacterAttached(GameObject character)
        {
            // A null or destroyed character clears both fields, and UpdateCamera then leaves the
            // camera where it is.
            m_Character = character ? character.transform : null;
            m_PlayerInput = character ? character.GetComponent<PlayerInput>() : null;
            if (m_Character)
            {
                // A newly attached character starts with the camera facing its heading and level.
                m_Yaw = m_Character.eulerAngles.y;
                m_Pitch = 0f;
            }
        }

        /// <summary>
        /// Shakes the camera by the punches (position in metres, rotation in degrees), oscillating at
        /// the frequency and fading out over the duration.
        /// </summary>
        public void ApplyShake(Vector3 positionPunch, Vector3 rotationPunch, float duration, float frequency)
        {
            m_ShakePosition = positionPunch;
            m_ShakeRotation = rotationPunch;
            m_ShakeDuration = duration;
            m_ShakeFrequency = frequency;
            m_ShakeStartTime = Time.time;
        }

        /// <summary>
        /// Each loop method checks CameraUpdateType, so the camera moves in exactly one of them per
        /// frame or physics step.
        /// </summary>
        private void Update()
        {
            if (m_UpdateType == UpdateType.Update)
            {
                UpdateCamera(Time.deltaTime);
            }
        }

        private void LateUpdate()
        {
            if (m_UpdateType == UpdateType.LateUpdate)
            {
                UpdateCamera(Time.deltaTime);
            }
        }

        private void FixedUpdate()
        {
            if (m_UpdateType == UpdateType.FixedUpdate)
            {
                UpdateCamera(Time.fixedDeltaTime);
            }
        }

        private void UpdateCamera(float deltaTime)
        {
            if (m_Character == null)
            {
                return;
            }

            if (m_PlayerInput != null)
            {
                // Pitch subtracts look.y, so positive vertical input looks up. For example, pitch
                // 65 with look.y of -10 gives 75, which the default limits clamp to 70.
                Vector2 look = m_PlayerInput.Look * m_LookSensitivity;
                m_Yaw += look.x;
                m_Pitch = Mathf.Clamp(m_Pitch - look.y, m_MinPitch, m_MaxPitch);
            }

            Quaternion yaw = Quaternion.Euler(0f, m_Yaw, 0f);
            Quaternion rotation = Quaternion.Euler(m_Pitch, m_Yaw, 0f);
            // The offset turns with yaw only, so pitching tilts the view without swinging the
            // camera up or down. At yaw 90 the default offset (0.5, 1.8, -3.5) becomes (-3.5, 1.8,
            // -0.5).
            Vector3 position = m_Character.position + yaw * m_Offset;

            float elapsed = Time.time - m_ShakeStartTime;
            if (elapsed < m_ShakeDuration)
            {
                // The cosine swings the punch back and forth while the linear factor fades it to
                // zero by the end. With frequency 10, duration 0.5 and elapsed 0.25, cos(5π) is -1
                // and the fade is 0.5, so wave is -0.5.
                float wave = Mathf.Cos(elapsed * m_ShakeFrequency * 2f * Mathf.PI) * (1f - elapsed / m_ShakeDuration);
                // The position punch is rotated by the camera's pitched rotation, so it moves in
                // the camera's own frame.
                position += rotation * (m_ShakePosition * wave);
                rotation = rotation * Quaternion.Euler(m_ShakeRotation * wave);
            }

            m_Transform.position = position;
            m_Transform.rotation = rotation;
        }
    }
}
