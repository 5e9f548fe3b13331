/*
 * Serializable teleport effect with no settings of its own; it only builds a TeleportEffectLogic.
 */
using UnityEngine;

namespace WelroLor
{
    [System.Serializable]
    public class TeleportEffect : ActionEffect
    {
        public TeleportEffect()
            : base()
        {
        }

        #region Overriden methods

        public override  ActionEffectLogic  CreateActionEffectLogic()
        {
	        return new TeleportEffectLogic(this);
        }

        #endregion
    }
}
