/*
 * Starts the configured movement alteration on each collected target and passes the source id
 * along; Initialize first pools the movement VFX.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class MovementEffectLogic : ActionEffectLogic
    {
        #region Constructors

        public MovementEffectLogic(MovementEffect effect)
            : base(effect)
        {
        }

        #endregion

        #region Overriden methods

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            var effect = (MovementEffect)m_effect;

            int targetCount = m_effectTargets.Count;

            for (int i = 0; i < targetCount; i++)
            {
                var targetable = m_effectTargets[i];
                // All targets receive the same MovementEffectData instance from the effect asset.
                targetable.StartMovementAlteration(effect.m_MovementEffectData, sourceId);
            }
        }

        public override void Initialize(IMightyActionSource source)
        {
            this.CreateSpawnedPrefabPools();
        }

        public void CreateSpawnedPrefabPools()
        {
            var effect = (MovementEffect)m_effect;

            PoolableComposedVfx vfx = effect.m_MovementEffectData.Vfx;
            // Only a VFX that reports its mandatory data gets a pool, built from its pool element
            // prefab with 10 elements that double when empty.
            if (vfx != null && vfx.HasMandatoryData())
            {
                WelroLor.MightyPoolManager._CreatePoolIfNeeded(vfx.VfxPoolElementPrefab, null, PoolEmptyStrategy.Extend_Double, 10);
            }
        }

        public override void Reset()
        {
        }

        #endregion
    }
}
