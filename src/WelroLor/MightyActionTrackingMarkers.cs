namespace WelroLor
{
    /// <summary>
    /// Tags an action for damage tracking: who performed it and whether it was a skill.
    /// </summary>
    public struct MightyActionTrackingMarkers
    {
        public MightyActionTrackingSourceType SourceType;
        public bool IsSkill;
    }
}
