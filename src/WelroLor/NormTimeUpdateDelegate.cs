namespace WelroLor
{
    /// <summary>
    /// Animator state callback with the state's normalized time.
    /// </summary>
    public delegate void NormTimeUpdateDelegate(float normalizedTime);
}
