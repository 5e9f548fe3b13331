/*
 * Behavior-tree condition that succeeds while the character reports itself alive.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
	[TaskDescription("Is the entity alive?")]
	[TaskCategory("Mighty")]
	public sealed class IsAlive : Conditional
	{
		private GameCharacter m_character;

		public override void OnAwake()
		{
			m_character = GetComponent<GameCharacter>();
		}

		public override TaskStatus OnUpdate()
		{
			return m_character.IsAlive() ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
}
