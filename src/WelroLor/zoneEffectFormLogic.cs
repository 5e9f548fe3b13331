/*
 * Turns a ZoneEffectForm into runtime objects. CreateSpawnedPrefabPools prepares the vfx and decal
 * pools. StartForm takes a pooled zone of the configured shape, places it and starts it.
 * StartDecal, StopDecal and Reset manage a single decal parented to the source.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class ZoneEffectFormLogic : ActionFormLogic
    {
        private Decal m_spawnedDecal;

        public ZoneEffectFormLogic(ZoneEffectForm form) : base(form)
        {
        }

        public override void CreateSpawnedPrefabPools()
        {
            ZoneEffectForm form = (ZoneEffectForm)m_form;

            form.m_zoneEffectData.Vfx.CreatePools();

            if (form.m_decal != null)
            {
                MightyPoolManager._CreatePoolIfNeeded(form.m_decal);
            }
        }

        public override void StartForm(IMightyActionSource src, ActionEffectLogic effect)
        {
            ZoneEffectForm form = (ZoneEffectForm)m_form;
            // The source resolves the form's target type into a concrete side.
            TargetableSide side = src.GetTargetSideFromTargetType(form.m_zoneEffectData.TargetType);
            Targetable caster = src.GetTargetable();
            ZoneEffect zoneEffect = ZoneEffect.GetZoneEffect(form.m_zoneEffectData.ShapeType);

            if (form.m_attached)
            {
                // An attached zone moves and turns with the source; the offset is local, so it
                // rotates with the source.
                zoneEffect.transform.SetParent(src.GetTransform(), false);
                zoneEffect.transform.localPosition = form.m_positionOffset;
                zoneEffect.transform.localRotation = Quaternion.identity;
            }
            else
            {
                Transform sourceTransform = src.GetTransform();
                // A detached zone is placed once: the offset is added in world space without being
                // rotated, and the rotation is a one-time copy.
                zoneEffect.transform.position = sourceTransform.position + form.m_positionOffset;
                zoneEffect.transform.rotation = sourceTransform.rotation;
            }

            zoneEffect.StartZoneEffect(form.m_zoneEffectData, effect, side, caster);
            // Source id and stats are set after the zone starts and must be in place before its
            // updates apply the effect.
            zoneEffect.SourceId = src.GetCharacterId();
            zoneEffect.SetSourceStats(src.GetCurrentStats());
        }

        public override void StartDecal(IMightyActionSource src, float animationDuration)
        {
            ZoneEffectForm form = (ZoneEffectForm)m_form;

            if (form.m_decal)
            {
                m_spawnedDecal = MightyPoolManager.GetFreeElement<Decal>(form.m_decal);
                // The decal is always parented to the source, whether or not the zone itself is
                // attached.
                m_spawnedDecal.transform.SetParent(src.GetTransform(), false);
                m_spawnedDecal.transform.localPosition = form.m_positionOffset;
                m_spawnedDecal.transform.localRotation = Quaternion.identity;
                m_spawnedDecal.StartAnimation(animationDuration);
            }
        }

        public override void StopDecal()
        {
            if (m_spawnedDecal)
            {
                m_spawnedDecal.ReturnToPool();
                m_spawnedDecal = null;
            }
        }

        public override void Reset()
        {
            StopDecal();
        }
    }
}
