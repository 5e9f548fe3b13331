namespace WelroLor
{
    /// <summary>
    /// Targetable hook stopping a shield.
    /// </summary>
    public delegate void StopShieldDelegate(ShieldData shieldData, ushort sourceId);
}
