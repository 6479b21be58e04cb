// Stand-in for the Unity engine's CharacterController: a box collider (radius, height) that Move
// slides along solid boxes, stopping where it meets them; grounded when a move down is stopped.
using System;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private float m_Radius = 0.5f;
        [NonSerialized] private bool m_IsGrounded;

        public bool detectCollisions { get; set; } = true;

        public bool isGrounded => m_IsGrounded;

        internal override Vector3 LocalSize => new Vector3(m_Radius * 2f, m_Height, m_Radius * 2f);

        /// <summary>Moves axis by axis (y, x, z), each as far as the solid boxes in the way allow.</summary>
        public void Move(Vector3 motion)
        {
            m_IsGrounded = false;
            var obstacles = Physics.LiveColliders().FindAll(c => !c.isTrigger && !c.transform.IsChildOf(transform) && Physics.CanTouch(this, c, false));
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float move = motion[axis];
                if (move == 0f)
                {
                    continue;
                }
                Bounds self = bounds;
                foreach (Collider c in obstacles)
                {
                    Bounds other = c.bounds;
                    if (!SideBySide(self, other, axis))
                    {
                        continue;
                    }
                    float gap = move > 0f ? other.min[axis] - self.max[axis] : other.max[axis] - self.min[axis];
                    if (gap * move >= -1e-4f && Math.Abs(gap) < Math.Abs(move))
                    {
                        move = gap * move < 0f ? 0f : gap;
                        m_IsGrounded |= axis == 1 && motion.y < 0f;
                    }
                }
                Vector3 step = Vector3.zero;
                step[axis] = move;
                transform.position += step;
            }
        }

        /// <summary>Whether the boxes overlap on the two axes other than <paramref name="axis"/>.</summary>
        private static bool SideBySide(Bounds a, Bounds b, int axis)
        {
            for (int k = 0; k < 3; k++)
            {
                if (k != axis && (a.min[k] >= b.max[k] - 1e-4f || a.max[k] <= b.min[k] + 1e-4f))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
