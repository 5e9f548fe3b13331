/*
 * Knockback settings: the push covers m_Distance over m_Duration, and the fetters are re-applied
 * each frame while it lasts.
 */
namespace WelroLor
{
    public sealed class AfflictionKnockbackEffectData : AfflictionEffectData
    {
        /// <summary>
        /// Value 1 sets only bit 0, the fetter for the ActionEffectTypes value 0.
        /// </summary>
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent(1);
        public float m_Distance = 1.0f;

        public override AfflictionType GetAfflictionType() {
            return AfflictionType.Knockback;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData) {
            return new AfflictionKnockback(afflictionData, this);
        }
    }
}
