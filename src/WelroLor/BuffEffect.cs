/*
 * Buff effect asset holding attached visual effects, a duration that defaults to one, and per-stat
 * buff values. It builds a BuffEffectLogic.
 */
using UnityEngine;

namespace WelroLor
{
    [System.Serializable]
	public class BuffEffect : ActionEffect
	{
		public BuffVfxData[] m_buffVfxArray;
		public float m_duration = 1.0f;

		public BuffEffectsData m_buffEffectsData = new BuffEffectsData();

		public override ActionEffectLogic CreateActionEffectLogic()
		{
			return new BuffEffectLogic(this);
		}
	}
}
