/*
 * Serializable settings for a movement alteration: whether the value is relative, the value, its
 * duration and an optional VFX. They are wrapped in an effect that builds MovementEffectLogic.
 */
using UnityEngine;

namespace WelroLor
{
    [System.Serializable]
    public class MovementEffectData
    {
        public bool IsRelative;
        public float Value;

        public float Duration;

        public PoolableComposedVfx Vfx;
    }

    [System.Serializable]
    public sealed class MovementEffect : ActionEffect
    {
        public MovementEffectData m_MovementEffectData;

        public MovementEffect()
            : base()
        {
        }

        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new MovementEffectLogic(this);
        }
    }
}
