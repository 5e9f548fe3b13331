/*
 * Makes every target collected for the effect drop coins when it is applied, leaving the amount
 * and placement to each target's DropCoins. No pools or state are kept, so Initialize and Reset
 * are empty.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class DropCoinsEffectLogic : ActionEffectLogic
    {
        #region Constructors

        public DropCoinsEffectLogic(DropCoinsEffect effect)
            : base(effect)
        {
        }

        #endregion

        #region Overriden methods

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            int targetCount = m_effectTargets.Count;

            for (int i = 0; i < targetCount; i++)
            {
                var targetable = m_effectTargets[i];
                targetable.DropCoins();
            }
        }

        #endregion

        public override void Initialize(IMightyActionSource source)
        {
        }

        public override void Reset()
        {
        }
    }
}
