/*
 * Pulls the target horizontally toward the position recorded in the source's ActionFormReport.
 * Start checks that the source character exists and works out the pull length: centre distance
 * minus both body radii and a safety gap, capped at m_Distance. It then asks
 * ExtendedMath.ComputeAccV0 for an acceleration and start speed covering that length in
 * m_Duration. Update re-aims at the recorded point, moves by the current speed, applies the
 * acceleration, keeps the fetters applied, and stops once the speed is no longer positive.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Source : position of the caster
	/// Pull to the source until the target is at the specified distance (or the duration
	/// is over).
	/// 
	///   Source  <--    JUGGER
	/// </summary>
	public sealed class AfflictionHook : SimpleAffliction<AfflictionHookEffectData>
	{
		/// <summary>
		/// Fixed pull target taken from the form report, not from the source character's live
		/// position.
		/// </summary>
		Vector3 m_Source;
		Vector3 m_Direction;
		float m_Acceleration;
		float m_Velocity;
		/// <summary>
		/// Elapsed time, used only by GetProgress.
		/// </summary>
		float m_Timer;
		
		public AfflictionHook(AfflictionData afflictionData, AfflictionHookEffectData afflictionEffectData)
			: base(afflictionData, afflictionEffectData)
		{
		}

		public override float GetProgress()
		{
			return Mathf.Min(m_Timer, m_AfflictionEffectData.m_Duration) / m_AfflictionEffectData.m_Duration;
		}

		public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId)
		{
			GameCharacter sourceCharacter = WelroLorEntitiesManager.Instance.GetCharacter(sourceId);
			if (sourceCharacter == null)
			{
				// A missing source character aborts before base.Start, so nothing is notified or
				// stacked.
				return;
			}

			base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId);
			m_Source = sourceActionFormReport.Position;
			SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);

			float sourceBodyRadius = sourceCharacter.MovementComponent.GetRadius();
			float targetBodyRadius = character.MovementComponent.GetRadius();

			Vector3 vectorTargetToSource = ComputeTargetToSourceDistanceRaw(character);
			float distanceTargetToSource = ComputeTargetToSourceDistance(vectorTargetToSource);
			m_Direction = ComputeDirection(character);

			// Example: centres 6 apart, radii 0.5 each and a safe gap of 1 give 4; with m_Distance
			// 3 the pull is capped at 3, and a negative result becomes 0.
			float distance = distanceTargetToSource - sourceBodyRadius - targetBodyRadius - m_AfflictionEffectData.m_DistanceSafe;
			float dist2 = Mathf.Min(Mathf.Max(0,distance), m_AfflictionEffectData.m_Distance);

			ExtendedMath.ComputeAccV0(dist2, 
										   m_AfflictionEffectData.m_Duration, 
										   ref m_Acceleration, 
										   ref m_Velocity);

			m_StackCount++;
			m_Timer = 0.0f;
		}

		public override void Update(GameCharacter character)
		{
			// Each frame with non-positive speed calls Stop once, so stacks from repeated Starts
			// unwind one per frame and base.Update is skipped on those frames.
			if (m_Velocity <= 0.0f)
			{
				Stop(character);
				return;
			}

			SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);
			// Re-aimed from the current position toward the fixed point, so the pull follows the
			// target if something else moves it.
			m_Direction = ComputeDirection(character);
			character.MovementComponent.RawMove(m_Direction, m_Velocity);
			// Speed changes after the move, so the first frame moves at the start speed.
			m_Velocity += m_Acceleration * TimeManager.GameDeltaTime;
			m_Timer += TimeManager.GameDeltaTime;
			
			base.Update(character);
		}

		public override void Stop(GameCharacter character)
		{
			m_StackCount--;
			base.Stop(character);
		}

		Vector3 ComputeDirection(GameCharacter character)
		{
			Vector3 targetToSourceDirectionRaw = ComputeTargetToSourceDistanceRaw(character);
			return ComputeDirection(targetToSourceDirectionRaw);
		}

		Vector3 ComputeDirection(Vector3 targetToSourceDirectionRaw)
		{
			return targetToSourceDirectionRaw.normalized;
		}

		float ComputeTargetToSourceDistance(GameCharacter character)
		{
			Vector3 targetToSourceDirectionRaw = ComputeTargetToSourceDistanceRaw(character);
			return ComputeTargetToSourceDistance(targetToSourceDirectionRaw);
		}

		float ComputeTargetToSourceDistance(Vector3 targetToSourceDirectionRaw)
		{
			return targetToSourceDirectionRaw.magnitude;
		}

		Vector3 ComputeTargetToSourceDistanceRaw(GameCharacter character)
		{
			Vector3 sourcePosition = m_Source;
			Vector3 targetPosition = character.transform.position;
			// Y is zeroed, so both the pull direction and the distance ignore height.
			Vector3 targetToSourceDirection = new Vector3(sourcePosition.x - targetPosition.x,
				0, sourcePosition.z - targetPosition.z);
			return targetToSourceDirection;
		}
	}
}
