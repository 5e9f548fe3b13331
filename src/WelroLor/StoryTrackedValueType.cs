namespace WelroLor
{
    /// <summary>
    /// Value tracked by a story objective.
    /// </summary>
    public enum StoryTrackedValueType
    {
        EnemiesKilled,
        EnemiesNotKilled,
        ChestOpened,
        ChestNotOpened,
        BarrelBroken,
        Death,
        DungeonDeathCount,
        DungeonFinished
    }
}
