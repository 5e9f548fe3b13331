/*
 * Keeps the immobilize fetters on the target while a countdown from m_Duration runs. Each Start
 * restarts the countdown and adds a stack. Update re-applies the fetters, counts down, and calls
 * Stop once the timer reaches zero.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// The target is fully immobilized for the duration of the affliction.
	/// 
	///  JUGGER XXXXXXXXXX
	/// </summary>
	public sealed class AfflictionImmobilize : SimpleAffliction<AfflictionImmobilizeEffectData>
	{
		/// <summary>
		/// Remaining time, counting down from m_Duration.
		/// </summary>
		float m_Timer;
		
		public AfflictionImmobilize(AfflictionData afflictionData, AfflictionImmobilizeEffectData afflictionEffectData)
			: base(afflictionData, afflictionEffectData)
		{
		}

		public override float GetProgress()
		{
			// Example: duration 2 with 0.5 left gives 0.75; the Max keeps progress at 1 once the
			// timer drops below zero.
			return 1.0f - Mathf.Max(m_Timer, 0) / m_AfflictionEffectData.m_Duration;
		}

		public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId)
		{
			base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId);
			m_Timer = m_AfflictionEffectData.m_Duration;
			SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);
			m_StackCount++;
		}

		public override void Update(GameCharacter character)
		{
			// Each frame at or below zero calls Stop once, so stacks from repeated Starts unwind
			// one per frame.
			if (m_Timer <= 0.0f)
			{
				Stop(character);
				return;
			}

			// Re-applied every frame because SetActionFetters overwrites bits 0 to 2, which
			// another affliction may have written since.
			SetActionFetters(character, m_AfflictionEffectData.m_ActionFettersToApply);
			m_Timer -= TimeManager.GameDeltaTime;
			
			base.Update(character);
		}

		public override void Stop(GameCharacter character)
		{
			m_StackCount--;
			base.Stop(character);
		}
	}
}
