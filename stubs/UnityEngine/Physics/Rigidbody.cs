// Stand-in for the Unity engine's Rigidbody: velocity, angular velocity, gravity and forces,
// integrated into its transform at each physics step.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [NonSerialized] private Vector3 m_Velocity;
        [NonSerialized] private Vector3 m_AngularVelocity;
        [NonSerialized] private Vector3 m_Force;
        [NonSerialized] private Vector3 m_Torque;
        [NonSerialized] private bool m_Sleeping;

        public float mass
        {
            get { return m_Mass; }
            set { m_Mass = value; }
        }

        public bool useGravity
        {
            get { return m_UseGravity; }
            set { m_UseGravity = value; }
        }

        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }

        public Vector3 linearVelocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; m_Sleeping = false; }
        }

        public Vector3 angularVelocity
        {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = value; m_Sleeping = false; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Force += force; break;
                case ForceMode.Acceleration: m_Force += force * m_Mass; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
            }
            m_Sleeping = false;
        }

        /// <summary>Torque about the centre; the inertia is taken as the mass about every axis.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Torque += torque; break;
                case ForceMode.Acceleration: m_Torque += torque * m_Mass; break;
                case ForceMode.Impulse: m_AngularVelocity += torque / m_Mass; break;
            }
            m_Sleeping = false;
        }

        /// <summary>The force, plus the torque it makes about the body's position.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.position, force), mode);
        }

        /// <summary>The inertia here is fixed (the mass), so there is nothing to recompute.</summary>
        public void ResetInertiaTensor()
        {
        }

        /// <summary>Stops the body until a velocity or force is given to it.</summary>
        public void Sleep()
        {
            m_Velocity = m_AngularVelocity = m_Force = m_Torque = Vector3.zero;
            m_Sleeping = true;
        }

        /// <summary>One physics step: forces and gravity into velocity, velocity into the transform.</summary>
        internal void Integrate(float step)
        {
            if (m_IsKinematic || m_Sleeping)
            {
                m_Force = m_Torque = Vector3.zero;
                return;
            }
            m_Velocity += (m_Force / m_Mass + (m_UseGravity ? Physics.gravity : Vector3.zero)) * step;
            m_AngularVelocity += m_Torque / m_Mass * step;
            m_Force = m_Torque = Vector3.zero;
            Transform t = transform;
            t.position += m_Velocity * step;
            float speed = m_AngularVelocity.magnitude;
            if (speed > 0f)
            {
                t.rotation = Quaternion.AngleAxis(speed * step * Mathf.Rad2Deg, m_AngularVelocity / speed) * t.rotation;
            }
        }

        /// <summary>Cancels the velocity along one axis when it points into what was hit.</summary>
        internal void StopAlong(int axis, float pushSign)
        {
            if (m_Velocity[axis] * pushSign < 0f)
            {
                m_Velocity[axis] = 0f;
            }
        }
    }
}
