using FenmeVio.UltraGameSystem.Inventory.Items.Weapons;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Character
{
    /// <summary>
    /// Holds the held item's hand and elbow targets and puts them on the Animator's IK goals each frame.
    /// </summary>
    public class IKController : MonoBehaviour
    {
        private Animator m_Animator;
        private Transform m_LeftHandTarget;
        private Transform m_LeftElbowTarget;
        private Transform m_RightHandTarget;
        private Transform m_RightElbowTarget;

        private void Awake()
        {
            m_Animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Sets the hand and elbow targets of the held item; nulls clear them.
        /// </summary>
        public void SetItemIKTargets(CharacterWeapon item, Transform itemTransform, Transform leftHandTarget,
            Transform leftElbowTarget, Transform rightHandTarget, Transform rightElbowTarget)
        {
            m_LeftHandTarget = leftHandTarget;
            m_LeftElbowTarget = leftElbowTarget;
            m_RightHandTarget = rightHandTarget;
            m_RightElbowTarget = rightElbowTarget;
        }

        private void OnAnimatorIK(int layerIndex)
        {
            if (m_Animator == null)
            {
                return;
            }
            // While disabled (a seat holds the hands) every goal is released.
            bool on = enabled;
            SetGoal(AvatarIKGoal.LeftHand, on ? m_LeftHandTarget : null);
            SetGoal(AvatarIKGoal.RightHand, on ? m_RightHandTarget : null);
            SetHint(AvatarIKHint.LeftElbow, on ? m_LeftElbowTarget : null);
            SetHint(AvatarIKHint.RightElbow, on ? m_RightElbowTarget : null);
        }

        private void SetGoal(AvatarIKGoal goal, Transform target)
        {
            float weight = target != null ? 1f : 0f;
            m_Animator.SetIKPositionWeight(goal, weight);
            m_Animator.SetIKRotationWeight(goal, weight);
            if (target != null)
            {
                m_Animator.SetIKPosition(goal, target.position);
                m_Animator.SetIKRotation(goal, target.rotation);
            }
        }

        private void SetHint(AvatarIKHint hint, Transform target)
        {
            m_Animator.SetIKHintPositionWeight(hint, target != null ? 1f : 0f);
            if (target != null)
            {
                m_Animator.SetIKHintPosition(hint, target.position);
            }
        }
    }
}
