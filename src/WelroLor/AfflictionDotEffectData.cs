/*
 * Dot settings: with the Stats type m_Damage multiplies the source's attack damage, with Fixed it
 * is the damage itself, and m_TickCount hits are spread over m_Duration.
 */
namespace WelroLor
{
    public sealed class AfflictionDotEffectData : AfflictionEffectData
    {
        public DamageParametersType m_DamageParametersType = DamageParametersType.Stats;
        public float m_Damage = 1.0f;
        public int m_TickCount = 2;

        public override AfflictionType GetAfflictionType() {
            return AfflictionType.Dot;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData) {
            return new AfflictionDot(afflictionData, this);
        }
    }
}
