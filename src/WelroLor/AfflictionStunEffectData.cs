namespace WelroLor
{
    public sealed class AfflictionStunEffectData : AfflictionEffectData
    {
        /// <summary>
        /// A mask of 1 blocks only the type at bit 0.
        /// </summary>
        public MightyActionFettersComponent m_ActionFettersToApply = new MightyActionFettersComponent(1);

        public override AfflictionType GetAfflictionType() {
            return AfflictionType.Stun;
        }

        public override IAffliction GenerateAffliction(AfflictionData afflictionData) {
            return new AfflictionStun(afflictionData, this);
        }
    }
}
