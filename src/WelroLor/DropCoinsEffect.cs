/*
 * Effect asset with no data of its own that creates a DropCoinsEffectLogic bound to itself.
 */
using UnityEngine;

namespace WelroLor
{
    public class DropCoinsEffect : ActionEffect
    {
        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new DropCoinsEffectLogic(this);
        }
    }
}
