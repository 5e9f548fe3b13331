namespace WelroLor
{
    /// <summary>
    /// Called when an NPC death fade ends.
    /// </summary>
    public delegate void EndFadeDelegate();
}
