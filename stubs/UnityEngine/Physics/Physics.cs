// Stand-in for Unity (UnityEngine physics): casts over the collider stand-ins, and the step that moves bodies and sends trigger/collision messages.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Physics queries and the physics step. Colliders and rigidbodies register when created; the step moves
    /// bodies by their velocity, then tests every pair of live colliders with a rigidbody on at least one side
    /// (a non-kinematic one for collisions; none between colliders of one body) and sends
    /// OnTrigger/OnCollision Enter, Stay and Exit to both objects and to their rigidbodies' objects.
    /// A pair that ends because a collider was disabled, deactivated or destroyed ends silently, as in Unity.
    /// </summary>
    public static class Physics
    {
        private static readonly List<Collider> colliders = new List<Collider>();
        private static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        private static Dictionary<long, (Collider a, Collider b)> touching = new Dictionary<long, (Collider a, Collider b)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
            => SphereCast(origin, 0f, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => SphereCast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = SphereCastAll(origin, radius, direction, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        /// <summary>Every collider on the mask that the cast meets (triggers too), nearest first.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return hits.ToArray();
            foreach (Collider c in colliders)
            {
                if (!Live(c) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.GetShape().Cast(origin, d, radius, maxDistance, out float distance, out Vector3 point))
                {
                    hits.Add(new RaycastHit { point = point, distance = distance, collider = c });
                }
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }

        internal static void Register(Collider c)
        {
            colliders.Add(c);
        }

        internal static void Register(Rigidbody body)
        {
            bodies.Add(body);
        }

        internal static void Reset()
        {
            colliders.Clear();
            bodies.Clear();
            touching.Clear();
        }

        private static bool Live(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        /// <summary>The rigidbody a collider belongs to: on its object or the nearest parent.</summary>
        private static Rigidbody Body(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                if (body != null) return body;
            }
            return null;
        }

        internal static void Step()
        {
            bodies.RemoveAll(b => b == null);
            foreach (Rigidbody b in bodies.ToArray())
            {
                if (b != null && b.gameObject.activeInHierarchy) b.Move(Time.fixedDeltaTime);
            }

            colliders.RemoveAll(c => c == null);
            var live = new List<(Collider c, Rigidbody body, PhysicsShape shape)>();
            foreach (Collider c in colliders)
            {
                if (Live(c)) live.Add((c, Body(c), c.GetShape()));
            }

            var now = new Dictionary<long, (Collider a, Collider b)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    var (s, t) = (live[i], live[j]);
                    if (s.body == t.body) continue;
                    bool dynamic = (s.body != null && !s.body.isKinematic) || (t.body != null && !t.body.isKinematic);
                    if (!s.c.isTrigger && !t.c.isTrigger && !dynamic) continue;
                    if (PhysicsShape.Overlap(s.shape, t.shape)) now[((long)s.c.GetInstanceID() << 32) | (uint)t.c.GetInstanceID()] = (s.c, t.c);
                }
            }

            var before = touching;
            touching = now;
            foreach (var pair in now)
            {
                Send(pair.Value.a, pair.Value.b, before.Remove(pair.Key) ? "Stay" : "Enter");
            }
            foreach (var pair in before.Values)
            {
                if (Live(pair.a) && Live(pair.b)) Send(pair.a, pair.b, "Exit");
            }
        }

        private static void Send(Collider a, Collider b, string phase)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            Deliver(a, b, trigger, (trigger ? "OnTrigger" : "OnCollision") + phase);
            Deliver(b, a, trigger, (trigger ? "OnTrigger" : "OnCollision") + phase);
        }

        /// <summary>Sends a message about other to self's object and to the object of self's rigidbody.</summary>
        private static void Deliver(Collider self, Collider other, bool trigger, string message)
        {
            if (self == null || other == null) return;
            Rigidbody body = Body(self);
            object arg = trigger ? other : new Collision(other, Body(other));
            Post(self.gameObject, message, arg);
            if (body != null && body.gameObject != self.gameObject) Post(body.gameObject, message, arg);
        }

        private static void Post(GameObject go, string message, object arg)
        {
            if (go != null && go.activeInHierarchy) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
