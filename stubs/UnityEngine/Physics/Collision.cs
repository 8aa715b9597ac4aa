// Stand-in for Unity (UnityEngine physics): what OnCollisionEnter/Stay/Exit receive about the other collider.
namespace UnityEngine
{
    /// <summary>
    /// The other side of a contact: its collider, and its rigidbody's object (else the collider's object).
    /// </summary>
    public class Collision
    {
        internal Collision(Collider other, Rigidbody body)
        {
            collider = other;
            gameObject = body != null ? body.gameObject : other.gameObject;
        }

        public Collider collider { get; }

        public GameObject gameObject { get; }
    }
}
