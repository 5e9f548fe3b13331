namespace WelroLor
{
    /// <summary>
    /// Secondary tutorials; none exists yet, so Count, the size of the completion array,
    /// is 0.
    /// </summary>
    public enum TutorialSecondary
    {
        Count = 0
    }
}
