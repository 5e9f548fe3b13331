using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public sealed class SoundPlayerRandom : SoundPlayerGeneric<SoundPlayerRandomData>
	{
		private System.Random RNG = new System.Random();
		private List<int> m_SoundWeightIndices;



		public override void Play()
		{
			AudioClip soundToPlay = this.GetSoundToPlay();
			if (this.m_AudioSource.clip != soundToPlay)
			{
				this.m_AudioSource.clip = soundToPlay;
			}
			// The delay is in seconds; base.Play runs afterwards so that the clip frequency it
			// reads is the one just chosen.
			this.m_AudioSource.PlayDelayed(this.m_SoundData.m_SoundDelay);
			
			base.Play();
		}

		public override void Stop()
		{
			base.Stop();
		}

		public override void StopSoft()
		{
			base.StopSoft();
		}



		private AudioClip GetSoundToPlay()
		{
			// Only used as the list's starting capacity.
			int soundCount = m_SoundData.m_Sounds.Count;

			// Create list of indices into sound weight array to keep track of which to test.
			if (this.m_SoundWeightIndices == null)
			{
				this.m_SoundWeightIndices = new List<int>(soundCount);
			}

			// Fill list of indices.
			this.m_SoundWeightIndices.Clear();
			// Candidates follow the weight list, so each weight must have a sound at the same
			// index.
			for (int i = 0; i < this.m_SoundPlayerData.m_SoundWeights.Count; ++i)
			{
				this.m_SoundWeightIndices.Add(i);
			}

			// One roll is drawn, then weights are taken off it in random order. With weights 0.2
			// and 0.8 and r = 0.5: if 0.2 is tried first, r drops to 0.3 and 0.8 wins. Normalized
			// weights that sum to 1 always pick a sound.
			float r = (float)this.RNG.NextDouble();
			while (this.m_SoundWeightIndices.Count > 0)
			{
				// Pick a random index in the remaining indices.
				int i = this.RNG.Next(this.m_SoundWeightIndices.Count);
				int w = this.m_SoundWeightIndices[i];
			
				// A zero weight is never greater than r, because r is never negative here, so
				// zero-weight sounds are never chosen.
				if (this.m_SoundPlayerData.m_SoundWeights[w] > r)
				{
					return this.m_SoundData.m_Sounds[w];
				}

				// Next chance.
				r -= this.m_SoundPlayerData.m_SoundWeights[w];
			
				// Remove the current index.
				this.m_SoundWeightIndices.RemoveAt(i);
			}
			
			// Reached when the weights sum to at most r, for example if they add up to less than 1
			// after normalization.
			Debug.LogWarningFormat("Nothing played. Weights might be wrong: {0}.", this.gameObject.name);
			return null;
		}
	}
}
