/*
 * Wraps one InputSystem_Actions instance that Awake creates and OnEnable and OnDisable switch on
 * and off with the component, so Awake must run before any property is read. Each property polls
 * its action at the moment it is read and stores nothing. Move, Look, Aim, Sprint and Crouch
 * report the current value or held state, while the rest report only the frame of the press.
 */
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Character
{
    /// <summary>
    /// The player's input, read from the project's InputSystem_Actions.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        private InputSystem_Actions m_Actions;

        /// <summary>
        /// The actions this input reads; the device behind them presses these.
        /// </summary>
        public InputSystem_Actions Actions { get => m_Actions; }

        /// <summary>
        /// Read fresh on every access, so two reads in one frame can differ if the device changes
        /// between them.
        /// </summary>
        public Vector2 Move { get => m_Actions.Player.Move.ReadValue<Vector2>(); }
        public Vector2 Look { get => m_Actions.Player.Look.ReadValue<Vector2>(); }
        public bool Aim { get => m_Actions.Player.Aim.IsPressed(); }
        public bool Sprint { get => m_Actions.Player.Sprint.IsPressed(); }
        public bool Crouch { get => m_Actions.Player.Crouch.IsPressed(); }
        public bool Reload { get => m_Actions.Player.Reload.WasPressedThisFrame(); }
        public bool Interact { get => m_Actions.Player.Interact.WasPressedThisFrame(); }
        public bool EquipNextItem { get => m_Actions.Player.Next.WasPressedThisFrame(); }
        public bool EquipPreviousItem { get => m_Actions.Player.Previous.WasPressedThisFrame(); }
        /// <summary>
        /// EquipItem0 to EquipItem9 each read the Item action at the same index, 0 through 9.
        /// </summary>
        public bool EquipItem0 { get => EquipItem(0); }
        public bool EquipItem1 { get => EquipItem(1); }
        public bool EquipItem2 { get => EquipItem(2); }
        public bool EquipItem3 { get => EquipItem(3); }
        public bool EquipItem4 { get => EquipItem(4); }
        public bool EquipItem5 { get => EquipItem(5); }
        public bool EquipItem6 { get => EquipItem(6); }
        public bool EquipItem7 { get => EquipItem(7); }
        public bool EquipItem8 { get => EquipItem(8); }
        public bool EquipItem9 { get => EquipItem(9); }

        private void Awake()
        {
            // Created here rather than in OnEnable, because Awake runs first and the actions must
            // exist before they are enabled.
            m_Actions = new InputSystem_Actions();
        }

        private void OnEnable()
        {
            m_Actions.Enable();
        }

        private void OnDisable()
        {
            m_Actions.Disable();
        }

        /// <summary>
        /// Auto fire keeps firing while the button is held; otherwise only the frame it is pressed fires.
        /// </summary>
        public bool Fire(bool autoFire)
        {
            return autoFire ? m_Actions.Player.Attack.IsPressed() : m_Actions.Player.Attack.WasPressedThisFrame();
        }

        private bool EquipItem(int number)
        {
            return m_Actions.Player.Item[number].WasPressedThisFrame();
        }
    }
}
