/*
 * Behavior-tree action that requests a charge on the first update that finds an AI target, then
 * waits for the charge to end. It fails if there is no target at that point.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace WelroLor
{
	[TaskDescription("Makes the entity charge its target.")]
	[TaskCategory("Mighty")]
	public sealed class Charge : MightyAIAction
	{
        public int m_skillIndex;

		private GameCharacter	m_currentCharacter;
		private bool			m_chargeNotified;

		public SharedFloat m_chargeSpeedMultiplier = 1.0f;
		public SharedFloat m_prechargeDuration = 1.0f;

		public override void OnAwake()
		{
			base.OnAwake();
			m_currentCharacter = GetComponent<GameCharacter>();
		}

		public override void OnStart()
		{
			// Reset on every start so that each run of the task requests its own charge.
			m_chargeNotified = false;
		}

		public override TaskStatus OnUpdate()
		{
			// The target is checked only until the charge has been sent, so losing the target
			// afterwards does not fail the task.
			if (!m_chargeNotified)
			{
				Targetable target = m_currentCharacter.TargetComponent.AITarget;

				if (target == null)
				{
					return TaskStatus.Failure;
				}

				m_commandsReceiver.Value.NotifyCharge(m_skillIndex, m_prechargeDuration.Value, m_chargeSpeedMultiplier.Value);
				m_chargeNotified = true;
			}

			// If the charge has not begun by this check, the task succeeds at once.
			return m_currentCharacter.IsCharging ? TaskStatus.Running : TaskStatus.Success;
		}
	}
}
