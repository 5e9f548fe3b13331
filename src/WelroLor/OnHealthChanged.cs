namespace WelroLor
{
    /// <summary>
    /// Health watcher (normalized health).
    /// </summary>
    public delegate void OnHealthChanged(float normalizedHealth);
}
