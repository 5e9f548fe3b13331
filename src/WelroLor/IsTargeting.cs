/*
 * Behavior tree condition that checks the character's current AI target against a configured
 * target type. Components are cached once on awake. Each update reads the target fresh, returns
 * Failure when there is none, and otherwise compares identity or side.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskDescriptionAttribute("Is the entity targeting an entity of the following TargetType?"), TaskCategoryAttribute("Mighty")]
    public sealed class IsTargeting : Conditional
    {
        public TargetTypes m_targetType;

        GameCharacter m_currentCharacter;
        TargetableSide m_side;

        public override void OnAwake()
        {
            base.OnAwake();

            m_currentCharacter = GetComponent<GameCharacter>();
            m_side = GetComponent<Targetable>().Side;
        }

        public override TaskStatus OnUpdate()
        {
            var target = m_currentCharacter.TargetComponent.AITarget;
            // With no target the task fails, whatever target type is configured.
            if (target)
            {
                bool success = false;
                switch (m_targetType)
                {
                    case TargetTypes.None:
                        // None and Target both succeed for any target that passed the check above,
                        // so here they behave the same.
                        success = null != target;
                        break;
                    case TargetTypes.Self:
                        success = target == m_currentCharacter;
                        break;
                    case TargetTypes.Ally:
                        // Ally and Enemy compare against the side cached on awake, so a side
                        // change after awake is not seen.
                        success = m_side == target.Side;
                        break;
                    case TargetTypes.Enemy:
                        success = m_side != target.Side;
                        break;
                    case TargetTypes.Target:
                        success = null != target;
                        break;
                }

                return success ? TaskStatus.Success : TaskStatus.Failure;
            }

            return TaskStatus.Failure;
        }
    }
}
