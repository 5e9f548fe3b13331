/*
 * Base for components that each drive one AudioSource. It applies settings from a SoundData's
 * source data and calls back when playback ends or is cut off. A subclass sets the clip and starts
 * playback, then calls base Play, which caches the sample period and, for pooled players, hooks
 * the pool's return event. Completion is found by polling: ManualUpdate or StopSoft calls
 * OnCompleted once the source stops. OnCompleted fires the completion callback, then Reset
 * unregisters the player from the entities manager, fires the abortion callback and returns the
 * player to its pool. Setting a first completion callback is what registers the player with the
 * manager.
 */
using UnityEngine;

namespace WelroLor
{
	public abstract class SoundPlayer : Rendavio.MonoBehaviourExtended
	{
		[SerializeField]
		protected AudioSource m_AudioSource;
		[SerializeField]
		private Rendavio.PoolElement m_PoolElement;

		protected SoundData m_SoundData;
		private SFXCompleteCallback m_AbortionCallback;
		private SFXCompleteCallback m_CompletionCallback;
		/// <summary>
		/// Seconds per sample, set in Play. Time multiplies timeSamples by it to give seconds.
		/// </summary>
		private float m_SoundFrequency = 1.0f;



		public AudioSource AudioSource
		{
			get
			{
				return this.m_AudioSource;
			}
		}

		public float Duration
		{
			get
			{
				return this.m_AudioSource.clip.length;
			}
		}

		public float Time
		{
			get
			{
				return (float)this.m_AudioSource.timeSamples * this.m_SoundFrequency;
			}
		}

		public float Volume
		{
			get
			{
				return this.m_AudioSource.volume;
			}
			set
			{
				this.m_AudioSource.volume = value;
			}
		}



		public virtual void Play()
		{
			this.m_SoundFrequency = 1.0f / this.m_AudioSource.clip.frequency;

			if (this.IsPoolable())
			{
				this.WatchReturnToPool();
			}
		}

		public virtual void Stop()
		{
			this.m_AudioSource.Stop();
			this.OnCompleted();
		}

		public virtual void StopSoft()
		{
			// If the source has already stopped, it completes now. Otherwise turning off looping
			// lets the current pass finish, and ManualUpdate completes it later.
			if (this.IsFinished())
			{
				this.OnCompleted();
				return;
			}

			this.m_AudioSource.loop = false;
		}

		public override void ManualUpdate()
		{
			if (this.IsFinished())
			{
				this.OnCompleted();
			}
		}

		public void Attach(Transform source)
		{
			// SetParent with worldPositionStays false keeps local values, so the player ends up at
			// the source's origin.
			this.transform.localPosition = Vector3.zero;
			this.transform.SetParent(source, false);
		}

		public void Detach(Transform source)
		{
			// Keeps the world position while moving under the entities manager.
			this.transform.SetParent(WelroLorEntitiesManager.Instance.transform, true);
		}

		protected void Initialize(SoundData soundData)
		{
			this.m_SoundData = soundData;
			this.SetAudioSourceProperties(this.m_AudioSource);
		}

		public bool HasSameSoundData(SoundData soundData)
		{
			return this.m_SoundData == soundData;
		}

		public bool IsPlaying()
		{
			return this.m_AudioSource.isPlaying;
		}

		public bool IsFinished()
		{
			return !this.m_AudioSource.isPlaying;
		}

		private void SetAudioSourceProperties(AudioSource audioSource)
		{
			SoundPlayer.SetAudioSourceProperties(this.m_SoundData, audioSource);
		}

		/// <summary>
		/// Makes no changes when the SoundData has no source data. A null mixer group leaves the
		/// source's current group in place.
		/// </summary>
		public static void SetAudioSourceProperties(SoundData soundData, AudioSource audioSource)
		{
			SoundSourceData soundSourceData = soundData.m_SoundSourceData;

            if (soundSourceData == null)
            {
                return;
            }

			if (soundSourceData.OutputAudioMixerGroup != null)
			{
				audioSource.outputAudioMixerGroup = soundSourceData.OutputAudioMixerGroup;
			}
			audioSource.bypassEffects = soundSourceData.BypassEffects;
			audioSource.bypassListenerEffects = soundSourceData.BypassListenerEffects;
			audioSource.bypassReverbZones = soundSourceData.BypassReverbZones;
			audioSource.playOnAwake = soundSourceData.PlayOnAwake;
			audioSource.loop = soundSourceData.Loop;
			audioSource.priority = soundSourceData.Priority;
			audioSource.volume = soundSourceData.Volume;
			audioSource.pitch = soundSourceData.Pitch;
			audioSource.panStereo = soundSourceData.PanStereo;
			audioSource.spatialBlend = soundSourceData.SpatialBlend;
			audioSource.reverbZoneMix = soundSourceData.ReverbZoneMix;
			audioSource.dopplerLevel = soundSourceData.DopplerLevel;
			audioSource.spread = soundSourceData.Spread;
			audioSource.rolloffMode = soundSourceData.RolloffMode;
			audioSource.minDistance = soundSourceData.MinDistance;
			audioSource.maxDistance = soundSourceData.MaxDistance;
		}

		public void SetAbortionCallback(SFXCompleteCallback abortionCallback)
		{
			this.m_AbortionCallback = abortionCallback;
		}

		private void OnAborted()
		{
			if (this.m_AbortionCallback != null)
			{
				this.m_AbortionCallback(this);
			}
		}

		public void SetCompletionCallback(SFXCompleteCallback completionCallback)
		{
			// Registers only when no callback is held yet, so replacing a callback does not
			// register a second time.
			if (this.m_CompletionCallback == null)
			{
				WelroLorEntitiesManager.Instance.RegisterSoundPlayer(this);
			}

			this.m_CompletionCallback = completionCallback;
		}

		private void OnCompleted()
		{
			if (this.m_CompletionCallback != null)
			{
				this.m_CompletionCallback(this);
			}

			this.Reset();
		}

		public void Reset()
		{
            // Unregisters only when a completion callback is held, matching the registration in
            // SetCompletionCallback.
            if (this.m_CompletionCallback != null)
            {
                WelroLorEntitiesManager.Instance.UnregisterSoundPlayer(this);
            }
            
			// The abortion callback runs on every reset, including one after normal completion.
			this.OnAborted();
			this.m_CompletionCallback = null;
			this.m_AbortionCallback = null;

			if (this.IsPoolable())
			{
				this.ReturnToPool();
			}
		}

		private bool IsPoolable()
		{
			return this.m_PoolElement != null;
		}

		private void ReturnToPool()
		{
			this.m_PoolElement.ReturnToPool();
		}

		private void WatchReturnToPool()
		{
			this.m_PoolElement.ReturnToPoolWatcher.Add(this.OnReturnToPool);
		}

		/// <summary>
		/// Same clean-up as Reset without returning to the pool, since the pool is already taking
		/// the player back.
		/// </summary>
		private void OnReturnToPool(Rendavio.PoolElement poolElement)
		{
		    if (this.m_CompletionCallback != null)
		    {
		        WelroLorEntitiesManager.Instance.UnregisterSoundPlayer(this);
            }
            
			this.OnAborted();
			this.m_CompletionCallback = null;
			this.m_AbortionCallback = null;
		}
	}
}
