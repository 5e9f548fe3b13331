namespace WelroLor
{
    /// <summary>
    /// Skill button selection callback (skill index).
    /// </summary>
    public delegate void SelectSkill(int skillIndex);
}
