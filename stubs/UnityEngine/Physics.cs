// Stand-in for Unity's physics (Rigidbody, Collider, BoxCollider, Collision, Physics.Raycast):
// plain axis-aligned boxes, gravity and forces, overlaps pushed apart, trigger and collision
// messages. Not PhysX: rotation is neither simulated nor used by the boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64 }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public bool useGravity = true;
        public bool isKinematic;
        public Vector3 velocity;
        /// <summary>Frozen positions hold; rotation is not simulated.</summary>
        public RigidbodyConstraints constraints;
        internal Vector3 force;

        internal bool Frozen(int axis) => ((int)constraints & (2 << axis)) != 0;

        public void AddForce(Vector3 value, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Impulse) velocity += value / mass;
            else force += value;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    /// <summary>Axis-aligned: the center turns with the transform, the box itself doesn't; scale is ignored.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal Vector3 Min => transform.position + transform.rotation * center - size / 2;
        internal Vector3 Max => transform.position + transform.rotation * center + size / 2;
    }

    public class Collision
    {
        public GameObject gameObject;
        public Vector3 relativeVelocity;
        public Vector3 impulse;
        public ContactPoint[] contacts;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public static class LayerMask
    {
        /// <summary>Every object is on the Default layer.</summary>
        public static int NameToLayer(string layerName) => layerName == "Default" ? 0 : -1;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        /// <summary>
        /// The nearest solid box along the ray, skipping boxes that hold its origin. There is one
        /// layer, so the mask is not read.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            direction = direction.normalized;
            foreach (var c in Engine.Live<BoxCollider>().Where(c => !c.isTrigger))
            {
                Vector3 min = c.Min, max = c.Max;
                float near = 0, far = maxDistance;
                bool inside = true;
                for (int k = 0; k < 3; k++)
                {
                    inside &= origin[k] > min[k] && origin[k] < max[k];
                    if (Mathf.Abs(direction[k]) < 1e-6f)
                    {
                        if (origin[k] < min[k] || origin[k] > max[k]) near = far + 1;
                        continue;
                    }
                    float t1 = (min[k] - origin[k]) / direction[k], t2 = (max[k] - origin[k]) / direction[k];
                    near = Mathf.Max(near, Mathf.Min(t1, t2));
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                }
                if (!inside && near <= far && (hitInfo.collider == null || near < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = c, distance = near, point = origin + direction * near };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>
        /// Moves the bodies, pushes overlapping solid boxes apart and sends the trigger and collision
        /// messages. A child's box belongs to its parent's Rigidbody.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (var body in Engine.Live<Rigidbody>())
            {
                if (!body.isKinematic)
                {
                    body.velocity += ((body.useGravity ? gravity : Vector3.zero) + body.force / body.mass) * dt;
                    for (int k = 0; k < 3; k++) if (body.Frozen(k)) body.velocity[k] = 0;
                    body.transform.position += body.velocity * dt;
                }
                body.force = Vector3.zero;
            }
            var colliders = Engine.Live<BoxCollider>().ToList();
            var bodies = colliders.Select(c => c.GetComponentInParent<Rigidbody>()).ToList();
            var now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    BoxCollider a = colliders[i], b = colliders[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra == rb || !a || !b || !Overlap(a, b)) continue;
                    bool first = now.Add((a, b)) && !touching.Contains((a, b));
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (first)
                        {
                            // Trigger and collision messages go only to scripts on each collider's
                            // own object, whereas Unity also sends them to the object holding the
                            // attached Rigidbody.
                            Send(a, "OnTriggerEnter", b);
                            Send(b, "OnTriggerEnter", a);
                        }
                    }
                    else
                    {
                        Resolve(a, b, ra, rb, first);
                    }
                }
            }
            // Only trigger pairs get an exit message, and no Stay messages or OnCollisionExit are
            // ever sent, unlike Unity.
            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2 && (p.Item1.isTrigger || p.Item2.isTrigger)))
            {
                Send(a, "OnTriggerExit", b);
                Send(b, "OnTriggerExit", a);
            }
            touching = now;
        }

        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            Vector3 amin = a.Min, amax = a.Max, bmin = b.Min, bmax = b.Max;
            for (int k = 0; k < 3; k++) if (amax[k] <= bmin[k] || bmax[k] <= amin[k]) return false;
            return true;
        }

        /// <summary>Messages reach disabled scripts too, as in Unity.</summary>
        static void Send(Collider to, string message, object arg)
        {
            foreach (var m in to.GetComponents<MonoBehaviour>()) Engine.Send(m, message, arg);
        }

        static float InverseMass(Rigidbody r, int axis) => r != null && !r.isKinematic && !r.Frozen(axis) ? 1 / r.mass : 0;

        static Vector3 Velocity(Rigidbody r) => r != null && !r.isKinematic ? r.velocity : Vector3.zero;

        /// <summary>
        /// Pushes the boxes apart along the smallest overlap, by mass, and cancels the velocity into
        /// the contact, so two bodies share it by mass.
        /// </summary>
        static void Resolve(BoxCollider a, BoxCollider b, Rigidbody ra, Rigidbody rb, bool first)
        {
            Vector3 amin = a.Min, amax = a.Max, bmin = b.Min, bmax = b.Max, point = Vector3.zero, n = Vector3.zero;
            float depth = float.MaxValue;
            int axis = 0;
            for (int k = 0; k < 3; k++)
            {
                float d = Mathf.Min(amax[k], bmax[k]) - Mathf.Max(amin[k], bmin[k]);
                point[k] = (Mathf.Min(amax[k], bmax[k]) + Mathf.Max(amin[k], bmin[k])) / 2;
                if (d < depth)
                {
                    depth = d;
                    axis = k;
                }
            }
            n[axis] = amin[axis] + amax[axis] < bmin[axis] + bmax[axis] ? -1 : 1;
            float ia = InverseMass(ra, axis), ib = InverseMass(rb, axis);
            if (ia + ib == 0) return;
            if (ia > 0) ra.transform.position += n * (depth * ia / (ia + ib));
            if (ib > 0) rb.transform.position -= n * (depth * ib / (ia + ib));
            Vector3 va = Velocity(ra), vb = Velocity(rb);
            float closing = Vector3.Dot(va - vb, n);
            float impulse = closing < 0 ? -closing / (ia + ib) : 0;
            if (ia > 0) ra.velocity += n * (impulse * ia);
            if (ib > 0) rb.velocity -= n * (impulse * ib);
            if (first)
            {
                var contacts = new[] { new ContactPoint { point = point } };
                Send(a, "OnCollisionEnter", new Collision { gameObject = b.gameObject, relativeVelocity = va - vb, impulse = n * impulse, contacts = contacts });
                Send(b, "OnCollisionEnter", new Collision { gameObject = a.gameObject, relativeVelocity = vb - va, impulse = -n * impulse, contacts = contacts });
            }
        }
    }
}
