namespace WelroLor
{
    /// <summary>
    /// Alteration stop watcher.
    /// </summary>
    public delegate void OnAlterationStopped();
}
