// Stand-in for Unity (UnityEngine physics): the result of a ray or sphere cast.
namespace UnityEngine
{
    /// <summary>
    /// A cast's hit: the point on the collider's surface, the distance travelled and the collider.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public float distance { get; set; }

        public Collider collider { get; internal set; }
    }
}
