/*
 * Effect asset that references a list of other action data and builds a CombinedEffectLogic from
 * itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class CombinedEffect : ActionEffect
    {
        public List<MightyActionData> m_combinedActions;

        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new CombinedEffectLogic(this);
        }
    }
}
