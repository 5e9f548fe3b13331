/*
 * Behavior-tree action that tells the commands receiver to kill the entity, with or without its
 * death animation, and succeeds on the same update.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
	[TaskDescription("Cause the entity to die.")]
	[TaskCategory("Mighty")]
	public sealed class Death : Action
	{
		public SharedCommandsReceiver m_commandReceiver;

		public SharedBool m_playDeathAnimation = true;

		public override TaskStatus OnUpdate()
		{
			m_commandReceiver.Value.NotifyDeath(m_playDeathAnimation.Value);

			return TaskStatus.Success;
		}
	}
}
