/*
 * Serializable heal settings, a parameter type and a value, that build a HealEffectLogic to apply
 * them.
 */
using UnityEngine;

namespace WelroLor
{
    [System.Serializable]
    public class HealEffect : ActionEffect
    {
        #region Fields

        /// <summary>
        /// None makes the logic heal nothing; Relative and Fixed both pass the value on.
        /// </summary>
        public HealParametersType m_HealParametersType;

        public float m_HealParametersValue;

        #endregion

        #region Constructors

        public HealEffect()
            : base()
        {
        }

        #endregion

        #region Overriden methods

        public override  ActionEffectLogic  CreateActionEffectLogic()
        {
	        return new HealEffectLogic(this);
        }

        #endregion
    }
}
