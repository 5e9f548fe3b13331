namespace WelroLor
{
    /// <summary>
    /// Which action a character is preparing.
    /// </summary>
    public enum PrepareActionType
    {
        BasicAttack,
        Skill
    }
}
