/*
 * Serialized AudioSource settings that SoundPlayer.SetAudioSourceProperties copies onto a source
 * field by field. The Range attributes limit only the Inspector sliders, not values assigned from
 * code.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace WelroLor
{
	public class SoundSourceData : MightyScriptableObject
	{
		public  AudioMixerGroup OutputAudioMixerGroup;

		public bool BypassEffects;
		public bool BypassListenerEffects;
		public bool BypassReverbZones;
		public bool PlayOnAwake;
		public bool Loop;

		/// <summary>
		/// On a Unity AudioSource, a lower priority number means higher priority.
		/// </summary>
		[Range(0, 256)]
		public int Priority = 128;
		
		[Range(0.0f, 1.0f)]
		public float Volume = 1.0f;
		
		[Range(-3.0f, 3.0f)]
		public float Pitch = 1.0f;
		
		[Range(-1.0f, 1.0f)]
		public float PanStereo;

		[Range(0.0f, 1.0f)]
		public float SpatialBlend;

		[Range(0.0f, 1.1f)]
		public float ReverbZoneMix = 1.0f;

		[Range(0.0f, 5.0f)]
		public float DopplerLevel = 1.0f;

		[Range(0.0f, 360.0f)]
		public float Spread = 0.0f;

		public AudioRolloffMode RolloffMode = AudioRolloffMode.Logarithmic;
		
		/// <summary>
		/// These have no Range, so nothing keeps MinDistance below MaxDistance.
		/// </summary>
		public float MinDistance = 1.0f;
		public float MaxDistance = 500.0f;
	}
}
