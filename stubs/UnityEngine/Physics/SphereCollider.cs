// Stand-in for Unity (UnityEngine physics): a sphere collider (center, radius in local space).
namespace UnityEngine
{
    /// <summary>
    /// A sphere collider; the radius scales with the largest axis scale.
    /// </summary>
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override PhysicsShape GetShape()
        {
            Vector3 c = World(center, out _, out Vector3 s);
            return new PhysicsShape { a = c, b = c, radius = radius * System.Math.Max(s.x, System.Math.Max(s.y, s.z)) };
        }
    }
}
