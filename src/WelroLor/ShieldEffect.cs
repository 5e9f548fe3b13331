/*
 * Serializable shield settings that build a ShieldEffectLogic, which applies the ShieldData to a
 * target and tracks which target holds it.
 */
using UnityEngine;

namespace WelroLor
{
    [System.Serializable]
    public class ShieldEffect : ActionEffect
    {
        #region Fields

        public ShieldData m_shieldData;

        #endregion

        #region Constructors

        public ShieldEffect()
            : base()
        {
        }

        #endregion

        #region Overriden methods

        public override ActionEffectLogic CreateActionEffectLogic()
        {
	        return new ShieldEffectLogic(this);
        }

        #endregion
    }
}
