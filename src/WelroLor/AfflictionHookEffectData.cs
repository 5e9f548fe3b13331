/*
 * Hook settings: m_Distance caps how far the target is pulled, and m_DistanceSafe is a gap kept on
 * top of both body radii.
 */
namespace WelroLor
{
    public sealed class AfflictionHookEffectData : AfflictionEffectData
    {
        /// <summary>
        /// Value 1 sets only bit 0, the fetter for the ActionEffectTypes value 0.
        /// </summary>
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent(1);
        public float m_Distance = 1.0f;
        public float m_DistanceSafe = 1.0f;

        public override AfflictionType GetAfflictionType() {
            return AfflictionType.Hook;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData) {
            return new AfflictionHook(afflictionData, this);
        }
    }
}
