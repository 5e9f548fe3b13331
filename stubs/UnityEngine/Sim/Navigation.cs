// Stand-in for the Unity engine: NavMeshAgent, NavMeshObstacle, NavMeshPath and their enums (5.4-era, in UnityEngine); no navmesh is baked, so every path is a straight line.
namespace UnityEngine
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathInvalid = 2
    }

    public enum NavMeshObstacleShape
    {
        Capsule = 0,
        Box = 1
    }

    /// <summary>
    /// A path as corners; the stand-in's paths go straight from the start to the target.
    /// </summary>
    public sealed class NavMeshPath
    {
        internal Vector3[] m_corners = new Vector3[0];
        internal NavMeshPathStatus m_status = NavMeshPathStatus.PathInvalid;

        public NavMeshPath()
        {
        }

        public int GetCornersNonAlloc(Vector3[] results)
        {
            int count = System.Math.Min(results.Length, m_corners.Length);
            System.Array.Copy(m_corners, results, count);
            return count;
        }

        internal void SetStraight(Vector3 from, Vector3 to)
        {
            m_corners = new Vector3[] { from, to };
            m_status = NavMeshPathStatus.PathComplete;
        }
    }

    /// <summary>
    /// Walks its object straight towards its destination at `speed` units a second of scaled game
    /// time, turning it to face where it goes, and stops there.
    /// </summary>
    public sealed class NavMeshAgent : Behaviour
    {
        private float m_speed = 3.5f;
        private float m_radius = 0.5f;
        private bool m_hasPath;
        private Vector3 m_destination;
        private Vector3 m_velocity;

        public Vector3 destination
        {
            get { return m_hasPath ? m_destination : transform.position; }
            set
            {
                m_destination = value;
                m_hasPath = true;
            }
        }

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public float radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }

        public Vector3 velocity
        {
            get { return m_velocity; }
        }

        public NavMeshPathStatus pathStatus
        {
            get { return NavMeshPathStatus.PathComplete; }
        }

        /// <summary>
        /// Straight-line distance left to the destination; 0 without a path.
        /// </summary>
        public float remainingDistance
        {
            get { return m_hasPath ? Vector3.Distance(transform.position, m_destination) : 0.0f; }
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            if (path == null)
            {
                return false;
            }
            path.SetStraight(transform.position, targetPosition);
            return true;
        }

        public void ResetPath()
        {
            m_hasPath = false;
            m_velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        private void OnDisable()
        {
            ResetPath();
        }

        private void Update()
        {
            if (!m_hasPath)
            {
                return;
            }
            float deltaTime = Time.deltaTime;
            Vector3 position = transform.position;
            Vector3 toTarget = m_destination - position;
            float distance = toTarget.magnitude;
            float step = m_speed * deltaTime;
            if (distance <= 0.0001f)
            {
                m_velocity = Vector3.zero;
                return;
            }
            Vector3 direction = toTarget / distance;
            if (step <= 0.0f)
            {
                m_velocity = Vector3.zero;
                return;
            }
            Vector3 next = step >= distance ? m_destination : position + direction * step;
            transform.position = next;
            m_velocity = deltaTime > 0.0f ? (next - position) / deltaTime : Vector3.zero;
            Vector3 flat = new Vector3(direction.x, 0.0f, direction.z);
            if (flat.sqrMagnitude > 0.000001f)
            {
                transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }

    /// <summary>
    /// Keeps its shape settings; with no navmesh there is nothing to carve.
    /// </summary>
    public sealed class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Capsule;
        public Vector3 size { get; set; } = Vector3.one;
    }
}
