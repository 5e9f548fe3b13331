namespace WelroLor
{
    /// <summary>
    /// Action cooldown watcher.
    /// </summary>
    public delegate void OnActionCooldownProgressChanged();
}
