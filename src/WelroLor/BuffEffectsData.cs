/*
 * Serializable buff configuration: a fixed array of six stat entries, each filled at construction,
 * plus settings for where buff visual effects attach.
 */
using System;

namespace WelroLor
{
	/// <summary>
	/// Hold the data required to create the BuffEffects
	/// </summary>
	[Serializable]
	public class BuffEffectsData
	{
		/// <summary>
		/// Six slots. The constructor fills each one with a default entry, so none is null.
		/// </summary>
		public BuffStatEffectData[] BuffStatEffects = new BuffStatEffectData[6];

		public BuffEffectsData()
		{
			for (int i = 0; i < BuffStatEffects.Length; i++)
			{
				BuffStatEffects[i] = new BuffStatEffectData();
			}
		}
	}

	[Serializable]
	public class BuffStatEffectData
	{
		public float Value = 0.0f;

		public bool IsRelative = false;

		public bool IsSet()
		{
			// A zero value counts as unset, so a buff of exactly zero is reported as not set,
			// whatever IsRelative holds.
			return Value != 0.0f;
		}
	}

	[Serializable]
	public class BuffVfxData
	{
		public UnityEngine.GameObject VfxPrefab = null;

		public GearSlot AttachedSlot;
        public ExoticAttachSlot ExoticAttachedSlot;
        public UnityEngine.Vector3 AttachedSlotRotation = UnityEngine.Vector3.zero;

		public UnityEngine.Vector3 BBoxOffsetRatio = UnityEngine.Vector3.zero;
	}
}
