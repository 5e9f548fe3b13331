/*
 * Behavior tree action that asks the commands receiver to start preparing a skill with the
 * configured timings. It then stays Running while the character reports that it is preparing.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskCategoryAttribute("Mighty"), TaskDescriptionAttribute("Make the entity prepare its attack. (used to spawn a decal on the floor)")]
    public sealed class PrepareAction : MightyAIAction
    {
        public PrepareActionType m_actionType;

        public SharedInt m_skillIndex;

        public SharedFloat m_prechargeDuration = 1f;
        public SharedFloat m_loopDuration = 1f;
        public SharedBool m_hasPrechargeAnimation = true;

        GameCharacter m_character;

        public override void OnStart()
        {
            m_character = GetComponent<GameCharacter>();

            m_commandsReceiver.Value.NotifyPrepareAction(m_actionType, m_skillIndex.Value, m_prechargeDuration.Value, m_loopDuration.Value, m_hasPrechargeAnimation.Value);
        }

        public override TaskStatus OnUpdate()
        {
            // If preparation is not under way by the first update, the task succeeds at once.
            if (m_character.IsPreparingSkill)
            {
                return TaskStatus.Running;
            }
            return TaskStatus.Success;
        }
    }
}
