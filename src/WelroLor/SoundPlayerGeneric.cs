/*
 * Adds typed player data to SoundPlayer. Initialize stores the SoundData and applies its source
 * settings first.
 */
using UnityEngine;

namespace WelroLor
{
	public abstract class SoundPlayerGeneric<T> : SoundPlayer where T : SoundPlayerData
	{
		protected T m_SoundPlayerData;



		public void Initialize(SoundData soundData, T soundPlayerData)
		{
			base.Initialize(soundData);
			this.m_SoundPlayerData = soundPlayerData;
		}
	}
}
