namespace WelroLor
{
    /// <summary>
    /// Called when a ComposedVfx completes.
    /// </summary>
    public delegate void ComposedVFXCompleteFunc(ComposedVfx vfx);
}
