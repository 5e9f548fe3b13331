using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public abstract class ActionEffect : ScriptableObject
    {
        public SoundData m_effectSound;

        public EffectVfxData m_effectVfx;

        /// <summary>
        /// Controls whether or not an effect is applied manually (in code) using a normalized timing (on the parent action)
        /// </summary>
        public bool m_hasTimeStampActivation = false;

        /// <summary>
        /// Timing at which the Effect is applied (in code)
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float m_activationTimeStamp = 0.0f;

        /// <summary>
        /// Modifier to the action cooldown, applied once when this ActionEffect is applied
        /// </summary>
        public float m_cooldownDecreasePerEffect;

        /// <summary>
        /// Modifier to the action cooldown, applied for each damage instance
        /// </summary>
        public float m_cooldownDecreasePerHit;

        /// <summary>
        /// Each effect asset makes its own runtime logic object, which holds per-use state kept
        /// apart from the shared asset.
        /// </summary>
        public abstract ActionEffectLogic CreateActionEffectLogic();
    }
}
