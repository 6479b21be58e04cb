using FenmeVio.UltraGameSystem.Character;
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Addons.UltraSeatingController
{
    /// <summary>
    /// The character's boarding ability: the interact input near a BoardSource takes a seat there, and
    /// again (or AbilityStopped) leaves it. While seated the character stays on its seat.
    /// </summary>
    public class Board : NetworkBehaviour
    {
        [Tooltip("How near a vehicle the character must be to board it.")]
        [SerializeField] protected float m_BoardDistance = 3f;
        [Tooltip("The character's height above its seat.")]
        [SerializeField] protected float m_OffsetY = 0f;
        [Tooltip("How far beside its seat the character steps out.")]
        [SerializeField] protected float m_ExitDistance = 1.5f;

        private Transform m_Transform;
        private PlayerInput m_PlayerInput;
        private CharacterLocomotion m_Locomotion;
        private IBoardSource m_BoardSource;
        private bool m_IsOnLeft;

        public int CurrentSeatIndex { get; set; } = -1;
        public Transform SeatLocation { get; set; }
        public Transform Transform => m_Transform;
        public float OffsetY => m_OffsetY;
        /// <summary>
        /// Is the character's seat, and so its door, on the vehicle's left side?
        /// </summary>
        public bool IsOnLeft => m_IsOnLeft;

        private void Awake()
        {
            m_Transform = transform;
            m_PlayerInput = GetComponent<PlayerInput>();
            m_Locomotion = GetComponent<CharacterLocomotion>();
        }

        private void Update()
        {
            if (!IsOwner || !m_PlayerInput.Interact)
            {
                return;
            }

            if (m_BoardSource != null)
            {
                Leave();
            }
            else
            {
                TryEnter();
            }
        }

        private void LateUpdate()
        {
            if (SeatLocation != null)
            {
                m_Transform.SetPositionAndRotation(SeatLocation.position + SeatLocation.up * m_OffsetY, SeatLocation.rotation);
            }
        }

        /// <summary>
        /// Ends the ability: a seated character leaves its vehicle.
        /// </summary>
        public void AbilityStopped(bool force)
        {
            if (m_BoardSource != null)
            {
                Leave();
            }
        }

        /// <summary>
        /// Sets the character up for the seat it takes or leaves: the seat's own components are on only while it sits there,
        /// and taking it gives the character the seat's weapons.
        /// </summary>
        public void SetupIK(bool assigned, Seat seat)
        {
            seat.HandleComponents(assigned);
            if (assigned)
            {
                foreach (var weapon in seat.ControllableVehicleWeapons)
                {
                    weapon.Register(gameObject, m_Locomotion.CameraController);
                }
            }
        }

        /// <summary>
        /// Takes a seat of the nearest vehicle in reach: the first empty one, or the closest when the vehicle asks so.
        /// </summary>
        private void TryEnter()
        {
            IBoardSource nearest = null;
            float nearestDistance = m_BoardDistance;
            foreach (IBoardSource source in FindObjectsByType<BoardSource>(FindObjectsSortMode.None))
            {
                float distance = Vector3.Distance(source.Transform.position, m_Transform.position);
                if (distance <= nearestDistance)
                {
                    nearest = source;
                    nearestDistance = distance;
                }
            }

            if (nearest == null)
            {
                return;
            }

            int seatIndex;
            if (!(nearest.ClosestSeatEntry ? nearest.GetEmptySeat(m_Transform.position, out seatIndex) : nearest.GetEmptySeat(out seatIndex)))
            {
                Debug.Log(nearest.GameObject.name + " has no seat free");
                return;
            }

            m_BoardSource = nearest;
            m_IsOnLeft = nearest.Transform.InverseTransformPoint(nearest.GetSeats[seatIndex].Transform.position).x < 0f;
            m_Locomotion.enabled = false;

            ulong clientId = OwnerClientId;
            bool driver = seatIndex == 0;
            if (driver)
            {
                nearest.TrySetDriverOwner(clientId);
            }
            nearest.SetSeatActive(new SeatChangeData { SeatIndex = seatIndex, ClientId = clientId, ClientNetworkObjectID = NetworkObjectId, Transmit = true });
            nearest.TryAddPlayerToList(clientId);
            nearest.EnablePlayerCollision(gameObject, false, true);
            if (driver)
            {
                nearest.EnableDisableVehicle(true);
            }
            nearest.EnableDisableVehicleCam(seatIndex, true, driver && nearest.GameObject.GetComponent<RCCP_CarController>() != null, true, false, m_Locomotion.CameraController);
            nearest.OpenCloseDoor(this, seatIndex);
        }

        /// <summary>
        /// Leaves the seat, undoing the boarding in reverse, and steps out through its door.
        /// </summary>
        private void Leave()
        {
            IBoardSource source = m_BoardSource;
            int seatIndex = CurrentSeatIndex;
            bool driver = seatIndex == 0;
            Transform seat = source.GetSeats[seatIndex].Transform;
            Vector3 exit = seat.position + seat.right * (m_IsOnLeft ? -m_ExitDistance : m_ExitDistance);

            source.OpenCloseDoor(this, seatIndex);
            source.EnableDisableVehicleCam(seatIndex, false, false, false, true, m_Locomotion.CameraController);
            if (driver)
            {
                source.EnableDisableVehicle(false);
            }
            source.EnablePlayerCollision(gameObject, true, true);
            source.TryRemovePlayerFromList(OwnerClientId);
            source.SetSeatActive(new SeatChangeData { SeatIndex = seatIndex, ClientId = ulong.MaxValue, ClientNetworkObjectID = NetworkObjectId, Transmit = true });
            if (driver)
            {
                source.TrySetDriverOwner(ulong.MaxValue);
            }

            m_BoardSource = null;
            m_Transform.SetPositionAndRotation(exit, Quaternion.Euler(0f, seat.eulerAngles.y, 0f));
            m_Locomotion.enabled = true;
        }
    }
}
