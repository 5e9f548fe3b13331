namespace WelroLor
{
    /// <summary>
    /// Unit a buff lifetime is counted in.
    /// </summary>
    public enum BuffDurationType
    {
        Seconds,
        NbAttacks
    }
}
