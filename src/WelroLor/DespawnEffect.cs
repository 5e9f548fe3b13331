/*
 * Effect asset with no data of its own that creates a DespawnEffectLogic.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public class DespawnEffect : ActionEffect
    {
        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new DespawnEffectLogic(this);
        }
    }
}
