/*
 * Behavior-tree condition that succeeds when an entity of the chosen kind lies within the
 * detection range, scaled by the multiplier. For the Target kind it checks only the character's
 * current AI target. For Ally and Enemy it asks the target manager, passing GetClosestEntity as
 * the range rule.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace WelroLor
{
	[TaskCategory("Mighty")]
	[TaskDescription("Is the entity detecting an entity of this TargetType and in this range?")]
	public sealed class Detect : Conditional
	{
		public TargetTypes m_targetType;
		public SharedFloat m_detectRange;

		public SharedFloat m_multiplier = 1.0f;

		private GameCharacter m_currentCharacter;
		private TargetRule m_rule;

		public override void OnAwake()
		{
			m_currentCharacter = GetComponent<GameCharacter>();

			m_rule = new TargetRule(GetClosestEntity);
		}

		public override TaskStatus OnUpdate()
		{
			if (m_targetType == TargetTypes.Target)
			{
				Targetable targetedEntity = m_currentCharacter.TargetComponent.AITarget;

				if (targetedEntity != null)
				{
					// GetClosestEntity returns -1 when out of range, so any value of zero or more
					// means detected.
					float sqDist = GetClosestEntity(this.gameObject.transform, targetedEntity);

					return (sqDist >= 0.0f) ? TaskStatus.Success : TaskStatus.Failure;
				}
				else
				{
					return TaskStatus.Failure;
				}
			}
			else
			{
				// Any target type not matched below leaves the side as None.
				TargetableSide side = TargetableSide.None;

				switch (m_targetType)
				{
					case TargetTypes.None:
					{
						return TaskStatus.Failure;
					}
					case TargetTypes.Self:
					{
						return TaskStatus.Success;
					}
					case TargetTypes.Ally:
					{
						// A Monster's allies are Monsters. Every other side counts Players as its
						// allies.
						side = m_currentCharacter.TargetComponent.CharacterSide == TargetableSide.Monster ? TargetableSide.Monster : TargetableSide.Player;
						break;
					}
					case TargetTypes.Enemy:
					{
						side = m_currentCharacter.TargetComponent.CharacterSide == TargetableSide.Monster ? TargetableSide.Player : TargetableSide.Monster;
						break;
					}
				}

				// This uses the same range rule as the Target branch.
				Targetable target = MightyTargetManager.GetTarget(this.transform, side, m_rule);
				return (target != null) ? TaskStatus.Success : TaskStatus.Failure;
			}
		}

		private float GetClosestEntity(Transform origin, Targetable target)
		{
			float sqDist = 0.0f;

			sqDist = (origin.position - target.transform.position).sqrMagnitude;
			// For example, a range of 4 with a multiplier of 1.5 gives 6, so a squared distance up
			// to 36 passes and is returned unchanged.
			return (sqDist <= Mathf.Pow(m_detectRange.Value * m_multiplier.Value, 2.0f)) ? sqDist : -1.0f;
		}
	}
}
