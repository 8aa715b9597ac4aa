// Stand-in for Unity (UnityEngine physics): a body whose velocity moves its transform each physics step; no gravity, no responses.
namespace UnityEngine
{
    /// <summary>
    /// A rigidbody: velocity moves the transform each physics step unless kinematic, except along frozen position axes.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public RigidbodyInterpolation interpolation;
        public RigidbodyConstraints constraints;

        public Rigidbody()
        {
            Physics.Register(this);
        }

        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        /// <summary>A continuous force over one physics step on a body of mass 1.</summary>
        public void AddForce(Vector3 force)
        {
            if (!isKinematic) velocity += force * Time.fixedDeltaTime;
        }

        internal void Move(float dt)
        {
            if (isKinematic) return;
            Vector3 v = velocity * dt;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            transform.position += v;
        }
    }

    /// <summary>How a body's drawn pose follows the physics steps (kept only).</summary>
    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    /// <summary>Axes a body may not move or turn along; frozen position axes are honoured.</summary>
    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }
}
