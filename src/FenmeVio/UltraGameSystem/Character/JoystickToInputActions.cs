using UnityEngine;
using UnityEngine.InputSystem;

namespace FenmeVio.UltraGameSystem.Character
{
    /// <summary>
    /// The drag position must be in the same space as the background's anchoredPosition, because
    /// the offset is measured from it.
    /// </summary>
    public class JoystickToInputActions : MonoBehaviour
    {
        [SerializeField]
        private RectTransform background;     // Joystick background
        [SerializeField]
        private RectTransform handle;         // Joystick handle

        [SerializeField]
        private float maxRange = 100f;
        private Vector2 joystickStartPosition;
        private Vector2 inputVector = Vector2.zero;

        private InputAction moveAction;     // New Input System action
        private InputSystem_Actions actions;

        private void Start()
        {

            // Captured once, so moving the background after Start leaves drag offsets measured
            // from the old centre.
            joystickStartPosition = background.anchoredPosition;
    
            // Create the input actions and take the Move action from them
            actions = new InputSystem_Actions();
            actions.Enable();
            moveAction = actions.Player.Move;
        }

        private void OnDestroy()
        {
            // The null check covers destruction before Start has run.
            actions?.Disable();
        }

        // This is triggered when the player drags the joystick handle
        public void OnDrag(Vector2 position)
        {
            Vector2 direction = position - joystickStartPosition;
            // Scales the offset into a unit-length input. With maxRange 100, a drag of (50,0)
            // gives (0.5,0), and (300,0) is capped to (1,0).
            inputVector = (direction.magnitude > maxRange) ? direction.normalized : direction / maxRange;

            // Update handle position
            handle.anchoredPosition = inputVector * maxRange;

            // Send input to Unity's InputAction
            UpdateMoveAction(inputVector);
        }

        // This is triggered when the player stops dragging the joystick handle
        public void OnPointerUp()
        {
            inputVector = Vector2.zero;
            handle.anchoredPosition = Vector2.zero;
            UpdateMoveAction(Vector2.zero);
        }

        // Disables the Move action and subscribes a handler to its performed event, once
        private void UpdateMoveAction(Vector2 joystickInput)
        {
            // After the first call disables the action, this check fails, so later calls do
            // nothing.
            if (moveAction != null && moveAction.enabled)
            {
                moveAction.Disable();
                moveAction.performed += ctx =>
                {
                    // Compare the action's value with the joystick input
                    var value = ctx.ReadValue<Vector2>();
                    value.Equals(inputVector);
                };
            
            }
        }
    }
}
