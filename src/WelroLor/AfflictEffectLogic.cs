/*
 * Runtime logic for an AfflictEffect. It first runs the inherited attack application, then
 * afflicts every collected target with the effect's affliction data, passing along the source
 * stats, action form report, tracking markers and source id.
 */
namespace WelroLor
{
    public class AfflictEffectLogic : AttackEffectLogic
    {
        public AfflictEffectLogic(AfflictEffect effect) : base(effect)
        {
        }

        public override void Initialize(IMightyActionSource source)
        {
            base.Initialize(source);
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            base.ApplyActionEffectToTargets(sourceStats, sourceId, sourceActionFormReport);

            // The constructor only takes an AfflictEffect, so this cast matches the stored effect.
            AfflictEffect affliction = (AfflictEffect)m_effect;
            var targetCount = m_effectTargets.Count;
            for (int i = 0; i < targetCount; i++)
            {
                Targetable targetable = m_effectTargets[i];

                targetable.Afflict(affliction.m_AfflictionData, sourceStats, sourceActionFormReport, m_actionTrackingMarkers, sourceId);
            }
        }

        public override void Reset()
        {
        }
    }
}
