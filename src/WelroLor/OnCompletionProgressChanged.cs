namespace WelroLor
{
    /// <summary>
    /// Rift completion progress watcher.
    /// </summary>
    public delegate void OnCompletionProgressChanged(float progress);
}
