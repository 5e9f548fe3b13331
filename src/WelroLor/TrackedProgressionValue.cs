namespace WelroLor
{
    /// <summary>
    /// Progression statistic watched by daily quests. ProgressionMonitor makes one bucket
    /// for each of the values 0 to 5.
    /// </summary>
    public enum TrackedProgressionValue
    {
        QuestFinished = 0,
        CastleReached = 1,
        ItemUpgraded = 2,
        SkillUsed = 3,
        ReviveUsed = 4,
        DailyQuestCompleted = 5
    }
}
