/*
 * Base for the AI actions, giving each one a shared commands receiver to send its orders through.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
    public class MightyAIAction : Action
    {
        public SharedCommandsReceiver m_commandsReceiver;

        public override void OnAwake()
        {
        }
    }
}
