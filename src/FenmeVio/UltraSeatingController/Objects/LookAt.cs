/*
 * Each frame, turns this object to face along its own local position minus the target's local
 * position, shifted by m_Offset.
 */
using UnityEngine;

namespace FenmeVio.UltraSeatingController.Objects
{
    public class LookAt : MonoBehaviour
    {
        [SerializeField] protected Transform m_Target;
        [SerializeField] protected Vector3 m_Offset;

        private Transform m_Transform;

        private void Awake()
        {
            m_Transform = transform;
        }

        private void Update()
        {
            // For example, with this object at (0,0,2), the target at the origin and a zero
            // offset, the direction is (0,0,2), so forward points along +Z.
            m_Transform.localRotation = Quaternion.LookRotation(m_Transform.localPosition - m_Target.localPosition + m_Offset);
        }
    }
}
