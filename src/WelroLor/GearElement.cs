namespace WelroLor
{
    /// <summary>
    /// Element of a gear. 0 to 3 are the real elements (GearSystemData keeps 4 rank-up recipe
    /// rows, indexed by the value); Count marks "any element" (Rift, SeasonInfo).
    /// </summary>
    public enum GearElement
    {
        Neutral = 0,
        Fire = 1,
        Ice = 2,
        Nature = 3,
        Count = 4
    }
}
