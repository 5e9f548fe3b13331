namespace WelroLor
{
    /// <summary>
    /// Timed callback of a ComposedVfx (timer/fade start).
    /// </summary>
    public delegate void ComposedVFXTimedFunc(ComposedVfx vfx);
}
