namespace WelroLor
{
    /// <summary>
    /// Kind of daily-quest watcher a DailyQuestDescriptor builds.
    /// </summary>
    public enum ImplementedWatcher
    {
        Complete_X_Quest_Objective,
        UnlockSpecifiqueCastle,
        LevelUp_X_Item,
        Complete_X_QuestHardMode_Objective,
        UseAnySkills_X_Times,
        Complete_X_DailyQuests
    }
}
