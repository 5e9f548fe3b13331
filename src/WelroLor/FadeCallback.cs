namespace WelroLor
{
    /// <summary>
    /// Step callback of a FadeData sequence.
    /// </summary>
    public delegate void FadeCallback();
}
