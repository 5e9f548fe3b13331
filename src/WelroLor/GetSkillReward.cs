namespace WelroLor
{
    /// <summary>
    /// Level-up watcher for skill rewards.
    /// </summary>
    public delegate void GetSkillReward(int level, SkillData skillData);
}
