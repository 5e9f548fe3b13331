/*
 * Stun settings: the mask ORs one bit per blocked type, each worth 2 to the power of the type's
 * value. Only values 0 to 2 reach the character through SetActionFetters. GenerateAffliction wraps
 * this asset in an AfflictionStun.
 */
namespace WelroLor
{
    public sealed class AfflictionStunEffectData : AfflictionEffectData
    {
        /// <summary>
        /// A stun blocks physical and magical actions and movement alike.
        /// </summary>
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent(MightyActionFettersComponent.GetActionFetterByteValue(ActionEffectTypes.Physical) | MightyActionFettersComponent.GetActionFetterByteValue(ActionEffectTypes.Magical) | MightyActionFettersComponent.GetActionFetterByteValue(ActionEffectTypes.Movement));

        public override AfflictionType GetAfflictionType() {
            return AfflictionType.Stun;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData) {
            return new AfflictionStun(afflictionData, this);
        }
    }
}
