namespace WelroLor
{
    /// <summary>
    /// How a heal amount is computed.
    /// </summary>
    public enum HealParametersType
    {
        None,
        Relative,
        Fixed
    }
}
