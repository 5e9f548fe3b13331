/*
 * Effect asset that carries affliction data and builds an AfflictEffectLogic bound to itself.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public sealed class AfflictEffect : AttackEffect
    {
        public AfflictionData m_AfflictionData;

        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new AfflictEffectLogic(this);
        }
    }
}
