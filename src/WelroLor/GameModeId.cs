namespace WelroLor
{
    /// <summary>
    /// Game mode unlocked by a level-up reward. The code names no value; the reward assets
    /// carry the numbers.
    /// </summary>
    public enum GameModeId
    {
    }
}
