namespace WelroLor
{
    /// <summary>
    /// Skill progress watcher.
    /// </summary>
    public delegate void OnSkillProgressChanged(float progress);
}
