// Stand-in for the Unity engine's Physics: the physics step (rigidbodies integrate and are pushed out
// of solid boxes; trigger and collision enter/exit messages) and ray, sphere and line queries
// against the collider boxes of active objects, filtered by layer mask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has Collide; here UseGlobal lets a query hit triggers, which is what Unity
    /// does under its default settings.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        /// <summary>
        /// The casts here fill only point and distance; Unity's RaycastHit also gives the surface
        /// normal and a public collider property.
        /// </summary>
        public Vector3 point;
        public float distance;
        internal Collider m_Collider;

        /// <summary>
        /// This gives the collider's own transform. In Unity, RaycastHit.transform gives the
        /// attached rigidbody's transform when the hit collider has one.
        /// </summary>
        public Transform transform => m_Collider != null ? m_Collider.transform : null;

        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    /// <summary>What an OnCollisionEnter/Exit receiver is told about the other side.</summary>
    public class Collision
    {
        /// <summary>
        /// Unlike Unity's Collision, this holds no contact points, impulse or relative velocity:
        /// only the other collider and what follows from it.
        /// </summary>
        public Collider collider { get; internal set; }

        public Rigidbody rigidbody => collider.attachedRigidbody;

        public Transform transform => rigidbody != null ? rigidbody.transform : collider.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        private const float k_Skin = 0.01f;

        private static readonly HashSet<(Collider, Collider)> s_Ignored = new HashSet<(Collider, Collider)>();
        private static HashSet<(Collider, Collider)> s_Triggers = new HashSet<(Collider, Collider)>();
        private static HashSet<(Collider, Collider)> s_Collisions = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        internal static void HostReset()
        {
            s_Ignored.Clear();
            s_Triggers.Clear();
            s_Collisions.Clear();
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                s_Ignored.Add((collider1, collider2));
                s_Ignored.Add((collider2, collider1));
            }
            else
            {
                s_Ignored.Remove((collider1, collider2));
                s_Ignored.Remove((collider2, collider1));
            }
        }

        /// <summary>Enabled colliders of active objects (wheels are rays in the real engine: not boxes).</summary>
        internal static List<Collider> LiveColliders()
        {
            return Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Where(c => c.enabled && !(c is WheelCollider)).ToList();
        }

        /// <summary>Whether the pair can touch at all: not ignored, not parts of one body, and neither
        /// (or only b, when a is the one moving itself) a character controller with collisions off.</summary>
        internal static bool CanTouch(Collider a, Collider b, bool checkA = true)
        {
            Rigidbody ra = a.attachedRigidbody;
            return a != b && !s_Ignored.Contains((a, b)) && (ra == null || ra != b.attachedRigidbody)
                && !(checkA && a is CharacterController ca && !ca.detectCollisions)
                && !(b is CharacterController cb && !cb.detectCollisions);
        }

        public static void Simulate(float step)
        {
            List<Collider> colliders = LiveColliders();
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
            {
                body.Integrate(step);
                if (!body.isKinematic)
                {
                    PushOut(body, colliders);
                }
            }

            var triggers = new HashSet<(Collider, Collider)>();
            var collisions = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                Bounds a = colliders[i].bounds;
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider ca = colliders[i], cb = colliders[j];
                    // Every shape is tested as its axis-aligned bounds, where Unity tests the
                    // collider's real shape. A sphere or a rotated box therefore touches anywhere
                    // over its whole bounding box.
                    if (!CanTouch(ca, cb) || !Overlap(a, cb.bounds, k_Skin))
                    {
                        continue;
                    }
                    var pair = ca.GetInstanceID() < cb.GetInstanceID() ? (ca, cb) : (cb, ca);
                    if ((ca.isTrigger || cb.isTrigger) && (IsMoving(ca, false) || IsMoving(cb, false)) && Overlap(a, cb.bounds, 0f))
                    {
                        triggers.Add(pair);
                    }
                    else if (!ca.isTrigger && !cb.isTrigger && (IsMoving(ca, true) || IsMoving(cb, true)))
                    {
                        collisions.Add(pair);
                    }
                }
            }
            HashSet<(Collider, Collider)> oldTriggers = s_Triggers, oldCollisions = s_Collisions;
            s_Triggers = triggers;
            s_Collisions = collisions;
            // Only Enter and Exit messages are sent, found by comparing this step's pairs with the
            // last step's. Unity also sends OnTriggerStay and OnCollisionStay on each step while a
            // pair stays in contact.
            Notify(triggers, oldTriggers, "OnTriggerEnter", false);
            Notify(oldTriggers, triggers, "OnTriggerExit", false);
            Notify(collisions, oldCollisions, "OnCollisionEnter", true);
            Notify(oldCollisions, collisions, "OnCollisionExit", true);
        }

        /// <summary>Triggers need a rigidbody or character controller on one side; collisions a
        /// body that is not kinematic.</summary>
        private static bool IsMoving(Collider c, bool dynamicOnly)
        {
            Rigidbody body = c.attachedRigidbody;
            return dynamicOnly ? body != null && !body.isKinematic : body != null || c is CharacterController;
        }

        /// <summary>Sends the message for each pair in <paramref name="now"/> that is not in
        /// <paramref name="before"/>, to both sides' objects (and their bodies' objects).</summary>
        private static void Notify(HashSet<(Collider, Collider)> now, HashSet<(Collider, Collider)> before, string message, bool collision)
        {
            foreach ((Collider a, Collider b) in now.Where(p => !before.Contains(p)).ToList())
            {
                if (a != null && b != null)
                {
                    Send(a, b, message, collision);
                    Send(b, a, message, collision);
                }
            }
        }

        private static void Send(Collider to, Collider other, string message, bool collision)
        {
            object arg = collision ? new Collision { collider = other } : other;
            to.gameObject.SendMessage(message, arg);
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject)
            {
                body.gameObject.SendMessage(message, arg);
            }
        }

        /// <summary>Moves a body's solid boxes out of the solid boxes it went into, along the
        /// shallowest axis, and stops its velocity into them.</summary>
        private static void PushOut(Rigidbody body, List<Collider> colliders)
        {
            foreach (Collider own in colliders.Where(c => !c.isTrigger && c.attachedRigidbody == body))
            {
                foreach (Collider other in colliders)
                {
                    if (other.isTrigger || other.attachedRigidbody == body || !CanTouch(own, other))
                    {
                        continue;
                    }
                    Bounds a = own.bounds, b = other.bounds;
                    if (!Overlap(a, b, 0f))
                    {
                        continue;
                    }
                    int axis = 0;
                    float depth = float.MaxValue, sign = 1f;
                    for (int k = 0; k < 3; k++)
                    {
                        float up = b.max[k] - a.min[k], down = a.max[k] - b.min[k];
                        if (Math.Min(up, down) < depth)
                        {
                            axis = k;
                            depth = Math.Min(up, down);
                            sign = up < down ? 1f : -1f;
                        }
                    }
                    Vector3 push = Vector3.zero;
                    push[axis] = depth * sign;
                    body.transform.position += push;
                    body.StopAlong(axis, sign);
                }
            }
        }

        internal static bool Overlap(Bounds a, Bounds b, float skin)
        {
            for (int k = 0; k < 3; k++)
            {
                if (a.min[k] >= b.max[k] + skin || a.max[k] <= b.min[k] - skin)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Hits(Collider c, int layerMask, QueryTriggerInteraction query)
        {
            return (layerMask & (1 << c.gameObject.layer)) != 0 && (query != QueryTriggerInteraction.Ignore || !c.isTrigger);
        }

        /// <summary>All boxes (grown by <paramref name="radius"/>) that the ray enters within
        /// <paramref name="maxDistance"/>, hit at the box point nearest the cast's centre; boxes
        /// holding the origin are not hit, as in Unity.</summary>
        private static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (Collider c in LiveColliders().Where(c => Hits(c, layerMask, query)))
            {
                Bounds box = c.bounds;
                box.extents += Vector3.one * radius;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                bool miss = false;
                for (int k = 0; k < 3 && !miss; k++)
                {
                    if (Math.Abs(dir[k]) < 1e-8f)
                    {
                        miss = origin[k] < box.min[k] || origin[k] > box.max[k];
                        continue;
                    }
                    float t1 = (box.min[k] - origin[k]) / dir[k], t2 = (box.max[k] - origin[k]) / dir[k];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (miss || enter > exit || enter < 0f || enter > maxDistance)
                {
                    continue;
                }
                Bounds own = c.bounds;
                Vector3 point = Vector3.Max(own.min, Vector3.Min(origin + dir * enter, own.max));
                hits.Add(new RaycastHit { point = point, distance = enter, m_Collider = c });
            }
            return hits;
        }

        private static bool Closest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Closest(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Closest(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return LiveColliders().Any(c => Hits(c, layerMask, queryTriggerInteraction)
                && Vector3.Distance(Vector3.Max(c.bounds.min, Vector3.Min(position, c.bounds.max)), position) <= radius);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(start, end - start, out hitInfo, Vector3.Distance(start, end), layerMask, queryTriggerInteraction);
        }
    }
}
