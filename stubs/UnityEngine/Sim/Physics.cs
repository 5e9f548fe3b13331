// Stand-in for the Unity engine: Physics (raycasts against collider bounds, the layer collision matrix, and the per-frame step that moves rigidbodies and sends trigger and collision messages) and RaycastHit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        private Vector3 m_point;
        private Collider m_collider;

        internal RaycastHit(Vector3 point, Collider collider)
        {
            m_point = point;
            m_collider = collider;
        }

        public Vector3 point { get { return m_point; } }

        public Collider collider { get { return m_collider; } }
    }

    /// <summary>
    /// Every collider is its world-aligned bounds. Each frame, after FixedUpdate, InternalStep moves
    /// the rigidbodies, then sends OnTriggerEnter/OnTriggerExit when a trigger and another collider
    /// start or stop overlapping (one of the two moved by a Rigidbody or CharacterController), and
    /// OnCollisionEnter when a Rigidbody's solid collider starts touching another solid one.
    /// </summary>
    public class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        private static readonly bool[,] s_ignoredLayers = new bool[32, 32];
        private static HashSet<(int, int)> s_triggerPairs = new HashSet<(int, int)>();
        private static HashSet<(int, int)> s_collisionPairs = new HashSet<(int, int)>();
        private static int s_lastFrame;

        // The player loop's Reset starts the frame count again: the layer matrix and contacts go back to their start too.
        private static void CheckReset()
        {
            int frame = Time.frameCount;
            if (frame < s_lastFrame)
            {
                Array.Clear(s_ignoredLayers, 0, s_ignoredLayers.Length);
                s_triggerPairs = new HashSet<(int, int)>();
                s_collisionPairs = new HashSet<(int, int)>();
            }
            s_lastFrame = frame;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                Debug.LogError("IgnoreLayerCollision: layer numbers must be between 0 and 31");
                return;
            }
            CheckReset();
            s_ignoredLayers[layer1, layer2] = ignore;
            s_ignoredLayers[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            CheckReset();
            return s_ignoredLayers[layer1 & 31, layer2 & 31];
        }

        // ---- raycasts ----

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            RaycastHit hitInfo;
            return Cast(origin, direction, maxDistance, layerMask, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, maxDistance, layerMask, out hitInfo);
        }

        // The nearest collider whose bounds the ray enters within maxDistance; as in the engine, a
        // collider the ray starts inside is not hit.
        private static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            if (direction.sqrMagnitude < 1e-12f)
            {
                return false;
            }
            Ray ray = new Ray(origin, direction);
            float best = float.PositiveInfinity;
            foreach (Collider collider in LiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                Bounds bounds = collider.bounds;
                float distance;
                if (bounds.Contains(origin) || !bounds.IntersectRay(ray, out distance))
                {
                    continue;
                }
                if (distance <= maxDistance && distance < best)
                {
                    best = distance;
                    hitInfo = new RaycastHit(ray.GetPoint(distance), collider);
                }
            }
            return !float.IsPositiveInfinity(best);
        }

        // ---- movement checks for CharacterController ----

        // How far (signed, at most `amount`) the mover can go along one axis from `from` before it
        // enters a solid collider it is not already inside; blocker is that collider, or null.
        internal static float SweepAxis(Collider mover, List<Collider> candidates, Vector3 from, int axis, float amount, out Collider blocker)
        {
            blocker = null;
            Bounds before = mover.ComputeBounds(from);
            Vector3 to = from;
            to[axis] += amount;
            Bounds swept = before;
            swept.Encapsulate(mover.ComputeBounds(to));
            Transform moverTransform = mover.transform;
            int moverLayer = mover.gameObject.layer;
            float allowed = amount;
            const float skin = 0.001f;
            foreach (Collider other in candidates)
            {
                if (other.isTrigger || ReferenceEquals(other, mover) || other.transform.IsChildOf(moverTransform))
                {
                    continue;
                }
                if (GetIgnoreLayerCollision(moverLayer, other.gameObject.layer))
                {
                    continue;
                }
                Bounds otherBounds = other.bounds;
                if (!Penetrates(swept, otherBounds) || Penetrates(before, otherBounds))
                {
                    continue;
                }
                float gap = amount > 0.0f ? otherBounds.min[axis] - before.max[axis] : otherBounds.max[axis] - before.min[axis];
                float travel = amount > 0.0f ? Mathf.Max(0.0f, gap - skin) : Mathf.Min(0.0f, gap + skin);
                if (Mathf.Abs(travel) < Mathf.Abs(allowed))
                {
                    allowed = travel;
                    blocker = other;
                }
            }
            return allowed;
        }

        // Overlap with depth on every axis (boxes that only touch do not block).
        private static bool Penetrates(Bounds a, Bounds b)
        {
            Vector3 aMin = a.min;
            Vector3 aMax = a.max;
            Vector3 bMin = b.min;
            Vector3 bMax = b.max;
            return aMin.x < bMax.x && aMax.x > bMin.x && aMin.y < bMax.y && aMax.y > bMin.y && aMin.z < bMax.z && aMax.z > bMin.z;
        }

        // ---- the step ----

        internal static List<Collider> LiveColliders()
        {
            List<Collider> result = new List<Collider>();
            foreach (Object found in Object.FindObjects(typeof(Collider), false, false))
            {
                Collider collider = (Collider)found;
                if (collider.IsLive())
                {
                    result.Add(collider);
                }
            }
            return result;
        }

        // Called by the player loop once a frame, after FixedUpdate.
        internal static void InternalStep()
        {
            CheckReset();
            float deltaTime = Time.deltaTime;
            foreach (Object found in Object.FindObjects(typeof(Rigidbody), false, false))
            {
                ((Rigidbody)found).Simulate(deltaTime);
            }

            List<Collider> colliders = LiveColliders();
            int count = colliders.Count;
            Bounds[] bounds = new Bounds[count];
            Rigidbody[] bodies = new Rigidbody[count];
            bool[] moving = new bool[count];
            for (int i = 0; i < count; i++)
            {
                bounds[i] = colliders[i].bounds;
                bodies[i] = colliders[i].attachedRigidbodyInternal;
                if (bodies[i] != null && bodies[i].m_lastStepMotion != Vector3.zero)
                {
                    // A moving body is tested along the whole way it went this step.
                    bounds[i].Encapsulate(colliders[i].ComputeBounds(colliders[i].transform.position - bodies[i].m_lastStepMotion));
                }
                moving[i] = bodies[i] != null || colliders[i] is CharacterController || colliders[i].gameObject.GetComponent<CharacterController>() != null;
            }

            HashSet<(int, int)> triggerPairs = new HashSet<(int, int)>();
            HashSet<(int, int)> collisionPairs = new HashSet<(int, int)>();
            List<Action> messages = new List<Action>();
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    if (ReferenceEquals(a.gameObject, b.gameObject) || (bodies[i] != null && ReferenceEquals(bodies[i], bodies[j])))
                    {
                        continue;
                    }
                    if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer))
                    {
                        continue;
                    }
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (trigger ? !(moving[i] || moving[j]) : (bodies[i] == null && bodies[j] == null))
                    {
                        continue;
                    }
                    (int, int) key = PairKey(a, b);
                    bool overlapping = bounds[i].Intersects(bounds[j]);
                    if (trigger)
                    {
                        if (overlapping)
                        {
                            triggerPairs.Add(key);
                            if (!s_triggerPairs.Contains(key))
                            {
                                QueuePairMessage(messages, "OnTriggerEnter", a, b, bodies[i], bodies[j], false);
                            }
                        }
                        else if (s_triggerPairs.Contains(key))
                        {
                            QueuePairMessage(messages, "OnTriggerExit", a, b, bodies[i], bodies[j], false);
                        }
                    }
                    else if (overlapping)
                    {
                        collisionPairs.Add(key);
                        if (!s_collisionPairs.Contains(key))
                        {
                            QueuePairMessage(messages, "OnCollisionEnter", a, b, bodies[i], bodies[j], true);
                        }
                    }
                }
            }
            // Pairs whose collider went away or was switched off end without a message, as in the engine.
            s_triggerPairs = triggerPairs;
            s_collisionPairs = collisionPairs;

            foreach (Action message in messages)
            {
                message();
            }
        }

        private static (int, int) PairKey(Collider a, Collider b)
        {
            int idA = a.GetInstanceID();
            int idB = b.GetInstanceID();
            return idA < idB ? (idA, idB) : (idB, idA);
        }

        // Each side hears about the other: the collider's object, and its Rigidbody's object when that is another one.
        private static void QueuePairMessage(List<Action> messages, string name, Collider a, Collider b, Rigidbody bodyA, Rigidbody bodyB, bool collision)
        {
            messages.Add(() => Deliver(name, a, bodyA, collision ? (object)new Collision(b) : b));
            messages.Add(() => Deliver(name, b, bodyB, collision ? (object)new Collision(a) : a));
        }

        private static void Deliver(string name, Collider receiver, Rigidbody body, object argument)
        {
            if (!Object.IsAlive(receiver) || receiver.gameObject == null)
            {
                return;
            }
            GameObject target = receiver.gameObject;
            target.InternalSendMessage(name, argument);
            if (body != null && Object.IsAlive(body) && !ReferenceEquals(body.gameObject, target))
            {
                body.gameObject.InternalSendMessage(name, argument);
            }
        }
    }
}
