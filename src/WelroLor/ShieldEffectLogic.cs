/*
 * Keeps at most one target shielded per logic instance. Applying the effect stops any previous
 * shield, shields the new target and registers two callbacks. The source character gets StopShield
 * to end the shield, and the shielded target is handed UnregisterTargetable to clear the record.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class ShieldEffectLogic : ActionEffectLogic
    {
        #region Fields

        private Targetable m_currentShieldedTarget;

        /// <summary>
        /// Both delegates are built once in the constructor, so the same instances are handed out
        /// on every cast.
        /// </summary>
        private StopShield m_stopShieldDelegate;

        private UnregisterShieldTargetable m_unregisterShieldDelegate;

        /// <summary>
        /// Source of the latest cast, used when StopShield ends the shield.
        /// </summary>
        private ushort m_sourceId;

        #endregion

        #region Constructors

        public ShieldEffectLogic(ShieldEffect effect) :
            base(effect)
        {
            m_stopShieldDelegate = new StopShield(StopShield);
            m_unregisterShieldDelegate = new UnregisterShieldTargetable(UnregisterTargetable);
        }

        #endregion

        #region Overriden methods

        public override void Initialize(IMightyActionSource source)
        {
            CreateSpawnedPrefabPools();
        }

        private void CreateSpawnedPrefabPools()
        {
            var effect = (ShieldEffect)m_effect;

            // Missing shield data or a missing effect list means nothing is pooled; otherwise each
            // VFX prefab present gets a pool of 10 that doubles when empty.
            if (effect.m_shieldData == null || effect.m_shieldData.m_EffectsData == null)
            {
                return;
            }

            for (int i =0; i < effect.m_shieldData.m_EffectsData.Count; i++)
            {
                var vfxEffectData = effect.m_shieldData.m_EffectsData[i];

                GameObject vfxPrefab = vfxEffectData.m_VfxPrefab;
                if (vfxPrefab != null)
                {
                    WelroLor.MightyPoolManager._CreatePoolIfNeeded(vfxPrefab, null, PoolEmptyStrategy.Extend_Double, 10);
                }
            }   
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            int targetCount = m_effectTargets.Count;

            for (int i = 0; i < targetCount; ++i)
            {
                var targetable = m_effectTargets[i];
                // Reaching the target that already holds the shield returns from the whole method,
                // so targets after it in the list are not processed.
                if (m_currentShieldedTarget == targetable)
                {
                    // If the new target is the same as the current shielded component, we leave it.
                    return;
                }

                m_sourceId = sourceId;
                // Unity's bool conversion treats a destroyed targetable as absent here.
                if (m_currentShieldedTarget)
                {
                    StopShield();
                }

                var effect = (ShieldEffect)m_effect;
                targetable.Shield(effect.m_shieldData, sourceId, m_unregisterShieldDelegate);

                var sourceCharacter = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(sourceId);
                sourceCharacter.OnCastShield(m_stopShieldDelegate);

                // With several targets, each new one stops the previous shield, so only the last
                // stays shielded and recorded.
                m_currentShieldedTarget = targetable;
            }
        }


        public override void Reset()
        {
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Does nothing once the record is cleared, so a call after the target has unregistered has
        /// no effect.
        /// </summary>
        private void StopShield()
        {
            if (m_currentShieldedTarget)
            {
                var effect = (ShieldEffect)m_effect;

                m_currentShieldedTarget.StopShield(effect.m_shieldData, m_sourceId);
                UnregisterTargetable();
            }
        }

        private void UnregisterTargetable()
        {
            m_currentShieldedTarget = null;
        }

        #endregion
    }
}
