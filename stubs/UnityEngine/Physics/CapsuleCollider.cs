// Stand-in for Unity (UnityEngine physics): a capsule collider (center, radius, height, direction axis 0=X 1=Y 2=Z).
namespace UnityEngine
{
    /// <summary>
    /// A capsule collider: a segment along the direction axis with a radius around it.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override PhysicsShape GetShape()
        {
            Vector3 c = World(center, out Quaternion q, out Vector3 s);
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float along = s[direction], across = direction == 0 ? System.Math.Max(s.y, s.z) : direction == 2 ? System.Math.Max(s.x, s.y) : System.Math.Max(s.x, s.z);
            float r = radius * across;
            Vector3 half = q * axis * System.Math.Max(0f, height * along * 0.5f - r);
            return new PhysicsShape { a = c + half, b = c - half, radius = r };
        }
    }
}
