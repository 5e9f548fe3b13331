/*
 * Behavior tree action that clears the entity's target by sending a null target through the
 * commands receiver. It succeeds at once.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    [TaskDescriptionAttribute("Set the target to null."), TaskCategoryAttribute("Mighty")]
    public sealed class LoseTarget : Action
    {
        public SharedCommandsReceiver m_commandReceiver;

        public override TaskStatus OnUpdate()
        {
            var invalidTarget = (Targetable)null;
            m_commandReceiver.Value.NotifySetTarget(invalidTarget);
            return TaskStatus.Success;
        }
    }
}
