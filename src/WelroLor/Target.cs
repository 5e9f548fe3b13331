/*
 * Behavior tree action that picks a target on the side chosen by the target type and sends it to
 * the commands receiver. The side and the entity's own targetable are cached on awake. The scoring
 * rule ranks candidates by squared distance and gives the entity itself -1.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskDescriptionAttribute("Target the closest targetable entity of this TargetType."), TaskCategoryAttribute("Mighty")]
    public sealed class Target : Action
    {
        public SharedCommandsReceiver m_commandReceiver;

        public TargetTypes m_targetType;

        Targetable m_self;
        TargetableSide m_currentSide;

        TargetRule m_rule;

        public override void OnAwake()
        {
            m_currentSide = GetComponent<GameCharacter>().TargetComponent.CharacterSide;
            m_self = GetComponent<GameCharacter>().GetTargetable();
            m_rule = new TargetRule(GetBestTarget);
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
                    // Ally keeps the entity's own group: monsters pick monsters, and any other
                    // side picks heroes. Enemy takes the opposite.
                    targetSide = (m_currentSide == TargetableSide.Monster) ? TargetableSide.Monster : TargetableSide.Hero;
                    break;
                case TargetTypes.Enemy:
                    targetSide = (m_currentSide == TargetableSide.Monster) ? TargetableSide.Hero : TargetableSide.Monster;
                    break;
            }

            var target = MightyTargetManager.GetTarget(transform, targetSide, m_rule);
            if (null == target)
                return TaskStatus.Failure;

            m_commandReceiver.Value.NotifySetTarget(target);

            return TaskStatus.Success;
        }

        private float GetBestTarget(Transform origin, Targetable target)
        {
            // The entity itself scores -1, apart from every real distance, which can never be
            // negative.
            if (target == origin || target == m_self)
            {
                return -1;
            }

            // Squared distance keeps the same ranking as true distance without a square root.
            return (origin.position - target.transform.position).sqrMagnitude;
        }
    }
}
