namespace WelroLor
{
    /// <summary>
    /// Weapon handling style (GearSystemData.GetPlaystyleFromGearType).
    /// </summary>
    public enum GearPlaystyle
    {
        OneHandSlash,
        OneHandThrust,
        OneHandCast,
        TwoHands
    }
}
