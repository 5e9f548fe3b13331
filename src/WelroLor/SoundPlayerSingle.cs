/*
 * Always plays the first clip of its SoundData after the configured delay. It assigns the clip
 * only when it differs, then calls the base Play.
 */
using UnityEngine;

namespace WelroLor
{
	public sealed class SoundPlayerSingle : SoundPlayerGeneric<SoundPlayerSingleData>
	{
		public override void Play()
		{
			AudioClip soundToPlay = this.GetSoundToPlay();
			if (this.m_AudioSource.clip != soundToPlay)
			{
				this.m_AudioSource.clip = soundToPlay;
			}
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


		public AudioClip GetSoundToPlay()
		{
			return this.m_SoundData.m_Sounds[0];
		}
	}
}
