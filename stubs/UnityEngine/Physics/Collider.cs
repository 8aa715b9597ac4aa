// Stand-in for Unity (UnityEngine physics): the base of collider shapes that the physics step and queries test.
namespace UnityEngine
{
    /// <summary>
    /// A collider: enabled and isTrigger as set; registers itself with the physics stand-in when created.
    /// </summary>
    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool isTrigger;
        protected Collider()
        {
            Physics.Register(this);
        }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        /// <summary>The shape in world space, for overlap tests and casts.</summary>
        internal abstract PhysicsShape GetShape();

        /// <summary>A local point in world space; also gives the world rotation and the accumulated scale.</summary>
        internal Vector3 World(Vector3 local, out Quaternion rotation, out Vector3 scale)
        {
            Transform t = transform;
            rotation = t.rotation;
            scale = Vector3.one;
            for (Transform p = t; p != null; p = p.parent)
            {
                scale = Vector3.Scale(scale, p.localScale);
            }
            scale = new Vector3(System.Math.Abs(scale.x), System.Math.Abs(scale.y), System.Math.Abs(scale.z));
            return t.position + rotation * Vector3.Scale(local, scale);
        }
    }
}
