/*
 * Behavior tree action that asks the commands receiver to face the current AI target. It fails
 * when there is no target and succeeds right after sending the request.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskCategoryAttribute("Mighty"), TaskDescriptionAttribute("Make the entity rotate to face its target.")]
    public sealed class TurnToTarget : MightyAIAction
    {
        GameCharacter m_currentCharacter;

        public override void OnAwake()
        {
            base.OnAwake();
            // The character is cached once, and the target is read fresh on each update.
            m_currentCharacter = GetComponent<GameCharacter>();
        }

        public override TaskStatus OnUpdate()
        {
            var target = m_currentCharacter.TargetComponent.AITarget;
            if (target == null)
            {
                return TaskStatus.Failure;
            }

            m_commandsReceiver.Value.NotifyTurnToTarget(target);
            return TaskStatus.Success;
        }
    }
}
