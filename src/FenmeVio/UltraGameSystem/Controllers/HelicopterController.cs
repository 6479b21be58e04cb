using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Addons.UltraSeatingController;
using FenmeVio.UltraGameSystem.Character;
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Controllers
{
    /// <summary>
    /// Flies the helicopter's Rigidbody from its pilot's input (seat 0: sprint and crouch raise and lower the
    /// throttle, move pitches and turns) and the copilot's gun (seat 1: look aims, fire shoots), and tells a
    /// character taking or leaving a seat to show or hide the helicopter HUD.
    /// </summary>
    public class HelicopterController : NetworkBehaviour
    {
        [Tooltip("Throttle change per second while the pilot raises or lowers it.")]
        [SerializeField] protected float m_ThrottleRate = 0.5f;
        [Tooltip("How fast the engine follows the throttle, per second.")]
        [SerializeField] protected float m_ThrottleSmoothing = 1f;
        [Tooltip("Lift acceleration at full throttle (m/s²).")]
        [SerializeField] protected float m_MaxLift = 15f;
        [Tooltip("Air drag: acceleration against the velocity, per m/s.")]
        [SerializeField] protected float m_Drag = 0.5f;
        [Tooltip("The largest pitch in degrees, reached at full forward or back input.")]
        [SerializeField] protected float m_MaxPitch = 20f;
        [Tooltip("The largest bank in degrees, reached at full turn input.")]
        [SerializeField] protected float m_MaxRoll = 20f;
        [Tooltip("Degrees per second the attitude turns toward the pilot's input.")]
        [SerializeField] protected float m_AttitudeSpeed = 40f;
        [Tooltip("Degrees per second turned at full turn input.")]
        [SerializeField] protected float m_YawSpeed = 45f;
        [Tooltip("The engine velocity at full throttle, as shown on the HUD.")]
        [SerializeField] protected float m_MaxEngineVelocity = 10f;
        [Tooltip("The climb rate (m/s) at the top of the HUD's vertical speed indicator.")]
        [SerializeField] protected float m_MaxRateOfClimb = 10f;
        [Tooltip("The descent rate (m/s) at the bottom of the HUD's vertical speed indicator.")]
        [SerializeField] protected float m_MaxRateOfDescent = 10f;
        [Tooltip("The world height of sea level.")]
        [SerializeField] protected float m_SeaLevel = 0f;
        [Tooltip("The layers the radar altimeter sees.")]
        [SerializeField] protected LayerMask m_GroundLayers = 1;
        [Tooltip("Shown altitudes per metre (feet).")]
        [SerializeField] protected float m_AltitudeScale = 3.28084f;
        [Tooltip("Shown airspeed per m/s (knots).")]
        [SerializeField] protected float m_AirSpeedScale = 1.943844f;
        [Tooltip("The top of the altitude bar, in shown units.")]
        [SerializeField] protected float m_MaxAltitude = 1000f;
        [Tooltip("At or below this health percentage the engine gives no lift.")]
        [SerializeField] protected float m_ImmobilizedHealth = 25f;
        [Tooltip("The copilot's gun mount, turned by the copilot's look input.")]
        [SerializeField] protected Transform m_CoPilotWeapon = null;
        [Tooltip("How far in degrees the copilot's gun turns left or right.")]
        [SerializeField] protected float m_CoPilotWeaponYawLimit = 60f;
        [Tooltip("How far in degrees the copilot's gun turns up or down.")]
        [SerializeField] protected float m_CoPilotWeaponPitchLimit = 30f;
        [Tooltip("Offset of the HUD's copilot gun indicator (only y is used).")]
        [SerializeField] protected Vector2 m_CoPilotWeaponIndicatorOffset = Vector2.zero;

        private Transform m_Transform;
        private Rigidbody m_RigidBody;
        private BoardSource m_BoardSource;
        private Health m_Health;
        private float m_ThrottleInput;
        private float m_SmoothedThrottle;
        private float m_Pitch;
        private float m_Roll;
        private float m_Heading;
        private float m_TurnRate;
        private float m_CoPilotYaw;
        private float m_CoPilotPitch;
        private bool m_IsCoPilotFiring;

        /// <summary>
        /// Bank in degrees, right side down positive.
        /// </summary>
        public float Roll => m_Roll;
        /// <summary>
        /// Pitch in degrees, nose down positive.
        /// </summary>
        public float Pitch => m_Pitch;
        public float Heading => m_Heading;
        public float RateOfClimb => m_RigidBody.linearVelocity.y;
        public float MaxRateOfClimb => m_MaxRateOfClimb;
        public float MaxRateOfDescent => m_MaxRateOfDescent;
        public float CoPilotWeaponYaw => m_CoPilotYaw;
        public float CoPilotWeaponPitch => m_CoPilotPitch;
        public float CoPilotWeaponYawLimit => m_CoPilotWeaponYawLimit;
        public float CoPilotWeaponPitchLimit => m_CoPilotWeaponPitchLimit;
        public Vector2 CoPilotWeaponIndicatorOffset => m_CoPilotWeaponIndicatorOffset;
        public bool IsCoPilotFiring => m_IsCoPilotFiring;
        /// <summary>
        /// The sideways share of the airspeed in percent, to the right positive.
        /// </summary>
        public float SideSlip
        {
            get
            {
                Vector3 velocity = m_RigidBody.linearVelocity;
                return velocity.magnitude > 0.1f ? Vector3.Dot(velocity, m_Transform.right) / velocity.magnitude * 100f : 0f;
            }
        }
        /// <summary>
        /// The tail rotor's turn rate in degrees per second.
        /// </summary>
        public float YawTorque => m_TurnRate;
        public float EngineVelocity => Immobilized ? 0f : m_SmoothedThrottle * m_MaxEngineVelocity;
        public float SmoothedThrottleInput => m_SmoothedThrottle;
        public float LocalisedAltitudeAboveSeaLevel => (m_Transform.position.y - m_SeaLevel) * m_AltitudeScale;
        /// <summary>
        /// The height above the ground below, in shown units.
        /// </summary>
        public float LocalisedRadarAltitude => Physics.Raycast(m_Transform.position, Vector3.down, out var hit, float.PositiveInfinity, m_GroundLayers)
            ? hit.distance * m_AltitudeScale : LocalisedAltitudeAboveSeaLevel;
        public float LocalisedAirSpeed => m_RigidBody.linearVelocity.magnitude * m_AirSpeedScale;
        public float MaxAltitude => m_MaxAltitude;
        /// <summary>
        /// Health in percent of its maximum.
        /// </summary>
        public float HealthValue => m_Health != null ? m_Health.Value / m_Health.MaxValue * 100f : 100f;
        public bool Immobilized => HealthValue <= m_ImmobilizedHealth;

        private void Awake()
        {
            m_Transform = transform;
            m_RigidBody = GetComponent<Rigidbody>();
            m_Health = GetComponent<Health>();
            m_Heading = m_Transform.eulerAngles.y;
            m_BoardSource = GetComponent<BoardSource>();
            m_BoardSource.SetSeatEvent += OnSetSeat;
        }

        /// <summary>
        /// A character takes or leaves a seat: it is told to show or hide the HUD of the vehicle's UI id.
        /// </summary>
        private void OnSetSeat(SeatChangeData data)
        {
            NetworkObject character = GetNetworkObject(data.ClientNetworkObjectID);
            if (character != null)
            {
                SignalDispatcher.DispatchSignal(character.gameObject, "ShowHelicopterFullScreenUI", m_BoardSource.SeatMonitorUIID, data.ClientId != ulong.MaxValue, this);
            }
        }

        /// <summary>
        /// Can the pilot's weapon with that index fire?
        /// </summary>
        public bool CanPilotFire(int index)
        {
            return CanFire(0, index);
        }

        /// <summary>
        /// Can the copilot's weapon with that index fire?
        /// </summary>
        public bool CanCoPilotFire(int index)
        {
            return CanFire(1, index);
        }

        private bool CanFire(int seatIndex, int index)
        {
            var seats = m_BoardSource.GetSeats;
            return seatIndex < seats.Count && index < seats[seatIndex].ControllableVehicleWeapons.Count && seats[seatIndex].ControllableVehicleWeapons[index].CanUseItem();
        }

        /// <summary>
        /// The input of the character in that seat, or null while it is empty.
        /// </summary>
        private PlayerInput Occupant(int seatIndex)
        {
            var seats = m_BoardSource.GetSeats;
            if (seatIndex >= seats.Count || seats[seatIndex].ClientID == ulong.MaxValue)
            {
                return null;
            }
            NetworkObject character = GetNetworkObject(seats[seatIndex].ClientNetworkObjectID);
            return character != null ? character.GetComponent<PlayerInput>() : null;
        }

        private void FixedUpdate()
        {
            // The owner (the pilot's client, else the server) flies it; the others get its pose through the network.
            if (!IsOwner)
            {
                return;
            }

            float deltaTime = Time.fixedDeltaTime;
            PlayerInput pilot = Occupant(0);
            Vector2 move = pilot != null ? pilot.Move : Vector2.zero;
            m_ThrottleInput = pilot != null ? Mathf.Clamp01(m_ThrottleInput + ((pilot.Sprint ? 1f : 0f) - (pilot.Crouch ? 1f : 0f)) * m_ThrottleRate * deltaTime) : 0f;
            m_SmoothedThrottle = Mathf.MoveTowards(m_SmoothedThrottle, m_ThrottleInput, m_ThrottleSmoothing * deltaTime);

            m_TurnRate = move.x * m_YawSpeed;
            m_Heading = Mathf.Repeat(m_Heading + m_TurnRate * deltaTime, 360f);
            m_Pitch = Mathf.MoveTowards(m_Pitch, move.y * m_MaxPitch, m_AttitudeSpeed * deltaTime);
            m_Roll = Mathf.MoveTowards(m_Roll, move.x * m_MaxRoll, m_AttitudeSpeed * deltaTime);
            m_Transform.rotation = Quaternion.Euler(m_Pitch, m_Heading, -m_Roll);
            m_RigidBody.angularVelocity = Vector3.zero;

            // The rotor lifts along the helicopter's up, so pitching and banking move it over the ground.
            Vector3 lift = m_Transform.up * (EngineVelocity / m_MaxEngineVelocity * m_MaxLift);
            m_RigidBody.AddForce(lift - m_RigidBody.linearVelocity * m_Drag, ForceMode.Acceleration);

            PlayerInput copilot = Occupant(1);
            m_IsCoPilotFiring = copilot != null && copilot.Fire(true);
            if (copilot != null && m_CoPilotWeapon != null)
            {
                Vector2 look = copilot.Look;
                m_CoPilotYaw = Mathf.Clamp(m_CoPilotYaw + look.x, -m_CoPilotWeaponYawLimit, m_CoPilotWeaponYawLimit);
                m_CoPilotPitch = Mathf.Clamp(m_CoPilotPitch - look.y, -m_CoPilotWeaponPitchLimit, m_CoPilotWeaponPitchLimit);
                m_CoPilotWeapon.localRotation = Quaternion.Euler(m_CoPilotPitch, m_CoPilotYaw, 0f);
            }
        }
    }
}
