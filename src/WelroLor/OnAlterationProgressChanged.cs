namespace WelroLor
{
    /// <summary>
    /// Alteration (affliction/buff) progress watcher.
    /// </summary>
    public delegate void OnAlterationProgressChanged(float progress, byte stackCount);
}
