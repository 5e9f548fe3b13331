namespace WelroLor
{
    /// <summary>
    /// State of the story menu.
    /// </summary>
    public enum MenuStoryState
    {
        Hidden,
        Idle,
        LevelSelection,
        QuestBriefing
    }
}
