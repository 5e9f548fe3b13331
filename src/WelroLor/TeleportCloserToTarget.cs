/*
 * Behavior tree action that teleports the entity toward its AI target. It goes no farther than the
 * maximum distance and stops the minimum distance short of the target. The entity then faces the
 * target and the teleport is sent.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskCategoryAttribute("Mighty"), TaskDescriptionAttribute("Makes the entity teleport closer to its target. Max Distance is the further away it can teleport, Min Distance is the closest to its target (to avoid collision)")]
    public sealed class TeleportCloserToTarget : MightyAIAction
    {
        public int m_skillIndex;

        public SharedFloat m_minDistance = 2f;
        public SharedFloat m_maxDistance = 2f;

        GameCharacter m_currentCharacter;
        NavMeshAgent m_navMeshAgent;
        NavMeshPath m_path = new NavMeshPath();
        Vector3[] m_corners = new Vector3[10];

        public override void OnStart()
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

            float distance = (pos - targetPos).magnitude;
            // Example: at 10 units with min 2 and max 2, min(2, 8) gives 2. At 3 units it gives 1.
            float teleportDist = Mathf.Min(m_maxDistance.Value, distance - m_minDistance.Value);
            // Steps of 0.1 or less fail without teleporting. This includes negative steps when the
            // entity is already inside the minimum distance.
            if (teleportDist <= 0.1f)
            {
                return TaskStatus.Failure;
            }

            Vector3 dir = (targetPos - pos).normalized;
            Vector3 teleportTarget = pos + dir*teleportDist;

            m_navMeshAgent.CalculatePath(teleportTarget, m_path);
            var pathSize = m_path.GetCornersNonAlloc(m_corners);
            if (pathSize >= 1)
            {
                // The turn toward the target is requested before the teleport command.
                m_commandsReceiver.Value.NotifyTurnToTarget(target);

                // The path's last corner is used as the landing point.
                m_commandsReceiver.Value.NotifyTeleport(m_skillIndex, m_corners[pathSize - 1]);
                return TaskStatus.Success;
            }
            else
            {
                return TaskStatus.Failure;
            }
        }
    }
}
