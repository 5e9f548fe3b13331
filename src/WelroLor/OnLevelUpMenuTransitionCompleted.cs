namespace WelroLor
{
    /// <summary>
    /// Level-up menu transition callback.
    /// </summary>
    public delegate void OnLevelUpMenuTransitionCompleted();
}
