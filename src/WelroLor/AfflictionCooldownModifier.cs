/*
 * Instant affliction: Start shifts the remaining cooldown of all the character's skills by the
 * effect data's value, absolute or relative, and then stops itself in the same call. It therefore
 * never stays active, and GetProgress is fixed at 1.
 */
using Rendavio;

namespace WelroLor
{
    /// <summary>
    ///     Skill cooldown modifier on last
    /// </summary>
    public sealed class AfflictionCooldownModifier : SimpleAffliction<AfflictionCooldownModifierEffectData>
    {
        public AfflictionCooldownModifier(AfflictionData afflictionData, AfflictionCooldownModifierEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData) {}

        public override float GetProgress()
        {
            return 1.0f;
        }

        public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId) {
            base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId);
           
            character.ModifyAllSkillCooldown(m_AfflictionEffectData.m_Value, m_AfflictionEffectData.m_IsValueRelative);
            m_StackCount++;

            // Stop brings the count back down and runs the base stop, so stopped watchers fire and
            // the lists are cleared within this Start.
            Stop(character);
        }

        public override void Stop(GameCharacter character)
        {
            m_StackCount--;

            base.Stop(character);
        }
    }
}
