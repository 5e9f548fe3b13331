namespace WelroLor
{
    /// <summary>
    /// Called when a Targetable is unregistered.
    /// </summary>
    public delegate void UnregisterTargetableDelegate(Targetable targetable);
}
