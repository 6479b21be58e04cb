/*
 * Drives a character's Unity Animator from the movement state of a sibling ICharacterLocomotion
 * component; each frame the locomotion parameters are computed and written only on the server
 * instance. Awake finds the Animator and locomotion, applies the root-motion setting, and
 * subscribes to weapon-equip and model-switch signals keyed to this GameObject; OnDestroy removes
 * the same subscriptions. Reload and ability changes started by the owning client are forwarded to
 * the server by ServerRpc, so those parameter writes land on the server copy.
 * UpdateAnimatorParameters maps raw input, sprint, aim and crouch into float and bool parameters,
 * with a separate mapping per movement style.
 */
using FenmeVio.Shared.Signalling;
using FenmeVio.UltraGameSystem.Inventory.Items.Weapons;
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Character
{
    public class CharacterAnimator : NetworkBehaviour
    {
        /// <summary>
        /// Parameter names are hashed once so the per-frame setters avoid string lookups; the
        /// Animator's names differ from some field names, for example HorizontalMovementParam is
        /// "Strafe" and AimingParam is "IsZooming".
        /// </summary>
        private static readonly int GroundedParam = Animator.StringToHash("IsGrounded");
        private static readonly int MovingParam = Animator.StringToHash("IsMoving");
        private static readonly int ForwardParam = Animator.StringToHash("Forward");
        private static readonly int HorizontalMovementParam = Animator.StringToHash("Strafe");
        private static readonly int VerticalMovementParam = Animator.StringToHash("VerticalMove");
        private static readonly int RunningParam = Animator.StringToHash("IsRunning");
        private static readonly int AimingParam = Animator.StringToHash("IsZooming");
        private static readonly int CrouchingParam = Animator.StringToHash("IsCrouching");
        private static readonly int AttackingParameter = Animator.StringToHash("IsAttacking");
        private static readonly int ReloadingParameter = Animator.StringToHash("IsReloading");
        private static readonly int ReloadingTrigger = Animator.StringToHash("StartReload");

        /// <summary>
        /// Copied into Animator.applyRootMotion in Awake and again on each model switch, so
        /// changing it later has no effect until the next switch.
        /// </summary>
        [SerializeField] protected bool m_ApplyRootMotion;

        /// <summary>
        /// Assigning these before Awake runs skips Awake's component lookup, since it only searches
        /// when the field is still empty.
        /// </summary>
        public Animator Animator
        {
            get => m_Animator;
            set => m_Animator = value;
        }

        public ICharacterLocomotion CharacterLocomotion
        {
            get => m_CharacterLocomotion;
            set => m_CharacterLocomotion = value;
        }

        /// <summary>
        /// True while movement input was last allowed; lets the reset block in
        /// UpdateAnimatorParameters zero the parameters once on the transition instead of every
        /// frame.
        /// </summary>
        private bool m_IsUpdatingAnimator;
        private ICharacterLocomotion m_CharacterLocomotion;
        private Animator m_Animator;

        private bool m_MoveInputActive;
        private bool m_LastMoveWasBackward;

        private void Start()
        {
        }

        private void Awake()
        {
            // Retrieve component references if they aren't already set.
            if (!m_Animator)
            {
                // Searches this object and its children, so an Animator on a child model is found.
                m_Animator = GetComponentInChildren<Animator>();
            }

            if (m_CharacterLocomotion == null)
            {
                m_CharacterLocomotion = GetComponent<ICharacterLocomotion>();
            }

            // Check for required components.
            if (m_Animator == null)
            {
                Debug.LogWarning("Animator component missing from the character!");
            }
            if (m_CharacterLocomotion == null)
            {
                Debug.LogError("CharacterLocomotion component missing!");
            }

            if (m_Animator)
            {
                m_Animator.applyRootMotion = m_ApplyRootMotion;
            }

            // Subscriptions are keyed by this gameObject, signal name and handler; OnDestroy must
            // unregister with the same type arguments, name and handler.
            SignalDispatcher.RegisterSignal<CharacterWeapon, Transform, Transform, Transform, Transform, Transform>(
                gameObject,
                "WeaponEquipped", OnEquipItem);
            
            SignalDispatcher.RegisterSignal<GameObject>(
                gameObject,
                "SwitchCharacterModel", OnSwitchCharacterModel);
        }

        private void OnSwitchCharacterModel(GameObject newCharacterModel)
        {
            // includeInactive is true so an Animator on a disabled child is still found; a
            // non-humanoid Animator is dropped, leaving the field null so Update, reload and equip
            // calls return early.
            m_Animator = newCharacterModel.GetComponentInChildren<Animator>(true);
            if(m_Animator && !m_Animator.isHuman)
                m_Animator = null;
            
            Debug.Log($"OnSwitchCharacterModel, animator: {m_Animator}");
            if (m_Animator)
            {
                m_Animator.applyRootMotion = m_ApplyRootMotion;
            }
        }

        public override void OnDestroy()
        {
            SignalDispatcher.UnregisterSignal<CharacterWeapon, Transform, Transform, Transform, Transform, Transform>(
                gameObject,
                "WeaponEquipped", OnEquipItem);
            
            SignalDispatcher.UnregisterSignal<GameObject>(
                gameObject,
                "SwitchCharacterModel", OnSwitchCharacterModel);
            
            // Keeps NetworkBehaviour's own teardown after the signal handlers are removed.
            base.OnDestroy();
        }

        private void OnEquipItem(CharacterWeapon characterWeapon, Transform itemTransform, Transform leftHandTarget,
            Transform leftElbowTarget, Transform rightHandTarget, Transform rightElbowTarget)
        {
            if (!m_Animator)
                return;
            
            // A null weapon (unequipping) writes 0 to both WeaponType and WeaponGrip; these run on
            // every instance, not only the server.
            m_Animator.SetInteger("WeaponType", characterWeapon ? characterWeapon.AnimatorID : 0);
            m_Animator.SetInteger("WeaponGrip", characterWeapon ? characterWeapon.AnimatorGripID : 0);
            Debug.Log($"OnEquipItem, characterWeapon: " + characterWeapon);
        }

        private void Update()
        {
            if(!m_Animator)
                return;

            // Non-server instances skip the locomotion update entirely.
            if (IsServer)
            {
                UpdateAnimatorParameters();
            }
        }

        /// <summary>
        /// On the server the parameters are set directly; an owning client sends the RPC instead;
        /// any other client does nothing. The bool is set before the trigger so the transition
        /// fired by StartReload sees IsReloading already true.
        /// </summary>
        public void StartReload()
        {
            if(!m_Animator)
                return;
            
            if (IsServer)
            {
                m_Animator.SetBool(ReloadingParameter, true);
                m_Animator.SetTrigger(ReloadingTrigger);
            }
            else if(IsOwner)
            {
                StartReloadServerRpc();
            }
        }
        
        /// <summary>
        /// Runs on the server; the null check is repeated because the server's Animator may be
        /// missing even when the client's is present.
        /// </summary>
        [ServerRpc]
        private void StartReloadServerRpc()
        {
            if (!m_Animator)
                return;
             
            m_Animator.SetBool(ReloadingParameter, true);
            m_Animator.SetTrigger(ReloadingTrigger);
        }

        /// <summary>
        /// Same server, owner or ignore routing as StartReload, but only clears the bool with no
        /// trigger.
        /// </summary>
        public void StopReload()
        {
            if (!m_Animator)
                return;
            
            if (IsServer)
            {
                m_Animator.SetBool(ReloadingParameter, false);
            }
            else if(IsOwner)
            {
                StopReloadServerRpc();
            }
        }

        [ServerRpc]
        private void StopReloadServerRpc()
        {
            if (!m_Animator)
                return;
            
            m_Animator.SetBool(ReloadingParameter, false);
        }

        public void UpdateAbilityAnimatorParameters(int abilityID, int abilityStateID)
        {
            if (m_Animator == null)
                return;

            // Unlike reload, a host that owns the character also goes through the RPC, and a
            // server that does not own it does nothing.
            if (IsOwner)
            {
                UpdateAbilityAnimatorParametersServerRpc(abilityID, abilityStateID);
            }
        }

        [ServerRpc]
        void UpdateAbilityAnimatorParametersServerRpc(int abilityID, int abilityStateID)
        {
            // Index and state data are written before the trigger so the transition it fires reads
            // the new values.
            m_Animator.SetInteger("AbilityIndex", abilityID);
            m_Animator.SetInteger("AbilityIntData", abilityStateID);
            m_Animator.SetTrigger("AbilityChange");
        }

        private void UpdateAnimatorParameters()
        {
            if (!m_CharacterLocomotion.Enabled)
                return;

            // When movement input is disallowed the moving, aiming, attacking, crouch and running
            // parameters are zeroed once, but IsGrounded is left at its last value.
            if (!m_CharacterLocomotion.AllowMovementInput)
            {
                if (m_IsUpdatingAnimator)
                {
                    m_IsUpdatingAnimator = false;

                    m_Animator.SetFloat(HorizontalMovementParam, 0.0f);
                    m_Animator.SetFloat(ForwardParam, 0.0f);
                    m_Animator.SetBool(MovingParam, false);
                    m_Animator.SetFloat(VerticalMovementParam, 0.0f);
                    m_Animator.SetBool(CrouchingParam, false);
                    m_Animator.SetBool(RunningParam, false);
                    m_Animator.SetBool(AimingParam, false);
                    m_Animator.SetBool(AttackingParameter, false);
                }

                return;
            }

            m_IsUpdatingAnimator = true;
            var moveDirection = m_CharacterLocomotion.MoveDirection;
            var cameraForward = m_CharacterLocomotion.CameraForward;
            var cameraRight = Vector3.Cross(cameraForward, Vector3.up);

            cameraForward.y = 0;
            cameraRight.y = 0;

            cameraForward.Normalize();
            cameraRight.Normalize();

            m_Animator.SetBool(GroundedParam, m_CharacterLocomotion.IsGrounded);

            var moveInputVertical = m_CharacterLocomotion.RawMoveInput.y;
            var moveInputHorizontal = m_CharacterLocomotion.RawMoveInput.x;
            var sprinting = m_CharacterLocomotion.IsSprinting;
            var moveStyle = m_CharacterLocomotion.GetMoveStyle;

            var isAiming = m_CharacterLocomotion.IsAiming;
            m_Animator.SetBool(AimingParam, isAiming);
            // IsAttacking always mirrors aiming.
            m_Animator.SetBool(AttackingParameter, isAiming);

            // Tank control passes raw input straight to Strafe and Forward with a 0.01 dead zone
            // for IsMoving, and returns early so VerticalMove and IsCrouching are not updated in
            // this style.
            if (moveStyle == ICharacterLocomotion.MovementSyle.ThirdPersonTankControl)
            {
                var x = m_CharacterLocomotion.RawMoveInput.x;
                var z = m_CharacterLocomotion.RawMoveInput.y;

                m_Animator.SetFloat(HorizontalMovementParam, x);
                m_Animator.SetFloat(ForwardParam, z);
                m_Animator.SetBool(MovingParam, Mathf.Abs(x) > 0.01f || Mathf.Abs(z) > 0.01f);
                m_Animator.SetBool(RunningParam, m_CharacterLocomotion.IsSprinting);
                return;
            }
            else
            {
                if (moveStyle == ICharacterLocomotion.MovementSyle.ThirdPersonAdventure)
                {
                    // Without aim facing, strafe is zeroed and forward becomes a speed: input
                    // (0.8, 0.3) gives 0.8 because |x| exceeds a non-negative y; input (0.2, -0.6)
                    // gives 0.6, so backward input plays forward motion.
                    if (!m_CharacterLocomotion.FaceAimDirection || !isAiming)
                    {
                        m_Animator.SetFloat(HorizontalMovementParam, 0f);

                        var magnitude = Mathf.Abs(moveInputHorizontal);
                        if (moveInputVertical >= 0f && magnitude > moveInputVertical)
                        {
                            moveInputVertical = magnitude;
                        }
                        else
                        {
                            moveInputVertical = Mathf.Abs(moveInputVertical);
                        }
                    }
                }


                if (moveStyle == ICharacterLocomotion.MovementSyle.ThirdPersonAdventure &&
                    !m_CharacterLocomotion.FaceAimDirection)
                {
                    // Adventure style without FaceAimDirection but while aiming restores the raw
                    // axes, undoing the magnitude conversion just applied.
                    if (isAiming)
                    {
                        moveInputHorizontal = m_CharacterLocomotion.RawMoveInput.x;
                        moveInputVertical = m_CharacterLocomotion.RawMoveInput.y;
                    }
                }

                // Sprinting doubles forward into the -2..2 range: 0.7 becomes 1.4, 1.5 becomes 2;
                // walking clamps to -1..1.
                var vertical = sprinting
                    ? Mathf.Clamp(moveInputVertical * 2f, -2f, 2f)
                    : Mathf.Clamp(moveInputVertical, -1f, 1f);

                // IsMoving uses the adjusted forward value but the horizontal input even when
                // Strafe was zeroed, so sideways input in adventure style still counts as moving.
                m_Animator.SetBool(MovingParam, vertical != 0 || moveInputHorizontal != 0);
                m_Animator.SetFloat(ForwardParam, vertical);
                m_Animator.SetBool(RunningParam, sprinting);
                if (moveStyle == ICharacterLocomotion.MovementSyle.ThirdPersonCombat ||
                    (isAiming && m_CharacterLocomotion.FaceAimDirection))
                {
                    // Horizontal is not doubled when sprinting, only clamped to the wider range.
                    // Styles other than tank, adventure and combat leave Strafe at its last value
                    // unless aiming while facing the aim direction.
                    var horizontal = sprinting
                        ? Mathf.Clamp(moveInputHorizontal, -2f, 2f)
                        : Mathf.Clamp(moveInputHorizontal, -1f, 1f);
                    m_Animator.SetFloat(HorizontalMovementParam, horizontal);
                }
            }

            // VerticalMove comes from the world-space move direction, not from input.
            m_Animator.SetFloat(VerticalMovementParam, m_CharacterLocomotion.MoveDirection.y);
            m_Animator.SetBool(CrouchingParam, m_CharacterLocomotion.IsCrouching);
        }

        public void SnapAnimator(bool executeEvent)
        {
        }
    }
}
