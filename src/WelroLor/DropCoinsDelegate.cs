namespace WelroLor
{
    /// <summary>
    /// Targetable hook to drop coins.
    /// </summary>
    public delegate void DropCoinsDelegate();
}
