namespace WelroLor
{
    /// <summary>
    /// When the prepare VFX of an action starts: with the prepare animation or its loop.
    /// </summary>
    public enum PrepareVfxType
    {
        Start,
        Loop
    }
}
