/*
 * Asset base that hands out configured sound players. It keeps the first SoundData it is
 * initialized with, and IsInitialized reports whether one is stored.
 */
using UnityEngine;

namespace WelroLor
{
	public abstract class SoundPlayerData : MightyScriptableObject
	{
		protected SoundData m_SoundData;



		public abstract SoundPlayer GetInstance(SoundData soundData, ISoundPlayerProvider soundPlayerProvider);



		protected bool IsInitialized()
		{
			return this.m_SoundData != null;
		}

		protected virtual void Initialize(SoundData soundData)
		{
			this.m_SoundData = soundData;
		}
	}
}
