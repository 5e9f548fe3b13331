namespace WelroLor
{
    /// <summary>
    /// Kind of action requested through ActionParams.m_actionType.
    /// </summary>
    public enum ActionType
    {
        Attack,
        Skill,
        Custom,
        Teleport
    }
}
