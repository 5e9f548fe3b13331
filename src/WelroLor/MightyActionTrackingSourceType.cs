namespace WelroLor
{
    /// <summary>
    /// Who performed a tracked action (damage totals in MightyBaseGame).
    /// </summary>
    public enum MightyActionTrackingSourceType
    {
        Player,
        Summon,
        BaseEnemy,
        Boss
    }
}
