/*
 * Behavior tree action that walks the entity toward its AI target on each update. It succeeds once
 * within the scaled minimum distance. Otherwise it plans a nav mesh path and steers toward the
 * first waypoint with a braking factor. Movement is stopped when the task ends.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskCategoryAttribute("Mighty"), TaskDescriptionAttribute("Makes the entity move to its target.")]
    public sealed class MoveToTarget : Action
    {
        public SharedCommandsReceiver m_commandReceiver;

        public SharedFloat m_minDistance;
        public SharedFloat m_multiplier = 1.0f;
        public SharedBool m_brakeWhenClose = true;
        public SharedFloat m_brakeIntensity = 5.0f;

        GameCharacter m_currentCharacter;
        NavMeshAgent m_navMeshAgent;
        NavMeshPath m_path = new NavMeshPath();
        /// <summary>
        /// Two slots are enough because only the path start and the next waypoint are read.
        /// </summary>
        Vector3[] m_corners = new Vector3[2];

        public override void OnAwake()
        {
            m_currentCharacter = GetComponent<GameCharacter>();
            m_navMeshAgent = GetComponent<NavMeshAgent>();
        }

        public override TaskStatus OnUpdate()
        {
            var target = m_currentCharacter.TargetComponent.AITarget;
            if (target == null)
            {
                return TaskStatus.Failure;
            }

            Vector3 pos = transform.position;
            Vector3 targetPos = target.transform.position;
            Vector3 dir = (targetPos - pos).normalized;

            float distance = (targetPos - pos).magnitude;
            // Example: a minimum distance of 2 and a multiplier of 1.5 give success at 3 units or
            // less.
            if (distance <= m_minDistance.Value * m_multiplier.Value)
            {
                return TaskStatus.Success;
            }
            else
            {
                // The factor falls linearly inside the brake intensity. Intensity 5 at distance
                // 2.5 gives 0.5, and at 5 or more it stays 1.
                float brakeFactor = (m_brakeWhenClose.Value) ? Mathf.Clamp01(distance / m_brakeIntensity.Value) : 1f;
                m_navMeshAgent.CalculatePath(targetPos, m_path);
                var pathSize = m_path.GetCornersNonAlloc(m_corners);
                // Corner 0 is the path start, so a heading needs at least two corners. Without a
                // usable path the task fails.
                if (pathSize >= 2)
                {
                    var nextPos = m_corners[1];
                    dir = (nextPos - pos).normalized;
                    m_commandReceiver.Value.NotifyMove(dir, brakeFactor);
                    return TaskStatus.Running;
                }
                else
                {
                    return TaskStatus.Failure;
                }
            }
        }

        /// <summary>
        /// Stops movement on every exit, whether success, failure or interruption.
        /// </summary>
        public override void OnEnd()
        {
            m_commandReceiver.Value.NotifyStopMovement();
        }
    }
}
