/*
 * Settings for the cooldown modifier: m_Value and m_IsValueRelative are passed to
 * ModifyAllSkillCooldown, and GenerateAffliction wraps this asset in an
 * AfflictionCooldownModifier.
 */
namespace WelroLor
{
    public sealed class AfflictionCooldownModifierEffectData : AfflictionEffectData
    {
        /// <summary>
        /// Starts with no fetter bits set.
        /// </summary>
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent(0);
        public float m_Value = -1.0f;
        public bool m_IsValueRelative = true;

        public override AfflictionType GetAfflictionType() {
            return AfflictionType.CooldownModifier;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData) {
            return new AfflictionCooldownModifier(afflictionData, this);
        }
    }
}
