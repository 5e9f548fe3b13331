namespace WelroLor
{
    /// <summary>
    /// How an action cooldown runs: not at all, with game time, or on each enemy hit.
    /// GameCharacter groups actions by this value; None actions are never registered.
    /// </summary>
    public enum CooldownType
    {
        None,
        Timer,
        HitEnemy
    }
}
