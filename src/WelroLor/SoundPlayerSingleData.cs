/*
 * Hands out a single-clip player from the provider, set up with the given SoundData and this
 * asset. The first SoundData passed in is remembered.
 */
using UnityEngine;

namespace WelroLor
{
	public sealed class SoundPlayerSingleData : SoundPlayerData
	{
		public override SoundPlayer GetInstance(SoundData soundData, ISoundPlayerProvider soundPlayerProvider)
		{
			if (!this.IsInitialized())
			{
				this.Initialize(soundData);
			}

			SoundPlayerSingle soundPlayer = soundPlayerProvider.GetSoundPlayerInstance_Single();
			soundPlayer.Initialize(soundData, this);
			return soundPlayer;
		}
	}
}
