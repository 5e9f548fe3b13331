namespace WelroLor
{
    /// <summary>
    /// Condition gating a drop-table entry.
    /// </summary>
    public enum DropTableConditionalRule
    {
        TutorialFinished,
        TutorialNotFinished,
        PlayerLevel,
        QuestFinished,
        MoneySpent
    }
}
