namespace WelroLor
{
    /// <summary>
    /// Targetable hook returning the hit VFX scale.
    /// </summary>
    public delegate float GetScaleDelegate();
}
