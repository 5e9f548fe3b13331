/*
 * Applies physical damage from one action to every collected target and plays matching hit
 * feedback. Initialize builds the VFX pools. ApplyActionEffectToTargets picks a damage value and
 * hits each target through one reused AttackReport. It feeds the reported damage to the VFX and
 * SFX helpers and to cooldown reduction, then reports the summed damage for tracking.
 */
using UnityEngine;
using Rendavio;
using System;

namespace WelroLor
{
    public class AttackEffectLogic : ActionEffectLogic
    {
        #region Fields

        /// <summary>
        /// Half-width of the random spread: with 0.1 the stats-based damage multiplier runs from
        /// 0.9 to 1.1.
        /// </summary>
        private float m_randomDamageVariation = 0.1f;

        /// <summary>
        /// Reused across hits: each Hit writes its outcome here, and ClearReport runs after every
        /// target so one target's result does not carry into the next.
        /// </summary>
        private AttackReport m_AttackReportBuffer = new AttackReport();

        #endregion

        #region Constructors

        public AttackEffectLogic(AttackEffect effect)
            : base(effect)
        {
        }

        #endregion

        #region Overriden methods

        public override void Initialize(IMightyActionSource source)
        {
            CreateSpawnedPrefabPools();
        }

        /// <summary>
        /// Each configured VFX prefab gets a pool of 10 that doubles when empty; unset prefabs are
        /// skipped.
        /// </summary>
        private void CreateSpawnedPrefabPools()
        {
            var effect = (AttackEffect)m_effect;

            if (effect.m_hitVFX)
            {
                WelroLor.MightyPoolManager._CreatePoolIfNeeded(effect.m_hitVFX, null, PoolEmptyStrategy.Extend_Double, 10);
            }

            if (effect.m_criticalVFX)
            {
                WelroLor.MightyPoolManager._CreatePoolIfNeeded(effect.m_criticalVFX, null, PoolEmptyStrategy.Extend_Double, 10);
            }

            if (effect.m_deadlyVFX)
            {
                WelroLor.MightyPoolManager._CreatePoolIfNeeded(effect.m_deadlyVFX, null, PoolEmptyStrategy.Extend_Double, 10);
            }
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            var effect = (AttackEffect)m_effect;

            var character = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(sourceId);

            bool isCrit = false;

            float damage;
            // None leaves without hitting anything or tracking damage. Stats takes attack damage
            // and the crit flag from the source stats, then scales it by the effect value and the
            // random spread, e.g. 100 × 1.5 × 1.0 = 150. Fixed, and any unknown type, uses the
            // effect value as is and never crits.
            switch (effect.m_damageParametersType)
            {
                case DamageParametersType.None:
                    return;

                case DamageParametersType.Stats:
                    damage = sourceStats.ComputeAttackDamage(out isCrit);
                    damage *= effect.m_damageParametersValue;
                    damage *= 0.9f + UnityEngine.Random.value * (m_randomDamageVariation * 2);
                    break;

                default:
                case DamageParametersType.Fixed:
                    damage = effect.m_damageParametersValue;
                    break;
            }

            // Without a source character there is no current target, so every target takes the
            // secondary strike modifier.
            var currentTarget = character != null ? character.TargetComponent.CurrentTarget : null;
            float totalDamages = 0;

            int targetCount = m_effectTargets.Count;

            for (int i = 0; i < targetCount; i++)
            {
                var targetable = m_effectTargets[i];

                // Example: with damage 150 and a secondary modifier of 0.5, side targets are hit
                // for 75 while the current target takes 150.
                float strikeModifier = effect.m_secondaryStrikeModifier;
                if (currentTarget == targetable)
                {
                    // Special case for the current target to make sure it receives the actual damages and not the secondary strike ones
                    strikeModifier = 1.0f;
                }

                // The target decides the final damage, crit and killing blow and writes them to
                // the report; the feedback and cooldowns below use those values, not the requested
                // damage.
                targetable.Hit(ActionEffectTypes.Physical, ((damage * strikeModifier)), isCrit, sourceId, effect.m_strikeShakeFactor, ref m_AttackReportBuffer);

                StartHitVFX(targetable, m_AttackReportBuffer.Damages, m_AttackReportBuffer.IsCritical, m_AttackReportBuffer.IsKillingBlow);
                StartHitSFX(targetable, m_AttackReportBuffer.Damages, m_AttackReportBuffer.IsCritical, m_AttackReportBuffer.IsKillingBlow);


                // Each target that actually took damage shortens the source's hit-enemy cooldowns
                // by the per-hit amount.
                if (character != null && !ExtendedMath.FloatLessOrEquals(m_AttackReportBuffer.Damages, 0))
                {
                    character.DecreaseActionCooldowns(CooldownType.HitEnemy, m_effect.m_cooldownDecreasePerHit);
                }

                totalDamages += m_AttackReportBuffer.Damages;

                m_AttackReportBuffer.ClearReport();
            }

            // The per-effect reduction is applied once per call, and only if the targets took
            // damage in total.
            if (character != null && !ExtendedMath.FloatLessOrEquals(totalDamages, 0))
            {
                character.DecreaseActionCooldowns(CooldownType.HitEnemy, m_effect.m_cooldownDecreasePerEffect);
            }

            // Tracking runs even when the total is 0.
            SingletonMonoBehaviour<MightyBaseGame>.Instance.TrackDamage(m_actionTrackingMarkers, totalDamages);
        }

        public override void Reset()
        {
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Zero damage on a non-destructible target shows nothing. Otherwise a killing blow picks
        /// the deadly prefab, then a crit picks the critical one, and destructibles always get the
        /// plain hit prefab. The pooled object is moved onto the target, and each direct child is
        /// scaled by the target's hit VFX scale.
        /// </summary>
        private void StartHitVFX(Targetable targetable, float damage, bool isCritical, bool killingBlow)
        {
            if (damage == 0 && targetable.Side != TargetableSide.Destructible)
            {
                return;
            }

            GameObject vfxPrefab = null;

            var effect = (AttackEffect)m_effect;
            if (killingBlow && targetable.Side != TargetableSide.Destructible && effect.m_deadlyVFX != null)
            {
                vfxPrefab = effect.m_deadlyVFX;
            }
            else if (isCritical && targetable.Side != TargetableSide.Destructible && effect.m_criticalVFX != null)
            {
                vfxPrefab = effect.m_criticalVFX;
            }
            else
            {
                vfxPrefab = effect.m_hitVFX;
            }

            if (vfxPrefab != null)
            {
                GameObject vfxObject = WelroLor.MightyPoolManager.GetFreeElement(vfxPrefab);
                var vfxTransform = vfxObject.transform;
                vfxTransform.position = targetable.transform.position;
                for (int i = 0; i < vfxObject.transform.childCount; ++i)
                {
                    var vfxScaleTransform = vfxTransform.GetChild(i);

                    vfxScaleTransform.localScale = (Vector3.one * targetable.GetHitVFXScale());
                }
            }
        }

        /// <summary>
        /// Uses the same zero-damage and priority rules as the VFX. The plain hit clip must be set
        /// and the target must supply an audio component, or no clip plays at all, deadly and
        /// critical included.
        /// </summary>
        private void StartHitSFX(Targetable targetable, float damage, bool isCritical, bool killingBlow)
        {
            if (damage == 0 && targetable.Side != TargetableSide.Destructible)
            {
                return;
            }

            var effect = (AttackEffect)m_effect;
            if (effect.m_hitSFX == null)
            {
                return;
            }
            
            AudioComponent audioComponent = targetable.GetAudioComponentDelegate();
            if (audioComponent == null)
            {
                return;
            }

            if (killingBlow && targetable.Side != TargetableSide.Destructible && effect.m_deadlySFX)
            {
                audioComponent.Play(effect.m_deadlySFX);
            }
            else if (isCritical && targetable.Side != TargetableSide.Destructible && effect.m_criticalSFX != null)
            {
                audioComponent.Play(effect.m_criticalSFX);
            }
            else
            {
                audioComponent.Play(effect.m_hitSFX);
            }
        }
        #endregion
    }
}
