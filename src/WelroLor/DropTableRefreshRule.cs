namespace WelroLor
{
    /// <summary>
    /// When a guaranteed or replacement drop resets.
    /// </summary>
    public enum DropTableRefreshRule
    {
        CurrentDraw,
        Daily
    }
}
