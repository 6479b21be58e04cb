// Stand-in for the Unity Input System's InputAction: the host is the device. Press/Release/SetValue
// set the action's state; the scripts read it (ReadValue, IsPressed, WasPressedThisFrame) and hear
// performed, while the action is enabled.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private object m_Value;
        private bool m_Pressed;
        private int m_PressedFrame = -1;

        /// <summary>The name only labels the action in the project's code; nothing reads it.</summary>
        public InputAction(string name)
        {
        }

        public bool enabled { get; private set; }

        public event Action<CallbackContext> performed;

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        /// <summary>Host: the control goes down (value 1); WasPressedThisFrame holds during the next
        /// frame run.</summary>
        public void Press()
        {
            SetValue(1f);
        }

        /// <summary>Host: the control goes up (value 0).</summary>
        public void Release()
        {
            SetValue(0f);
        }

        /// <summary>Host: the control's value; a non-default value counts as pressed.</summary>
        public void SetValue<T>(T value)
        {
            m_Value = value;
            bool pressed = !EqualityComparer<T>.Default.Equals(value, default);
            if (pressed && !m_Pressed)
            {
                m_PressedFrame = Time.frameCount;
            }
            m_Pressed = pressed;
            if (enabled && pressed)
            {
                performed?.Invoke(new CallbackContext(this));
            }
        }

        public T ReadValue<T>() where T : struct
        {
            return enabled && m_Value is T value ? value : default;
        }

        public bool IsPressed()
        {
            return enabled && m_Pressed;
        }

        public bool WasPressedThisFrame()
        {
            return enabled && m_PressedFrame == Time.frameCount;
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action)
            {
                this.action = action;
            }

            public InputAction action { get; }

            public T ReadValue<T>() where T : struct
            {
                return action.ReadValue<T>();
            }
        }
    }
}
