namespace WelroLor
{
    /// <summary>
    /// When a spawner starts.
    /// </summary>
    public enum SpawnerStartCondition
    {
        None,
        RandomChance,
        GameEventTrigger
    }
}
