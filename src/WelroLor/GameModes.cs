namespace WelroLor
{
    /// <summary>
    /// Mode a level is played in.
    /// </summary>
    public enum GameModes
    {
        Story,
        Rift,
        Tutorial
    }
}
