namespace WelroLor
{
    /// <summary>
    /// Rift timer progress watcher.
    /// </summary>
    public delegate void OnTimerProgressChanged(float progress);
}
