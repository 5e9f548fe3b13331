/*
 * Settings for weighted random playback. On first use the weights are divided by the serialized
 * total so they act as probabilities. Each request then gets a random player from the provider,
 * set up with this data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public sealed class SoundPlayerRandomData : SoundPlayerData
	{
		public List<float> m_SoundWeights;
		[SerializeField]
		private float m_SoundWeightTotal = 1.0f;



		public override SoundPlayer GetInstance(SoundData soundData, ISoundPlayerProvider soundPlayerProvider)
		{
			if (!this.IsInitialized())
			{
				this.Initialize(soundData);
			}

			SoundPlayerRandom soundPlayer = soundPlayerProvider.GetSoundPlayerInstance_Random();
			soundPlayer.Initialize(soundData, this);
			return soundPlayer;
		}

		protected override void Initialize(SoundData soundData)
		{
			base.Initialize(soundData);

			this.NormalizeSoundWeights(ref soundData);
		}

		/// <summary>
		/// Runs once, guarded by IsInitialized, so the weights are never divided twice. It covers
		/// as many entries as the SoundData has sounds. Example: weights 2 and 3 with total 5
		/// become 0.4 and 0.6.
		/// </summary>
		private void NormalizeSoundWeights(ref SoundData soundData)
		{
			int soundCount = soundData.m_Sounds.Count;
			for (int i = 0; i < soundCount; ++i)
			{
				this.m_SoundWeights[i] = this.m_SoundWeights[i] / this.m_SoundWeightTotal;
			}
		}
	}
}
