/*
 * Behavior tree action that teleports the entity a set distance directly away from its AI target.
 * The destination is taken as the end of a nav mesh path, and the teleport is sent with the skill
 * index.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskCategoryAttribute("Mighty"), TaskDescriptionAttribute("Makes the entity teleport away or closer to its target.")]
    public sealed class TeleportAwayFromTarget : MightyAIAction
    {
        public int m_skillIndex;

        public SharedFloat m_distance = 1f;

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

            Vector3 dir = (pos - targetPos).normalized;
            // Example: a target 3 units east and a distance of 4 put the point 4 units west. A
            // negative distance moves toward the target instead.
            Vector3 teleportTarget = pos + dir*m_distance.Value;

            m_navMeshAgent.CalculatePath(teleportTarget, m_path);
            var pathSize = m_path.GetCornersNonAlloc(m_corners);
            if (pathSize >= 1)
            {
                // The last corner is where the computed path ends, and that point is used as the
                // landing spot.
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
