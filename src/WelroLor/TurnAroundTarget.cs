/*
 * Behavior tree action that circles the entity around its AI target. A turn direction is drawn at
 * start. Each update steers toward a point one unit along the tangent, through the nav mesh, and
 * stays Running until no path is found. Movement stops when the task ends.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskCategoryAttribute("Mighty"), TaskDescriptionAttribute("Makes the entity turn around its target in a random dir.")]
    public sealed class TurnAroundTarget : Action
    {
        public SharedCommandsReceiver m_commandReceiver;

        GameCharacter m_currentCharacter;
        NavMeshAgent m_navMeshAgent;
        NavMeshPath m_path = new NavMeshPath();
        /// <summary>
        /// Two slots are enough because only the start corner and the next waypoint are read.
        /// </summary>
        Vector3[] m_corners = new Vector3[2];

        int m_turnDir;

        public override void OnAwake()
        {
            m_currentCharacter = GetComponent<GameCharacter>();
            m_navMeshAgent = GetComponent<NavMeshAgent>();
        }

        public override void OnStart()
        {
            // Picks one of the two tangent directions once per run, so it stays fixed until the
            // task restarts.
            m_turnDir = (Random.value > 0.5) ? 1 : -1;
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

            // Make the dir tangential instead of direct.
            dir = new Vector3(dir.z * m_turnDir, 0f, dir.x * -m_turnDir);

            // Dropping Y shortens the tangent when the heights differ, so it is normalized again
            // to keep a one-unit step.
            Vector3 teleportTarget = pos + dir.normalized;
            m_navMeshAgent.CalculatePath(teleportTarget, m_path);
            var pathSize = m_path.GetCornersNonAlloc(m_corners);
            // A heading needs a waypoint after the start corner. Otherwise the task fails.
            if (pathSize >= 2)
            {
                var nextPos = m_corners[1];
                dir = (nextPos - pos).normalized;
                m_commandReceiver.Value.NotifyMove(dir, 1.0f);
                return TaskStatus.Running;
            }
            else
            {
                return TaskStatus.Failure;
            }
        }

        public override void OnEnd()
        {
            m_commandReceiver.Value.NotifyStopMovement();
        }
    }
}
