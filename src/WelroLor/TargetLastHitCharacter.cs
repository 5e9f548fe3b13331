/*
 * Behavior tree action that targets a character of the chosen side according to how recently it
 * was hit, among those within the minimum distance. The side and the scoring rule are set on
 * awake. A picked character with a zero hit timestamp fails the task.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskCategoryAttribute("Mighty"), TaskDescriptionAttribute("Makes the entity target the latest hit character of the specified type (ally / ennemy).")]
    public class TargetLastHitCharacter : MightyAIAction
    {
        public TargetTypes m_targetType;
        public SharedFloat m_minDistance;

        TargetableSide m_currentSide;

        TargetRule m_rule;

        public override void OnAwake()
        {
            base.OnAwake();

            m_currentSide = GetComponent<GameCharacter>().TargetComponent.CharacterSide;
            m_rule = new TargetRule(GetLastHitTargetable);
        }

        public override TaskStatus OnUpdate()
        {
            var targetSide = TargetableSide.None;
            switch (m_targetType)
            {
                case TargetTypes.None:
                case TargetTypes.Self:
                    Debug.LogError("Task Target cannot target " + m_targetType);
                    return TaskStatus.Failure;
                case TargetTypes.Ally:
                    targetSide = (m_currentSide == TargetableSide.Monster) ? TargetableSide.Monster : TargetableSide.Hero;
                    break;
                case TargetTypes.Enemy:
                    targetSide = (m_currentSide == TargetableSide.Monster) ? TargetableSide.Hero : TargetableSide.Monster;
                    break;
            }

            var target = MightyTargetManager.GetTarget(transform, targetSide, m_rule);
            // A zero timestamp is treated as never hit, so that character is refused even if it is
            // in range.
            if (null == target || target.GetHitTimeStamp() == 0f)
                return TaskStatus.Failure;

            m_commandsReceiver.Value.NotifySetTarget(target);

            return TaskStatus.Success;
        }

        /// <summary>
        /// Targets within m_minDistance score by time since their last hit, lower being more
        /// recent; targets outside it score -1, which the target manager rejects.
        /// </summary>
        private float GetLastHitTargetable(Transform origin, Targetable target)
        {
            float hitTimeStamp = target.GetHitTimeStamp();
            // Example: a hit at 10 s read at 12.5 s gives 2.5.
            float timeDiff = Time.time - hitTimeStamp;

            float dist = (origin.position - target.transform.position).sqrMagnitude;
            // Both sides are squared. A minimum of 3 gives a limit of 9, which matches the
            // sqrMagnitude above.
            if (dist <= Mathf.Pow(m_minDistance.Value, 2))
            {
                return timeDiff;
            }

            return -1;
        }
    }
}
