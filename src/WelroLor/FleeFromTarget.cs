/*
 * Behavior-tree action that moves the entity away from its AI target until it is at least the
 * minimum distance away. It casts eight horizontal rays against environment layers and picks the
 * open direction whose end point lies farthest from the target, with directions blocked on earlier
 * scans weighted down. It then steers along a NavMesh path toward a point one unit that way. If no
 * path exists, it turns to face the target and succeeds. Movement stops when the task ends.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	[TaskDescription("Makes the entity flees its target, if no path is found it will automatically turn to face its target.")]
	[TaskCategory("Mighty")]
	public sealed class FleeFromTarget : Action
	{
		public SharedCommandsReceiver m_commandReceiver;
		public SharedFloat m_minDistance;

		public SharedFloat m_multiplier = 1.0f;

		private GameCharacter m_currentCharacter;
		private NavMeshAgent m_navMeshAgent;
		private NavMeshPath m_path = new NavMeshPath();
		private Vector3[] m_corners = new Vector3[2];

		// Mask.
		private int m_layer;

		// Raycasts.
		private Vector3[] m_dirs;
		private RaycastHit[] m_hits;
		private float[] m_weights;
		private int m_nbRayCasts = 8;
		private float m_rayCastDist = 5.0f;
		private float m_rayCastFreq = 2.0f;
		private float m_rayCastMinDist = 2.0f;
		private float m_rayCastWeightInc = 0.01f;

		// Flee timer.
		private float m_timer;

		private int m_currentIndex;

		public override void OnAwake()
		{
			m_currentCharacter = GetComponent<GameCharacter>();
			m_navMeshAgent = GetComponent<NavMeshAgent>();

			// The mask covers both environment collision layers.
			m_layer = 1 << MightyGlobals.GetEnvironmentCollisionLayer() |
					  1 << MightyGlobals.GetEnvironmentMinusProjectileCollisionLayer();

			m_dirs = new Vector3[m_nbRayCasts];
			m_hits = new RaycastHit[m_nbRayCasts];
			m_weights = new float[8];

			// This builds eight unit rays 45 degrees apart in the horizontal plane, starting along
			// +X, each with full weight.
			Vector3 currentRay = new Vector3(1.0f, 0.0f, 0.0f);
			Quaternion rotator = Quaternion.AngleAxis(360.0f / m_nbRayCasts, Vector3.up);

			for (int i = 0; i < m_nbRayCasts; ++i)
			{
				m_dirs[i] = currentRay;
				currentRay = rotator * currentRay;
				m_weights[i] = 1.0f;
			}
		}

		public override void OnStart()
		{
			m_timer = 0.0f;
		}

		public override TaskStatus OnUpdate()
		{
			Targetable targetedEntity = m_currentCharacter.TargetComponent.AITarget;

			if (targetedEntity == null)
			{
				return TaskStatus.Failure;
			}

			Vector3 position = this.transform.position;
			Vector3 targetPosition = targetedEntity.transform.position;
			Vector3 currentDir = position - targetPosition;

			Vector3 currentRay = m_dirs[m_currentIndex];

			// The fleeing direction is recomputed every two seconds, or sooner when the current
			// ray is blocked.
			if (m_timer <= 0.0f)
			{
				currentRay = this.ComputeFleeingPoint(position, targetPosition);
				m_timer = m_rayCastFreq;
			}
			else
			{
				// A blocked current direction drops the timer to zero or below, so the next update
				// rescans.
				if (Physics.Raycast(position, m_dirs[m_currentIndex], m_rayCastDist, m_layer))
				{
					m_timer = 0.0f;
				}

				m_timer -= TimeManager.GameDeltaTime;
			}

			// The rays are unit length, so the path aims one unit away. If the scan found no
			// direction, the ray is zero and the path aims at the entity's own position.
			m_navMeshAgent.CalculatePath(position + currentRay, m_path);
			int numCorners = m_path.GetCornersNonAlloc(m_corners);

			// Distance is checked after the path is computed, and reaching it ends the flee with
			// success.
			if (currentDir.magnitude >= m_minDistance.Value * m_multiplier.Value)
			{
				return TaskStatus.Success;
			}
			else if (numCorners >= 2)
			{
				// Corner 0 is the path start, so corner 1 is the first waypoint to head for.
				Vector3 headedPosition = m_corners[1];
				currentDir = (headedPosition - position).normalized;

				m_commandReceiver.Value.NotifyMove(currentDir, 1.0f);

				return TaskStatus.Running;
			}
			else
			{
				m_commandReceiver.Value.NotifyTurnToTarget(targetedEntity);
				return TaskStatus.Success;
			}
		}

		/// <summary>
		/// A ray that hits sets its weight to 0 and so can never win. Each clear ray regains 0.01,
		/// reaching full weight after 100 clear scans. Score is the end point's distance to the
		/// target times the weight. For example, a clear end point 8 units from the target at
		/// weight 1 scores 8, while the same point at weight 0.01 scores 0.08.
		/// </summary>
		private Vector3 ComputeFleeingPoint(Vector3 origin, Vector3 target)
		{
			float maxRatio = 0.0f;
			Vector3 bestRay = Vector3.zero;

			for (int i = 0; i < m_nbRayCasts; ++i)
			{
				Vector3 point;
				if (Physics.Raycast(origin, m_dirs[i], out m_hits[i], m_rayCastDist, m_layer))
				{
					point = m_hits[i].point;
					m_weights[i] = 0.0f;
				}
				else
				{
					point = origin + m_dirs[i] * m_rayCastDist;
					m_weights[i] = Mathf.Clamp(m_weights[i] + m_rayCastWeightInc, 0.0f, 1.0f);
				}

				Debug.DrawRay(origin, m_dirs[i] * m_rayCastDist * m_weights[i], Color.green);

				// End points closer than two units are ignored. If no ray qualifies, the result is
				// zero and the previous index is kept.
				if (Vector3.Distance(point, origin) >= m_rayCastMinDist)
				{
					float distanceToTarget = Vector3.Distance(point, target) * m_weights[i];
					if (distanceToTarget > maxRatio)
					{
						maxRatio = distanceToTarget;
						bestRay = m_dirs[i];

						m_currentIndex = i;
					}
				}
			}

			return bestRay;
		}

		public override void OnEnd()
		{
			m_commandReceiver.Value.NotifyStopMovement();
		}
	}
}
