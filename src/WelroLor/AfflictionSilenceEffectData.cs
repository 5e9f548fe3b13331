/*
 * Silence settings: the fetter mask defaults to the Magical bit alone, and GenerateAffliction
 * wraps this asset in an AfflictionSilence.
 */
namespace WelroLor
{
    public sealed class AfflictionSilenceEffectData : AfflictionEffectData
    {
        /// <summary>
        /// The mask bit is 2 to the power of the type's value; only values 0 to 2 reach the
        /// character through SetActionFetters.
        /// </summary>
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent(MightyActionFettersComponent.GetActionFetterByteValue(ActionEffectTypes.Magical));

        public override AfflictionType GetAfflictionType() {
            return AfflictionType.Silence;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData) {
            return new AfflictionSilence(afflictionData, this);
        }
    }
}
