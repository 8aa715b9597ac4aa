// Stand-in for Unity (UnityEngine): a ray (origin and unit direction).
namespace UnityEngine
{
    /// <summary>
    /// A half-line from origin along a normalised direction.
    /// </summary>
    public struct Ray
    {
        private Vector3 dir;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }

        public Vector3 origin { get; set; }
        public Vector3 direction { get => dir; set => dir = value.normalized; }

        public override string ToString() => $"Origin: {origin}, Dir: {dir}";
    }
}
