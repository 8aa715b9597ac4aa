// Stand-in for Unity (UnityEngine): editor gizmo drawing, which has no editor here and does nothing.
namespace UnityEngine
{
    /// <summary>
    /// Editor-only drawing; the calls do nothing.
    /// </summary>
    public static class Gizmos
    {
        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}
