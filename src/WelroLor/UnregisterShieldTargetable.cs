namespace WelroLor
{
    /// <summary>
    /// Callback unregistering a shielded target.
    /// </summary>
    public delegate void UnregisterShieldTargetable();
}
