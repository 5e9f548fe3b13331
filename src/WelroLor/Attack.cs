/*
 * Behavior-tree action that asks the shared commands receiver for an attack, but only if the
 * character is not already acting. It stays Running while the character acts and succeeds once it
 * stops.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Make the entity attack.")]
	public sealed class Attack : MightyAIAction
	{
		private GameCharacter m_currentCharacter;

		public override void OnAwake()
		{
			base.OnAwake();
			m_currentCharacter = GetComponent<GameCharacter>();
		}

		public override void OnStart()
		{
			if (!m_currentCharacter.IsActing)
			{
				m_commandsReceiver.Value.NotifyAttack();
			}
		}

		public override TaskStatus OnUpdate()
		{
			return m_currentCharacter.IsActing ? TaskStatus.Running : TaskStatus.Success;
		}
	}
}
