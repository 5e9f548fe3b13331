namespace WelroLor
{
    /// <summary>
    /// Kind of affliction. CharacterAfflictionComponent keeps one manager per value (8 slots)
    /// and AfflictionLiabilitiesComponent one bit per value.
    /// </summary>
    public enum AfflictionType
    {
        Stun,
        Knockback,
        Hook,
        Immobilize,
        Silence,
        Dot,
        CooldownModifier
    }
}
