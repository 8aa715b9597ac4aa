// Stand-in for Unity (UnityEngine.AI): a navmesh that is one flat floor at y 0 everywhere.
namespace UnityEngine.AI
{
    /// <summary>
    /// Navmesh queries on an open flat floor at y 0: a sample answers the floor point under or over the point given
    /// (none farther than maxDistance) and every path is complete and straight.
    /// </summary>
    public static class NavMesh
    {
        private static readonly string[] areas = { "Walkable", "Not Walkable", "Jump", "Floor" };

        /// <summary>The area index of a name (Unity's built-in ones and the game's), or -1.</summary>
        public static int GetAreaFromName(string areaName) => System.Array.IndexOf(areas, areaName);

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            bool found = Mathf.Abs(sourcePosition.y) <= maxDistance;
            hit = new NavMeshHit { position = found ? new Vector3(sourcePosition.x, 0f, sourcePosition.z) : Vector3.one * Mathf.Infinity };
            return found;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    /// <summary>The result of a navmesh sample.</summary>
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    /// <summary>A path computed by NavMesh.CalculatePath.</summary>
    public class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    /// <summary>Whether a path reaches its target.</summary>
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }
}
