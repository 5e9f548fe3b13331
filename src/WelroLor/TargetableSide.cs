using System;

namespace WelroLor
{
    /// <summary>
    /// Faction of a Targetable, as a bit mask: sides match when they share a bit
    /// (Targetable.CanHit, MightyTargetManager). Hero and Player are the names the AI tasks search
    /// the human side by. A destructible prop carries the Boss bit besides its own, so the player
    /// (attacking Monster | Boss) targets and breaks it, while monsters (attacking Human, allied to
    /// Monster) leave it alone.
    /// </summary>
    [Flags]
    public enum TargetableSide
    {
        None = 0,
        Human = 1 << 0,
        Hero = Human,
        Player = Human,
        Monster = 1 << 1,
        Boss = 1 << 2,
        Destructible = (1 << 3) | Boss
    }
}
