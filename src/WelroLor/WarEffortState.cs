namespace WelroLor
{
    /// <summary>
    /// Phase of the guild war effort (parsed by name from the season data).
    /// </summary>
    public enum WarEffortState
    {
        Unavailable,
        InProgress,
        InBonusPhase,
        InCoolDown
    }
}
