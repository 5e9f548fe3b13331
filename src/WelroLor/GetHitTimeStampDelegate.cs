namespace WelroLor
{
    /// <summary>
    /// Targetable hook returning the last-hit time.
    /// </summary>
    public delegate float GetHitTimeStampDelegate();
}
