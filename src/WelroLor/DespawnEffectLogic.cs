/*
 * Despawns every target collected for the effect when it is applied; it needs no pools or per-use
 * state, so Initialize and Reset do nothing.
 */
using UnityEngine;

namespace WelroLor
{
    public class DespawnEffectLogic : ActionEffectLogic
    {
        #region Constructors

        public DespawnEffectLogic(DespawnEffect effect)
            : base(effect)
        {
        }

        #endregion

        #region Overriden methods

        public override void Initialize(IMightyActionSource source)
        {
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            int targetCount = m_effectTargets.Count;

            for (int i = 0; i < targetCount; ++i)
            {
                var targetable = m_effectTargets[i];
                targetable.Despawn();
            }
        }

        public override void Reset()
        {
        }

        #endregion
    }
}
