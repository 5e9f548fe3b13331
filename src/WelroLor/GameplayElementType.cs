namespace WelroLor
{
    /// <summary>
    /// Kind of drop source. Count, the last value, stands for "unknown" and gets no entry
    /// in DungeonInfo's element counts.
    /// </summary>
    public enum GameplayElementType
    {
        Enemy,
        Chest,
        Mimic,
        Destructible,
        Count
    }
}
