using System;
using System.Collections.Generic;
using FenmeVio.UltraGameSystem.Inventory.Items.Weapons;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Addons.UltraSeatingController
{
    /// <summary>
    /// One seat of a vehicle: where the character sits, who sits there, and what it controls.
    /// </summary>
    [Serializable]
    public class Seat
    {
        [Tooltip("Where the character sits.")]
        [SerializeField] protected Transform m_Transform = null;
        [Tooltip("Is the seated character's model shown?")]
        [SerializeField] protected bool m_VisiblePlayer = true;
        [Tooltip("Is the character put on the seat at once (no door animation)?")]
        [SerializeField] protected bool m_TeleportToSeat = false;
        [Tooltip("The vehicle weapons the seated character controls.")]
        [SerializeField] protected List<ShooterBase> m_ControllableVehicleWeapons = new List<ShooterBase>();
        [Tooltip("Components of the seat that are on only while it is occupied.")]
        [SerializeField] protected Behaviour[] m_Components = new Behaviour[0];
        [Tooltip("A camera used instead of the character's camera while seated.")]
        [SerializeField] protected UnityEngine.Camera m_OverrideCamera = null;
        [Tooltip("Use the camera pivot for the camera while seated (e.g. for smooth turret follow)?")]
        [SerializeField] protected bool m_UseCustomCameraPivot = false;
        [Tooltip("The camera's parent while seated, with a custom camera pivot or vehicle weapons.")]
        [SerializeField] protected Transform m_CameraPivot = null;

        public Transform Transform => m_Transform;
        public bool VisiblePlayer => m_VisiblePlayer;
        public bool TeleportToSeat => m_TeleportToSeat;
        public List<ShooterBase> ControllableVehicleWeapons => m_ControllableVehicleWeapons;
        public UnityEngine.Camera OverrideCamera => m_OverrideCamera;
        public bool UseCustomCameraPivot => m_UseCustomCameraPivot;
        public Transform CameraPivot => m_CameraPivot;

        /// <summary>
        /// The seated client, ulong.MaxValue while empty.
        /// </summary>
        public ulong ClientID { get; set; } = ulong.MaxValue;

        /// <summary>
        /// The seated character's network object, ulong.MaxValue while empty.
        /// </summary>
        public ulong ClientNetworkObjectID { get; set; } = ulong.MaxValue;

        /// <summary>
        /// Turns the seat's own components on or off.
        /// </summary>
        public void HandleComponents(bool enable)
        {
            for (int i = 0; i < m_Components.Length; i++)
            {
                m_Components[i].enabled = enable;
            }
        }
    }
}
