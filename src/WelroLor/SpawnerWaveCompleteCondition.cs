namespace WelroLor
{
    /// <summary>
    /// When a spawner wave counts as complete.
    /// </summary>
    public enum SpawnerWaveCompleteCondition
    {
        None,
        AllTrackedObjectsCompleted
    }
}
