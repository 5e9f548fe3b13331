namespace WelroLor
{
    /// <summary>
    /// How an attack or damage-over-time amount is computed.
    /// </summary>
    public enum DamageParametersType
    {
        None,
        Stats,
        Fixed
    }
}
