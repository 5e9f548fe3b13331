/*
 * Behavior-tree action that sends one skill request, with the configured skill index and
 * always-cast flag, when the task starts. It then reports Running while the character is acting
 * and Success afterwards.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Make the entity cast a skill.")]
	public sealed class CastSkill : MightyAIAction
	{
		public SharedInt m_skillIndex;
		private GameCharacter m_currentCharacter;

		public SharedBool m_alwaysCast = false;

		public override void OnAwake()
		{
			base.OnAwake();
			m_currentCharacter = GetComponent<GameCharacter>();
		}

		public override void OnStart()
		{
			// Sent once per run, regardless of whether the character is already acting.
			m_commandsReceiver.Value.NotifySkill(m_skillIndex.Value, m_alwaysCast.Value);
		}

		public override TaskStatus OnUpdate()
		{
			return m_currentCharacter.IsActing ? TaskStatus.Running : TaskStatus.Success;
		}
	}
}
