namespace WelroLor
{
    /// <summary>
    /// Targetable hook forwarding a heal.
    /// </summary>
    public delegate void HealDelegate(float value);
}
