/*
 * Behavior-tree condition that succeeds when the angle between the entity's forward axis and the
 * direction to its AI target is small enough. With no target it fails.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Is the entity facing its target?")]
	public sealed class IsFacingTarget : Conditional
	{
		public float m_dotThreshold = 1.0f;

		private GameCharacter m_currentCharacter;

		public override void OnAwake()
		{
			base.OnAwake();
			m_currentCharacter = GetComponent<GameCharacter>();
		}

		public override TaskStatus OnUpdate()
		{
			Targetable target = m_currentCharacter.TargetComponent.AITarget;
			if (target)
			{
				Vector3 toTarget = (transform.position - target.transform.position).normalized;
				Vector3 forward = -transform.forward;

				// Both vectors are negated, so this equals the dot of forward with the direction
				// to the target. The default threshold of 1 passes only exact alignment, while 0.5
				// accepts up to 60 degrees.
				float agentForwardDot = Vector3.Dot(toTarget, forward);

				if (agentForwardDot >= m_dotThreshold)
					return TaskStatus.Success;
				else
					return TaskStatus.Failure;
			}
			else
				return TaskStatus.Failure;
		}
	}
}
