/*
 * Places zone effects around the caster's target, either at once or after pooled projectiles fly
 * to each spot. StartDecal picks random spots and marks them with pooled decals. StartForm then
 * spawns zone effects there, or launches a projectile per spot whose landing callback clears the
 * decals and spawns the zone effect. Spots are kept between these calls and cleared at the end of
 * StartForm.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rendavio;
using WelroLor;

namespace WelroLor
{
    public class ProjectedZoneEffectFormLogic : ActionFormLogic
    {
        private List<Vector3> m_positions;
        private List<Decal> m_decals;

        private ushort m_srcId;
        private ActionEffectLogic m_effect;
        private StatsComponent m_srcStats;
        private Targetable m_caster;
        private TargetableSide m_targetSide;
        /// <summary>
        /// False while projectiles are in flight, so Reset leaves their decals for the landing
        /// callback to remove.
        /// </summary>
        private bool m_decalCanBeRemoved = true;

        private OnProjectedZoneEffectEnd m_onEndDelegate;

        public ProjectedZoneEffectFormLogic(ProjectedZoneEffectForm form)
            : base(form)
        {
            m_positions = new List<Vector3>(form.m_zoneEffectNumber);

            m_decals = new List<Decal>(form.m_zoneEffectNumber);

            m_onEndDelegate = OnEndProjectedZoneEffect;
        }

        private static System.Random RNG = new System.Random();
        public override void StartForm(IMightyActionSource src, ActionEffectLogic effect)
        {
            var form = (ProjectedZoneEffectForm)m_form;
            ZoneEffectData effectData = form.m_zoneEffectData;

            m_effect = effect;
            // Source data is captured here so that zone effects spawned later by landing callbacks
            // still use this cast's stats, id, side and caster.
            m_srcStats = src.GetCurrentStats();
            m_srcId = src.GetCharacterId();
            m_targetSide = src.GetTargetSideFromTargetType(effectData.TargetType);
            m_caster = src.GetTargetable();

            if (form.m_projectedZoneEffect)
            {
                // Makes sure spots and decals exist even if StartDecal was not called earlier, and
                // keeps any that already exist. The duration of 0 leaves the decal animation at
                // just the time to impact.
                StartDecal(src, 0);
                m_decalCanBeRemoved = false;

                Vector3 offsetPositionFromOwner = form.m_offsetPosition;
                Transform transform = src.GetTransform();
                // The launch origin is the caster position plus the form offset turned by the
                // caster rotation; e.g. offset (0, 1, 1) on a caster facing +X starts 1 up and 1
                // along +X.
                Vector3 originPosition = (transform.position + transform.rotation * offsetPositionFromOwner);

                for (int i = 0; i < m_positions.Count; i++)
                {
                    ProjectedZoneEffect projectedZoneEffect = MightyPoolManager.GetFreeElement<ProjectedZoneEffect>(form.m_projectedZoneEffect);
                    projectedZoneEffect.StartProjectedZoneEffect(effectData, originPosition, m_positions[i],
                        form.m_timeToImpact, form.m_maxHeight, m_onEndDelegate);
                }
            }
            else
            {
                // Without projectiles, spots are picked if needed, decals are removed, and the
                // zone effects are spawned at once.
                ComputePositions(src);
                StopAllDecals();
                for (int i = 0; i < m_positions.Count; i++)
                {
                    SpawnZoneEffect(m_positions[i]);
                }
            }

            m_positions.Clear();
        }

        /// <summary>
        /// Runs once per landing; the first landing removes every decal, and later ones find the
        /// list empty.
        /// </summary>
        private void OnEndProjectedZoneEffect(Vector3 position)
        {
            StopAllDecals();
            SpawnZoneEffect(position);
        }

        private void SpawnZoneEffect(Vector3 position)
        {
            var form = (ProjectedZoneEffectForm)m_form;
            ZoneEffectData effectData = form.m_zoneEffectData;
            ZoneEffect zoneEffect = ZoneEffect.GetZoneEffect(effectData.ShapeType);
            zoneEffect.SourceId = m_srcId;
            zoneEffect.SetSourceStats(m_srcStats);
            zoneEffect.transform.position = position;
            zoneEffect.StartZoneEffect(effectData, m_effect, m_targetSide, m_caster);
        }

        public override void CreateSpawnedPrefabPools()
        {
            var form = (ProjectedZoneEffectForm)m_form;

            if (form.m_projectedZoneEffect != null)
            {
                WelroLor.MightyPoolManager._CreatePoolIfNeeded(form.m_projectedZoneEffect, null, PoolEmptyStrategy.Extend_Double, 10);
            }

            if (form.m_decal != null)
            {
                WelroLor.MightyPoolManager._CreatePoolIfNeeded(form.m_decal, null, PoolEmptyStrategy.Extend_Double, 10);
            }

            form.m_zoneEffectData.Vfx.CreatePools();
        }
        public override void StartDecal(IMightyActionSource src, float animationDuration)
        {
            m_decalCanBeRemoved = true;
            ComputePositions(src);
            var form = (ProjectedZoneEffectForm)m_form;

            // Decals are placed only when none are active, which keeps a second call from doubling
            // them. Each decal runs for the animation duration plus the time to impact.
            if (form.m_decal && m_decals.Count == 0)
            {
                for (int i = 0; i < m_positions.Count; ++i)
                {
                    var decal = MightyPoolManager.GetFreeElement<Decal>(form.m_decal);
                    decal.transform.position = m_positions[i];
                    decal.StartAnimation(animationDuration + form.m_timeToImpact);
                    m_decals.Add(decal);
                }
            }
        }

        public override void StopDecal()
        {
        }

        public override void Reset()
        {
            if (m_decalCanBeRemoved)
            {
                StopAllDecals();
            }
        }

        private void ComputePositions(IMightyActionSource src)
        {
            if (m_positions.Count > 0)
            {
                return;
            }
            // The AI target is preferred over the current target; with neither, no spots are
            // picked and nothing is spawned for this use.
            var character = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(src.GetCharacterId());

            var currentAggroTarget = character.TargetComponent.AITarget;
            if (currentAggroTarget == null)
            {
                currentAggroTarget = character.TargetComponent.CurrentTarget;
                if (currentAggroTarget == null)
                {
                    return;
                }
            }

            var form = (ProjectedZoneEffectForm)m_form;
            for (int i = 0; i < form.m_zoneEffectNumber; i++)
            {
                // Each axis magnitude is drawn between its min and max and then given a random
                // sign, since Next(1, 3) yields 1 or 2. E.g. min (1, 2) and max (3, 4) keep spots
                // at least 1 from the target on x and 2 on z. The y of the ranges drives world z.
                float randomX = (float)RNG.NextDouble() * (form.m_randomMaxOffsetXY.x - form.m_randomMinOffsetXY.x) + form.m_randomMinOffsetXY.x;


                float randomZ = (float)RNG.NextDouble() * (form.m_randomMaxOffsetXY.y - form.m_randomMinOffsetXY.y) + form.m_randomMinOffsetXY.y;

                randomX *= Mathf.Pow(-1, RNG.Next(1, 3));
                randomZ *= Mathf.Pow(-1, RNG.Next(1, 3));

                Vector3 offset = new Vector3(randomX, 0, randomZ);

                m_positions.Add(currentAggroTarget.transform.position + offset);
            }
        }

        private void StopAllDecals()
        {
            var form = (ProjectedZoneEffectForm)m_form;
            if (form.m_decal)
            {
                // Decals are taken from the front and returned to their pool until none remain;
                // nothing is done when the form has no decal prefab.
                while (m_decals.Count > 0)
                {
                    var decal = m_decals[0];
                    m_decals.Remove(decal);
                    decal.ReturnToPool();
                }
            }
        }
    }
}
