using FenmeVio.UltraGameSystem.CharacterController.Camera;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Character
{
    /// <summary>
    /// What weapons, the animator and abilities read from a moving character.
    /// </summary>
    public interface ICharacterLocomotion
    {
        public enum MovementSyle
        {
            ThirdPersonAdventure,
            ThirdPersonCombat,
            ThirdPersonTankControl
        }

        GameObject GameObject { get; }
        Transform Transform { get; }
        PlayerInput PlayerInput { get; }
        CameraController CameraController { get; }
        UnityEngine.Camera Camera { get; }
        bool Enabled { get; }
        bool AllowMovementInput { get; }
        bool AllowWeaponInput { get; }
        bool IsAiming { get; set; }
        bool Dead { get; }
        bool IsServerAuthoritative { get; }
        /// <summary>
        /// The point the camera looks at.
        /// </summary>
        Vector3 LookPosition { get; }
        Vector3 LookPositionSmoothed { get; }
        Vector3 Up { get; }
        /// <summary>
        /// The character's velocity of the last move, in world space.
        /// </summary>
        Vector3 MoveDirection { get; }
        Vector3 CameraForward { get; }
        Vector2 RawMoveInput { get; }
        bool IsGrounded { get; }
        bool IsSprinting { get; }
        bool IsCrouching { get; }
        MovementSyle GetMoveStyle { get; }
        bool FaceAimDirection { get; }
    }
}
