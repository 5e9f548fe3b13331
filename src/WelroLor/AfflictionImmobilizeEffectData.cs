/*
 * Immobilize settings: the fetter mask defaults to the Movement bit alone, and GenerateAffliction
 * wraps this asset in an AfflictionImmobilize.
 */
namespace WelroLor
{
    public sealed class AfflictionImmobilizeEffectData : AfflictionEffectData
    {
        /// <summary>
        /// GetActionFetterByteValue gives 2 to the power of the type's value; only values 0 to 2
        /// reach the character through SetActionFetters.
        /// </summary>
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent(MightyActionFettersComponent.GetActionFetterByteValue(ActionEffectTypes.Movement));

        public override AfflictionType GetAfflictionType() {
            return AfflictionType.Immobilize;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData) {
            return new AfflictionImmobilize(afflictionData, this);
        }
    }
}
