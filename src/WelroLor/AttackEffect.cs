using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class AttackEffect : ActionEffect
    {
        public DamageParametersType m_damageParametersType;

        /// <summary>
        /// The damge content. If it is a percentage type, this means 0.9 will be a 90% bonus (in %, so 190% of the damages)
        /// </summary>
        public float m_damageParametersValue;
        
        public GameObject m_hitVFX;
        public GameObject m_criticalVFX;
        public GameObject m_deadlyVFX;

        public SoundData m_hitSFX;
        public SoundData m_criticalSFX;
        public SoundData m_deadlySFX;

        public float m_secondaryStrikeModifier = 1f;
        public float m_strikeShakeFactor = 1f;

        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new AttackEffectLogic(this);
        }
    }
}
