// Stand-in for the Unity engine's colliders (Collider, BoxCollider, WheelCollider) and Bounds: every
// collider is an axis-aligned box around its transform, sized by the transform's rotation.
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 min => center - extents;

        public Vector3 max => center + extents;
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        /// <summary>The box's size in the collider's local space, centred on its transform.</summary>
        internal virtual Vector3 LocalSize => Vector3.one;

        /// <summary>The world-space box: the rotated local box, made axis-aligned.</summary>
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 half = LocalSize * 0.5f;
                Quaternion r = t.rotation;
                Vector3 ext = Abs(r * new Vector3(half.x, 0f, 0f)) + Abs(r * new Vector3(0f, half.y, 0f))
                    + Abs(r * new Vector3(0f, 0f, half.z));
                return new Bounds(t.position, ext * 2f);
            }
        }

        private static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override Vector3 LocalSize => m_Size;
    }

    /// <summary>The car asset's wheels: switched on and off only; physics queries skip them.</summary>
    public class WheelCollider : Collider
    {
    }
}
