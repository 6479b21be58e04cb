/*
 * Holds the Player input actions as plain InputAction objects, one property per action. Enable and
 * Disable both walk the All list, which holds the ten named actions followed by the ten Item
 * actions, twenty in total.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

/// <summary>
/// The project's input actions, in the plain form of the generated class: one Player map.
/// </summary>
public class InputSystem_Actions
{
    /// <summary>
    /// Built once with the wrapper and getter-only, so every caller shares the same action objects
    /// and their enabled state.
    /// </summary>
    public PlayerActions Player { get; } = new PlayerActions();

    public void Enable()
    {
        // Only actions listed in All are switched on; an action added to PlayerActions but left
        // out of All would stay disabled.
        foreach (var action in Player.All)
        {
            action.Enable();
        }
    }

    public void Disable()
    {
        foreach (var action in Player.All)
        {
            action.Disable();
        }
    }

    public class PlayerActions
    {
        public InputAction Move { get; } = new InputAction("Move");
        public InputAction Look { get; } = new InputAction("Look");
        public InputAction Attack { get; } = new InputAction("Attack");
        public InputAction Aim { get; } = new InputAction("Aim");
        public InputAction Reload { get; } = new InputAction("Reload");
        public InputAction Interact { get; } = new InputAction("Interact");
        public InputAction Sprint { get; } = new InputAction("Sprint");
        public InputAction Crouch { get; } = new InputAction("Crouch");
        public InputAction Next { get; } = new InputAction("Next");
        public InputAction Previous { get; } = new InputAction("Previous");
        /// <summary>
        /// The number keys 0 to 9.
        /// </summary>
        public InputAction[] Item { get; } = new InputAction[10];

        public PlayerActions()
        {
            // The index matches the digit key: for example, i = 3 makes the action named "Item3".
            for (int i = 0; i < Item.Length; i++)
            {
                Item[i] = new InputAction("Item" + i);
            }
        }

        internal IEnumerable<InputAction> All
        {
            // A new sequence is built on each read, in the order Move through Previous, then Item0
            // to Item9.
            get => new[] { Move, Look, Attack, Aim, Reload, Interact, Sprint, Crouch, Next, Previous }.Concat(Item);
        }
    }
}
