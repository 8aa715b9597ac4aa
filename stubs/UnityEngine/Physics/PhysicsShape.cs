// Stand-in for Unity (UnityEngine physics): internal geometry of the collider stand-ins (no Unity counterpart).
namespace UnityEngine
{
    /// <summary>
    /// A convex core (a segment a-b, or an oriented box around a) grown by a radius; sphere and capsule
    /// colliders are segments, box colliders boxes. Overlaps and casts work from the closest point of the core.
    /// </summary>
    internal struct PhysicsShape
    {
        public bool box;
        public Vector3 a, b, half;
        public Quaternion rotation;
        public float radius;

        private Vector3 Center => box ? a : (a + b) * 0.5f;

        private float Bound => (box ? half.magnitude : (b - a).magnitude * 0.5f) + radius;

        /// <summary>The point of the core nearest to p.</summary>
        public Vector3 Closest(Vector3 p)
        {
            if (box)
            {
                Vector3 l = Quaternion.Inverse(rotation) * (p - a);
                l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                return a + rotation * l;
            }
            Vector3 ab = b - a;
            float den = Vector3.Dot(ab, ab);
            return den < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / den);
        }

        /// <summary>Whether two shapes touch: alternating projections between the convex cores.</summary>
        public static bool Overlap(PhysicsShape s, PhysicsShape t)
        {
            float reach = s.radius + t.radius + 1e-3f;
            if ((s.Center - t.Center).magnitude > s.Bound + t.Bound) return false;
            if ((s.Closest(t.Center) - t.Center).magnitude <= reach) return true;
            Vector3 p = s.Center, q = t.Closest(p);
            for (int i = 0; i < 32 && (p - q).magnitude > reach; i++)
            {
                p = s.Closest(q);
                q = t.Closest(p);
            }
            return (p - q).magnitude <= reach;
        }

        /// <summary>
        /// First contact of a sphere of radius r (0 for a ray) moving from o along unit d up to max. The distance
        /// to the shape is convex along the ray, so Newton steps from the start never pass the first contact.
        /// A shape that already holds the start is not hit, as in Unity. The point lies on the shape's surface.
        /// </summary>
        public bool Cast(Vector3 o, Vector3 d, float r, float max, out float distance, out Vector3 point)
        {
            distance = 0f;
            point = o;
            for (int i = 0; i < 64; i++)
            {
                Vector3 x = o + d * distance, c = Closest(x), v = x - c;
                float len = v.magnitude, f = len - radius - r;
                if (f < 1e-4f)
                {
                    if (i == 0) return false;
                    point = len > 1e-6f ? c + v * (radius / len) : c;
                    return true;
                }
                float slope = Vector3.Dot(d, v) / len;
                if (slope > -1e-6f) return false;
                distance -= f / slope;
                if (distance > max) return false;
            }
            return false;
        }
    }
}
