/*
 * Pushes the target horizontally away from the source character along the line between them, fixed
 * at Start. Start requires the source character to exist, applies the fetters, and gets an
 * acceleration and start speed from ExtendedMath.ComputeAccV0 for m_Distance over m_Duration.
 * Update moves by that speed, applies the acceleration and re-applies the fetters each frame,
 * stopping once the speed is no longer positive.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	
	/// <summary>
	/// Source : position of the caster
	/// Push away from the source over the specified distance (or until the duration
	/// is over).
	/// 
	///   Source  ->    JUGGER     
	/// </summary>
	public sealed class AfflictionKnockback : SimpleAffliction<AfflictionKnockbackEffectData>
	{
		Vector3 m_Direction;
		float m_Acceleration;
		float m_Velocity;
		float m_Timer;
		
		public AfflictionKnockback(AfflictionData afflictionData, AfflictionKnockbackEffectData afflictionEffectData)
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
				// Without a source character nothing starts: there is no base.Start and no stack.
				return;
			}

			base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId);
			SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);

			Vector3 targetPosition = character.transform.position;
			Vector3 sourcePosition = sourceCharacter.transform.position;
			// Only x and z are kept, so the push stays horizontal; unlike the hook, this uses the
			// source character's transform rather than the form report position.
			m_Direction = new Vector3(targetPosition.x - sourcePosition.x, 0, targetPosition.z - sourcePosition.z);
			m_Direction = m_Direction.normalized;
				
			ExtendedMath.ComputeAccV0(m_AfflictionEffectData.m_Distance, 
										   m_AfflictionEffectData.m_Duration, 
										   ref m_Acceleration, 
										   ref m_Velocity);

			m_StackCount++;
			m_Timer = 0.0f;
		}

		public override void Update(GameCharacter character)
		{
			// Each frame with non-positive speed calls Stop once, so stacks from repeated Starts
			// unwind one per frame.
			if (m_Velocity <= 0.0f)
			{
				Stop(character);
				return;
			}

			SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);
			character.MovementComponent.RawMove(m_Direction, m_Velocity);
			m_Velocity += m_Acceleration * TimeManager.GameDeltaTime;
			m_Timer += TimeManager.GameDeltaTime;
			
			base.Update(character);
		}

		public override void Stop(GameCharacter character)
		{
			m_StackCount--;
			base.Stop(character);
		}
	}
}
