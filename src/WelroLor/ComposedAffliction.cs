/*
 * Groups several child afflictions, one per entry in this affliction data's effect list, and
 * tracks them until they have all stopped. Start asks the character's affliction component to
 * afflict each child effect index. It wraps each newly tracked child and subscribes to that
 * child's stop notification, and the wrapper then removes itself from the list when the child
 * stops. Reported progress is the lowest progress among the children. Once the list is empty,
 * Update stops the composed affliction. Initialize asks each child effect data to generate its
 * affliction from this data.
 */
using Rendavio;
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor
{
	/// <summary>
	/// Composed affliction are composed of a list of affliction.
	/// </summary>
	public sealed class ComposedAffliction : Affliction
	{
		List<ChildAfflictionWrapper> m_EffectAfflictions;

		public ComposedAffliction(AfflictionData afflictionData)
			: base(afflictionData)
		{
			m_EffectAfflictions = new List<ChildAfflictionWrapper>(2);
		}

		public override float GetProgress()
		{
			int childAfflictions = m_EffectAfflictions.Count;
			if (childAfflictions == 0)
			{
				// With no children left, progress reports as complete.
				return 1f;
			}

			// Starting at float.MaxValue lets the first child always replace it; children at 0.3
			// and 0.7 give 0.3.
			float progress = float.MaxValue;
			for (int i = 0; i < childAfflictions; i++)
			{
				float currentProgress = m_EffectAfflictions[i].Affliction.GetProgress();
				if (progress > currentProgress)
				{
					progress = currentProgress;
				}
			}

			return progress;
		}

		public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId)
		{
			base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId);

			int childEffectsDatas = m_AfflictionData.m_EffectsData.Count;
			for (int i = 0; i < childEffectsDatas; i++)
			{
				// The index i selects which child effect of this same affliction data is applied.
				IAffliction childAffliction = character.AfflictionComponent.Afflict(m_AfflictionData, 
					sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId, i);
				
				// If Afflict returns an affliction that is already tracked, it is not wrapped or
				// subscribed a second time.
				if (!IsAfflictionRunning(childAffliction))
				{
					ChildAfflictionWrapper wrapper = new ChildAfflictionWrapper();
					wrapper.ComposedAfflictionRef = this;
					wrapper.Affliction = childAffliction;
					wrapper.Affliction.RegisterAlterationStoppedWatcher(wrapper.OnAlterationStopped);
					m_EffectAfflictions.Add(wrapper);
				}
			}

			// Each Start call counts as one stack; Stop resets the count to zero.
			++m_StackCount;
		}

		public override void Update(GameCharacter character)
		{
			// An empty list means no child is running, so the composed affliction stops itself
			// before the base update runs.
			if (m_EffectAfflictions.Count == 0)
			{
				Stop(character);
			}

			base.Update(character);
		}
		
		public override void Stop(GameCharacter character)
		{
			m_StackCount = 0;
			base.Stop(character);
		}

		void OnChildAfflictionStopped(ChildAfflictionWrapper childAfflictionWrapper)
		{
			m_EffectAfflictions.Remove(childAfflictionWrapper);
		}

		bool IsAfflictionRunning(IAffliction affliction)
		{
			for (int i = 0, imax = m_EffectAfflictions.Count; i < imax; ++i)
			{
				if (m_EffectAfflictions[i].Affliction == affliction)
					return true;
			}
			return false;
		}

		public override void StartCosmetics(GameCharacter character)
		{
		}

		public override void StopCosmetics(GameCharacter character)
		{
		}

		public override void Initialize(AfflictionData afflictionData)
		{
			base.Initialize(afflictionData);
			List<AfflictionEffectData> childEffectsDatas = m_AfflictionData.m_EffectsData;
			int childAffectData = childEffectsDatas.Count;
			for (int i = 0; i < childAffectData; i++)
			{
				childEffectsDatas[i].GenerateAffliction(m_AfflictionData);
			}
		}

		/// <summary>
		/// The stop callback takes no argument, so each child gets its own wrapper that knows which
		/// entry to remove.
		/// </summary>
		private class ChildAfflictionWrapper
		{
			public ComposedAffliction ComposedAfflictionRef;
			public IAffliction Affliction;

			public void OnAlterationStopped()
			{
				ComposedAfflictionRef.OnChildAfflictionStopped(this);
			}
		}
	}
}
