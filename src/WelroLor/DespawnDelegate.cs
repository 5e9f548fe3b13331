namespace WelroLor
{
    /// <summary>
    /// Targetable hook to despawn the owner.
    /// </summary>
    public delegate void DespawnDelegate();
}
