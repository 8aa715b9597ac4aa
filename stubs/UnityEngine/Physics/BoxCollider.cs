// Stand-in for Unity (UnityEngine physics): a box collider (center, size in local space).
namespace UnityEngine
{
    /// <summary>
    /// An oriented box collider.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override PhysicsShape GetShape()
        {
            Vector3 c = World(center, out Quaternion q, out Vector3 s);
            Vector3 h = Vector3.Scale(size, s) * 0.5f;
            return new PhysicsShape { box = true, a = c, b = c, rotation = q, half = new Vector3(System.Math.Abs(h.x), System.Math.Abs(h.y), System.Math.Abs(h.z)) };
        }
    }
}
