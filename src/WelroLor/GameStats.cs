namespace WelroLor
{
    /// <summary>
    /// Character stat ids. 0 to 5 are the six stats in StatsComponent and CSV column order
    /// (GearGenerator, FederatedProfileAccessor and BuffEffectsData cast 0..5). The buff rim colour
    /// names come after them and Count closes the list: InGameVisualComponent sizes its colour table
    /// with Count and writes those names into it, and EnemyData adds every value to a dictionary,
    /// so no two names may share a value.
    /// </summary>
    public enum GameStats
    {
        STR = 0,
        CHC = 1,
        CHD = 2,
        HP = 3,
        DEF = 4,
        BLOCK = 5,
        AttackPower,
        CriticalChance,
        Reach,
        Defense,
        HpRegen,
        Count
    }
}
