namespace WelroLor
{
    /// <summary>
    /// Kind of an action effect. The value is also a bit position in
    /// MightyActionFettersComponent: Affliction.SetActionFetters copies bits 0 to 2, the three real
    /// kinds, and the stun/hook/knockback mask of 1 blocks Physical attacks (their movement is
    /// already stopped by the speed factor). None lies outside those bits.
    /// </summary>
    public enum ActionEffectTypes
    {
        Physical = 0,
        Magical = 1,
        Movement = 2,
        None = 3
    }
}
