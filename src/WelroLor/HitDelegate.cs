namespace WelroLor
{
    /// <summary>
    /// Targetable hook forwarding a hit to GameCharacter.Hit.
    /// </summary>
    public delegate void HitDelegate(ActionEffectTypes damageType, float baseDamage, bool isCritical, ushort sourceId, float shakeFactor, ref AttackReport attackReport);
}
