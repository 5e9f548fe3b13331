namespace WelroLor
{
    /// <summary>
    /// Skill cooldown watcher (skill index).
    /// </summary>
    public delegate void OnSkillCooldownProgressChanged(int skillIndex);
}
