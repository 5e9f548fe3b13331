// Stand-in for the Unity engine: Collider, BoxCollider, CharacterController, Rigidbody, CollisionFlags, Collision, ControllerColliderHit (boxes only: every collider is its world-aligned bounds).
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4,
    }

    /// <summary>
    /// A collision volume. The stand-in treats every collider as the world-aligned box around its
    /// shape (bounds), from its transform and its own size and center.
    /// </summary>
    public class Collider : Component
    {
        private bool m_enabled = true;
        private bool m_isTrigger;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool isTrigger
        {
            get { return m_isTrigger; }
            set { m_isTrigger = value; }
        }

        /// <summary>
        /// The world-aligned box around the collider; empty while it is off, as in the engine.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                if (!IsLive())
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                return ComputeBounds(transform.position);
            }
        }

        // The shape in local space, as a box.
        internal virtual void GetLocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.one;
        }

        // The bounds the collider would have with its object at that position (same rotation and scale).
        internal Bounds ComputeBounds(Vector3 position)
        {
            Vector3 center;
            Vector3 size;
            GetLocalBox(out center, out size);
            Transform t = transform;
            Vector3 offset = position - t.position;
            Vector3 half = size * 0.5f;
            Vector3 first = t.TransformPoint(center - half) + offset;
            Vector3 lo = first;
            Vector3 hi = first;
            for (int corner = 1; corner < 8; corner++)
            {
                Vector3 local = new Vector3(
                    (corner & 1) != 0 ? half.x : -half.x,
                    (corner & 2) != 0 ? half.y : -half.y,
                    (corner & 4) != 0 ? half.z : -half.z);
                Vector3 world = t.TransformPoint(center + local) + offset;
                lo = Vector3.Min(lo, world);
                hi = Vector3.Max(hi, world);
            }
            Bounds result = new Bounds();
            result.SetMinMax(lo, hi);
            return result;
        }

        internal bool IsLive()
        {
            return m_enabled && Object.IsAlive(this) && gameObject != null && gameObject.activeInHierarchy;
        }

        // The Rigidbody that moves this collider: on its object or a parent.
        internal Rigidbody attachedRigidbodyInternal
        {
            get { return gameObject.GetComponentInParent<Rigidbody>(); }
        }
    }

    public sealed class BoxCollider : Collider
    {
        private Vector3 m_size = Vector3.one;
        private Vector3 m_center = Vector3.zero;

        public Vector3 size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        internal override void GetLocalBox(out Vector3 center, out Vector3 size)
        {
            center = m_center;
            size = m_size;
        }
    }

    /// <summary>
    /// Moves its object by Move(motion), axis by axis, stopping against a solid (non-trigger)
    /// collider it was not already inside; the contact is reported to its object as
    /// OnControllerColliderHit. Colliders on its own object and children are not obstacles.
    /// </summary>
    public sealed class CharacterController : Collider
    {
        private float m_radius = 0.5f;
        private float m_height = 2.0f;
        private Vector3 m_center = Vector3.zero;

        public float radius
        {
            get { return m_radius; }
            set { m_radius = Mathf.Max(0.0f, value); }
        }

        public float height
        {
            get { return m_height; }
            set { m_height = Mathf.Max(0.0f, value); }
        }

        public Vector3 center
        {
            get { return m_center; }
            set { m_center = value; }
        }

        internal override void GetLocalBox(out Vector3 center, out Vector3 size)
        {
            center = m_center;
            float diameter = m_radius * 2.0f;
            size = new Vector3(diameter, Mathf.Max(m_height, diameter), diameter);
        }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!IsLive())
            {
                Debug.LogError("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            CollisionFlags flags = CollisionFlags.None;
            Collider hitCollider = null;
            Vector3 position = transform.position;
            List<Collider> candidates = Physics.LiveColliders();
            for (int axis = 0; axis < 3; axis++)
            {
                float amount = motion[axis];
                if (amount == 0.0f)
                {
                    continue;
                }
                Collider blocker;
                float allowed = Physics.SweepAxis(this, candidates, position, axis, amount, out blocker);
                position[axis] += allowed;
                if (blocker == null)
                {
                    continue;
                }
                hitCollider = blocker;
                if (axis == 1)
                {
                    flags |= amount < 0.0f ? CollisionFlags.Below : CollisionFlags.Above;
                }
                else
                {
                    flags |= CollisionFlags.Sides;
                }
            }
            transform.position = position;
            if (hitCollider != null)
            {
                Vector3 ownCenter = ComputeBounds(position).center;
                ControllerColliderHit hit = new ControllerColliderHit(hitCollider.bounds.ClosestPoint(ownCenter));
                gameObject.InternalSendMessage("OnControllerColliderHit", hit);
            }
            return flags;
        }
    }

    /// <summary>
    /// Moves its object by its velocity each physics step; AddForce changes the velocity at the next
    /// step (force / mass x step, mass 1). Gravity and drag are not simulated.
    /// </summary>
    public sealed class Rigidbody : Component
    {
        private Vector3 m_velocity;
        private Vector3 m_pendingForce;
        private const float k_mass = 1.0f;

        // How far the last physics step moved the object (its colliders are tested along that path).
        internal Vector3 m_lastStepMotion;

        public Vector3 velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; }
        }

        public void AddForce(Vector3 force)
        {
            m_pendingForce += force;
        }

        internal void Simulate(float deltaTime)
        {
            m_velocity += m_pendingForce / k_mass * deltaTime;
            m_pendingForce = Vector3.zero;
            m_lastStepMotion = m_velocity * deltaTime;
            if (m_lastStepMotion != Vector3.zero)
            {
                transform.position = transform.position + m_lastStepMotion;
            }
        }
    }

    /// <summary>
    /// A contact between a moving Rigidbody's collider and another solid collider.
    /// </summary>
    public class Collision
    {
        private readonly Collider m_collider;

        internal Collision(Collider other)
        {
            m_collider = other;
        }

        /// <summary>
        /// The other collider.
        /// </summary>
        public Collider collider { get { return m_collider; } }
    }

    /// <summary>
    /// What a CharacterController touched while moving.
    /// </summary>
    public class ControllerColliderHit
    {
        private readonly Vector3 m_point;

        internal ControllerColliderHit(Vector3 point)
        {
            m_point = point;
        }

        /// <summary>
        /// The contact point in world space.
        /// </summary>
        public Vector3 point { get { return m_point; } }
    }
}
