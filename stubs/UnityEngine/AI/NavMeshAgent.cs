// Stand-in for Unity (UnityEngine.AI): an agent that walks straight to its destination on a flat floor.
namespace UnityEngine.AI
{
    /// <summary>
    /// A navigation agent: in its Update it walks on the horizontal plane straight to its destination at its
    /// speed, stopping at stoppingDistance; velocity is what it walks at (zero when it stands).
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        private Vector3 destination;
        private bool hasPath;

        public Vector3 velocity { get; set; }

        public bool pathPending => false;

        public float remainingDistance => hasPath ? Flat(destination - transform.position).magnitude : 0f;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
        }

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        private void Update()
        {
            Vector3 to = Flat(destination - transform.position);
            float left = to.magnitude - stoppingDistance;
            if (!hasPath || left <= 1e-4f || speed <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 dir = to.normalized;
            velocity = dir * speed;
            transform.position += dir * Mathf.Min(speed * Time.deltaTime, left);
        }
    }
}
