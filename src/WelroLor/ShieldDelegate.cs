namespace WelroLor
{
    /// <summary>
    /// Targetable hook forwarding a shield.
    /// </summary>
    public delegate void ShieldDelegate(ShieldData shieldData, ushort sourceId, UnregisterShieldTargetable unregisterTargetableDelegate);
}
