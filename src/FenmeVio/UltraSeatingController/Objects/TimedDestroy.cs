/*
 * Destroys its game object a set delay after each enable. It also returns every collected
 * Rigidbody to the local pose recorded in Start, at rest, both just before that destruction and
 * whenever the component is disabled. OnEnable schedules DoDestroy by name through Invoke and
 * OnDisable cancels it. Disabling before the delay runs out therefore prevents the destruction,
 * and a later enable restarts the full delay.
 */
using UnityEngine;
using FenmeVio.UltraGameSystem.Character;

namespace FenmeVio.UltraSeatingController.Objects
{
    public class TimedDestroy : MonoBehaviour
    {
        [SerializeField] protected float m_Delay = 10f;

        private GameObject m_GameObject;
        private Rigidbody[] m_ResetObjects;
        private Health m_Health;
        private Vector3[] m_Positions;
        private Quaternion[] m_Rotations;

        private void Awake()
        {
            m_GameObject = gameObject;
            m_Health = m_GameObject.GetComponent<Health>();
            // Includes a Rigidbody on this object itself, but leaves out children that are
            // inactive when Awake runs.
            m_ResetObjects = m_GameObject.GetComponentsInChildren<Rigidbody>();
        }

        private void Start()
        {
            if (m_ResetObjects != null && m_ResetObjects.Length > 0)
            {
                m_Positions = new Vector3[m_ResetObjects.Length];
                m_Rotations = new Quaternion[m_ResetObjects.Length];
                for (var i = 0; i < m_ResetObjects.Length; ++i)
                {
                    m_Positions[i] = m_ResetObjects[i].transform.localPosition;
                    m_Rotations[i] = m_ResetObjects[i].transform.localRotation;
                }
            }
        }

        private void OnEnable()
        {
            Invoke("DoDestroy", m_Delay);
        }

        private void DoDestroy()
        {
            ResetRigids();
            Destroy(m_GameObject);
        }

        private void ResetRigids()
        {
            if (m_ResetObjects != null && m_ResetObjects.Length > 0)
            {
                for (var i = 0; i < m_ResetObjects.Length; ++i)
                {
                    m_ResetObjects[i].transform.localPosition = m_Positions[i];
                    m_ResetObjects[i].transform.localRotation = m_Rotations[i];
                    m_ResetObjects[i].linearVelocity = Vector3.zero;
                    m_ResetObjects[i].angularVelocity = Vector3.zero;
                    // Restoring the pose, zeroing both velocities, resetting inertia and putting
                    // the body to sleep leaves each body motionless until something wakes it.
                    m_ResetObjects[i].ResetInertiaTensor();
                    m_ResetObjects[i].Sleep();
                }
            }
        }

        private void OnDisable()
        {
            CancelInvoke("DoDestroy");
            ResetRigids();
        }
    }
}
