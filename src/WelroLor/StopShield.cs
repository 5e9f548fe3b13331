namespace WelroLor
{
    /// <summary>
    /// Callback stopping a shield (ShieldEffectLogic / CharacterShieldComponent).
    /// </summary>
    public delegate void StopShield();
}
