/*
 * Applies a timed buff from the effect settings to each collected target, after Initialize has
 * pooled the buff VFX prefabs.
 */
using UnityEngine;
using System;
using Rendavio;

namespace WelroLor
{
    public class BuffEffectLogic : ActionEffectLogic
    {
        #region Constructors

        public BuffEffectLogic(BuffEffect effect)
            : base(effect)
        {
        }

        #endregion

        #region Overriden methods

        public override void Initialize(IMightyActionSource source)
        {
            CreateSpawnedPrefabPools();
        }

        private void CreateSpawnedPrefabPools()
        {
            var effect = (BuffEffect)m_effect;
            // A missing prefab throws, which also stops pooling the entries after it; each valid
            // one gets a pool of 10 that doubles when empty.
            foreach (var buffVfxData in effect.m_buffVfxArray)
            {
                if (null == buffVfxData.VfxPrefab)
                {
                    throw new ArgumentNullException("VfxPrefab", "invalid BuffVfxData");
                }

                WelroLor.MightyPoolManager._CreatePoolIfNeeded(buffVfxData.VfxPrefab, null, PoolEmptyStrategy.Extend_Double, 10);
            }
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            var effect = (BuffEffect)m_effect;

            int targetCount = m_effectTargets.Count;

            for (int i = 0; i < targetCount; i++)
            {
                var targetable = m_effectTargets[i];

                // Each target gets its own BuffData holding the shared effect data, the VFX list
                // and a duration counted in seconds.
                targetable.Buff(new BuffData(effect.m_buffEffectsData, effect.m_duration, effect.m_buffVfxArray, BuffDurationType.Seconds));
            }
        }

        public override void Reset()
        {
        }

        #endregion
    }
}
