/*
 * A ShooterBase weapon held by a character: it exposes inspector IDs and IK targets to the
 * animation and inventory code, turns itself toward the character's look position while aiming,
 * and can slide along a vertical arc that follows camera pitch. Initialize must run before any of
 * this; it records the starting local pose that the aim clamp and the arc measure from, finds the
 * IK and animator components above it, matches NetworkTransform authority to the character, and
 * looks up a holstered copy. Enabling the weapon hides that holstered copy and disabling shows it
 * again. Reload and ResetReload pass the arm IK targets and the animator's reload state back and
 * forth.
 */
using FenmeVio.UltraGameSystem.Character;
using Unity.Netcode.Components;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Inventory.Items.Weapons
{
    /// <summary>
    /// Represents a character weapon in the game.
    /// </summary>
    public class CharacterWeapon : ShooterBase
    {
        [Tooltip("The unique ID of the weapon. This is used to identify the weapon in the inventory.")]
        [SerializeField]
        protected int m_ID = 0;
        public int ID { get { return m_ID; } }

        /// <summary>
        /// With -1 and no holstered object assigned, Initialize does not search for one.
        /// </summary>
        [Tooltip("The unique ID of the weapons holstered visual representation. This is used to identify the holster when not equipped. (TIP: -1 for none)")]
        [SerializeField]
        protected int m_HolsterID = -1;
        public int HolsterID { get { return m_HolsterID; } }

        [Tooltip("The holstered weapon gameObject. This is used to identify the holster when not equipped. (TIP: use Item Identifier and Holster ID for runtime setups)")]
        [SerializeField]
        private GameObject m_HolsteredWeapon = null;
        public GameObject HolsteredWeapon { get { return m_HolsteredWeapon; } }

        [Tooltip("The unique ID for the characters animator. This is used to identify the animations to use for the weapon.")]
        [SerializeField]
        protected int m_AnimatorID = 1;
        public int AnimatorID { get { return m_AnimatorID; } }

        [Tooltip("The unique ID for the characters animator grip. This is used to identify the grip animations to use for the weapon.")]
        [SerializeField]
        protected int m_AnimatorGripID = 1;
        public int AnimatorGripID { get { return m_AnimatorGripID; } }

        [Tooltip("The target for the left hand IK. (Optional)")]
        [SerializeField]
        protected Transform m_LeftHandTarget = null;
        public Transform LeftHandTarget { get { return m_LeftHandTarget; } }

        /// <summary>
        /// These may stay null; ResetReload hands them to the IK controller as they are.
        /// </summary>
        [Tooltip("The target for the left elbow IK. (Optional)")]
        [SerializeField]
        protected Transform m_LeftElbowTarget = null;
        public Transform LeftElbowTarget { get { return m_LeftElbowTarget; } }

        [Tooltip("The target for the right hand IK. (Optional)")]
        [SerializeField]
        protected Transform m_RightHandTarget = null;
        public Transform RightHandTarget { get { return m_RightHandTarget; } }

        [Tooltip("The target for the right elbow IK. (Optional)")]
        [SerializeField]
        protected Transform m_RightElbowTarget = null;
        public Transform RightElbowTarget { get { return m_RightElbowTarget; } }

        [Tooltip("The visible object of the weapon. (Optional)")]
        [SerializeField]
        protected GameObject m_VisibleObject = null;
        public GameObject VisibleObject { get { return m_VisibleObject; } }

        [Tooltip("Should the weapon face the screen center when aiming?")]
        [SerializeField]
        protected bool m_FaceScreenCenter = true;

        [Tooltip("Should the weapon always face the screen center?")]
        [SerializeField]
        protected bool m_AlwaysFaceScreenCenter = false;

        /// <summary>
        /// Any value of zero or below turns the clamp off in MainLook, not only -1.
        /// </summary>
        [Tooltip("The maximum angle in degrees the gun can deviate from the default look direction. (TIP: -1 to ignore deviation)")]
        [SerializeField]
        private float m_MaxLookDeviation = 5f;

        // Gun position smoothing
        [Header("Below is handy for simple capsule style characters, animated characters should use IKController.")]
        [Tooltip("Should the weapon move in a vertical arc when aiming?")]
        [SerializeField]
        protected bool m_MoveInVerticalArc = false;

        /// <summary>
        /// The gun moves on a circle of this radius around the rest position, so at level pitch it
        /// sits this far forward.
        /// </summary>
        [Tooltip("The radius of the arc for gun movement.")]
        [SerializeField]
        protected float m_AimArcRadius = .5f;

        /// <summary>
        /// Camera pitch is clamped to plus or minus this many degrees before the arc position is
        /// computed.
        /// </summary>
        [Tooltip("The maximum angle to influence the arc movement.")]
        [SerializeField]
        protected float m_MaxAimPitchAngle = 60f;

        /// <summary>
        /// Multiplied by Time.deltaTime to give the Lerp fraction, so larger values reach the arc
        /// position sooner.
        /// </summary>
        [Tooltip("The speed of gun position smoothing.")]
        [SerializeField]
        protected float m_PositionSmoothing = 5f;

        /// <summary>
        /// Captured once in Initialize as the rest pose; the arc offsets from this position and the
        /// look clamp measures against this rotation.
        /// </summary>
        private Vector3 m_OriginalGunPosition;
        private Quaternion m_OriginalGunRotation;

        private IKController m_IKController = null;
        private CharacterAnimator m_CharacterAnimator = null;

        /// <summary>
        /// Initializes the weapon.
        /// </summary>
        public override void Initialize()
        {
            // Returns early once m_Initialized is true, so the first captured rest pose is kept.
            if (m_Initialized)
            {
                return;
            }

            // Runs before the lines below, which use m_Transform, m_GameObject and
            // m_CharacterLocomotion.
            base.Initialize();

            // Update and LateUpdate do nothing until initialized, so this is read before MainLook
            // or the arc has moved the gun.
            m_OriginalGunPosition = m_Transform.localPosition;
            m_OriginalGunRotation = m_Transform.localRotation;

            // Searched from this object upward, so the weapon must sit under the character for IK
            // and reload animation; either may be null and every use checks.
            m_IKController = GetComponentInParent<IKController>();
            m_CharacterAnimator = GetComponentInParent<CharacterAnimator>();

            // Ensure that the gun and character network transforms share authority
            if (m_GameObject.TryGetComponent(out NetworkTransform gunNetworkTransform) &&
                m_CharacterLocomotion.GameObject.TryGetComponent(out NetworkTransform characterNetworkTransform) &&
                gunNetworkTransform.AuthorityMode != characterNetworkTransform.AuthorityMode)
            {
                Debug.LogWarning("CharacterWeapon " + m_GameObject.name + " has a different AuthorityMode than the CharacterLocomotion " + m_CharacterLocomotion.GameObject.name + ". Setting to match.");
                // The gun is changed to match the character, never the other way round.
                gunNetworkTransform.AuthorityMode = characterNetworkTransform.AuthorityMode;
            }

            // When unset, the whole weapon object counts as visible and its own transform becomes
            // the left hand IK target.
            if (m_VisibleObject == null) { m_VisibleObject = m_GameObject; }
            if (m_LeftHandTarget == null) { m_LeftHandTarget = m_Transform; }

            if (m_HolsteredWeapon == null && m_HolsterID != -1)
            {
                // Get the ourself but the one in the root (aka this is the holstered one)
                m_HolsteredWeapon = ItemIdentifierManager.GetItemInRootByID(m_CharacterLocomotion.Transform, m_HolsterID);
            }
        }

        /// <summary>
        /// Hides the holstered copy while this weapon is active; nothing happens when no copy was
        /// assigned or found.
        /// </summary>
        private void OnEnable()
        {
            if (m_HolsteredWeapon != null)
            {
                m_HolsteredWeapon.SetActive(false);
            }
        }

        /// <summary>
        /// Opposite of OnEnable: the holstered copy reappears when this weapon is disabled.
        /// </summary>
        private void OnDisable()
        {
            if (m_HolsteredWeapon != null)
            {
                m_HolsteredWeapon.SetActive(true);
            }
        }

        /// <summary>
        /// Checks if the item can be used.
        /// </summary>
        /// <returns>True if the item can be used, false otherwise.</returns>
        public override bool CanUseItem()
        {
            // Copies belonging to other players return false before the ShooterBase checks run.
            if (!IsLocalPlayer)
            {
                return false;
            }

            return base.CanUseItem();
        }

        // Main movement processing
        protected override void Update()
        {
            if (!m_Initialized)
            {
                return;
            }

            // A missing or dead character leaves the weapon's pose untouched and skips the base
            // update.
            if (m_CharacterLocomotion == null || m_CharacterLocomotion.Dead)
            {
                return;
            }

            base.Update();

            MainLook();

            // Arc movement is opt-in; with it off only the rotation is changed.
            if (!m_MoveInVerticalArc)
                return;

            MoveInVerticalArc();
        }

        private void LateUpdate()
        {
            if (!m_Initialized)
            {
                return;
            }

            if (m_CharacterLocomotion == null || m_CharacterLocomotion.Dead)
            {
                return;
            }

            // Runs again after Update and this frame's animation, so the aim rotation is the last
            // one written to the transform.
            MainLook();
        }

        private void MainLook()
        {
            if (!m_FaceScreenCenter)
            {
                return;
            }

            // The aim rotation applies only while the character or this weapon is aiming, unless
            // m_AlwaysFaceScreenCenter is set.
            if (!m_AlwaysFaceScreenCenter && (!m_CharacterLocomotion.IsAiming && !m_IsAiming))
            {
                return;
            }

            // Server-authoritative characters aim at the smoothed look position, others at the raw
            // one; the character's Up sets the roll.
            Quaternion lookRotation = Quaternion.LookRotation((m_CharacterLocomotion.IsServerAuthoritative ? m_CharacterLocomotion.LookPositionSmoothed : m_CharacterLocomotion.LookPosition) - m_Transform.position, m_CharacterLocomotion.Up);
            // Moved into the parent's space so it can be compared with the stored local rest
            // rotation and written to localRotation; the weapon needs a parent.
            Quaternion localLookRotation = Quaternion.Inverse(m_Transform.parent.rotation) * lookRotation;

            // Clamp the deviation from the original rotation
            if (m_MaxLookDeviation > 0)
            {
                float angle = Quaternion.Angle(m_OriginalGunRotation, localLookRotation);
                if (angle > m_MaxLookDeviation)
                {
                    // Example: with a 5 degree limit and a 20 degree target, clampFactor is 0.25,
                    // so Slerp stops a quarter of the way, 5 degrees from rest.
                    float clampFactor = m_MaxLookDeviation / angle;
                    localLookRotation = Quaternion.Slerp(m_OriginalGunRotation, localLookRotation, clampFactor);
                }
            }

            m_Transform.localRotation = localLookRotation;
        }

        public override bool Reload()
        {
            // When the base refuses the reload, neither the animator nor the IK targets are
            // touched.
            if (!base.Reload()) { return false; }

            // Start the reload on the character animator
            if (m_CharacterAnimator)
            {
                m_CharacterAnimator.StartReload();
            }

            // Remove the IK targets while reloading
            if (m_IKController != null)
            {
                // All six IK inputs are cleared for the reload; ResetReload sets them back to this
                // weapon's targets.
                m_IKController.SetItemIKTargets(null, null, null, null, null, null);
            }

            return true;
        }

        protected override void ResetReload()
        {
            // Base reset runs first, then the animator and arm IK are restored.
            base.ResetReload();

            // Stop the reload on the character animator
            if (m_CharacterAnimator)
            {
                m_CharacterAnimator.StopReload();
            }

            // Set the IK targets for the arms
            if (m_IKController != null)
            {
                // Restores the targets cleared in Reload; the left hand is never null after
                // Initialize, but the others may be.
                m_IKController.SetItemIKTargets(this, m_Transform, m_LeftHandTarget, m_LeftElbowTarget, m_RightHandTarget, m_RightElbowTarget);
            }
        }

        private void MoveInVerticalArc()
        {
            // Euler angles come back in the range 0 to 360, so 350 is turned into -10 before
            // clamping.
            float gunPitch = m_CharacterLocomotion.Camera.transform.localEulerAngles.x;
            if (gunPitch > 180) { gunPitch -= 360; }
            float gunPitchClamped = Mathf.Clamp(gunPitch, -m_MaxAimPitchAngle, m_MaxAimPitchAngle);

            // Gun y and z position based on vertical circle and gun pitch
            float gunY = Mathf.Sin(Mathf.Deg2Rad * gunPitchClamped) * -m_AimArcRadius;
            // Example: radius 0.5 at pitch 30 gives gunY = -0.25 and gunZ about 0.433; positive
            // pitch in Unity looks down, so the gun drops.
            float gunZ = Mathf.Cos(Mathf.Deg2Rad * gunPitchClamped) * m_AimArcRadius;
            // The offset is added to the rest position, so the circle is centred on where the gun
            // started.
            Vector3 gunPosition = m_OriginalGunPosition + new Vector3(0, gunY, gunZ);

            // Move the gun accordingly
            m_Transform.localPosition = Vector3.Lerp(m_Transform.localPosition, gunPosition, Time.deltaTime * m_PositionSmoothing);
        }
    }
}
