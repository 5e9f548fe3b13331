namespace WelroLor
{
    /// <summary>
    /// Kind of gear. The order is relied on: armour first (Helmet..OneHandSword exclusive), the
    /// one-handed weapons OneHandSword..OneHandWand as one run, then Shield and last the two-handed
    /// weapon. GearGenerator gives every type before Shield its own stat row (OneHandSword included)
    /// and builds the rest from the sword and shield rows; MightyPlayerStash and MightyCard treat
    /// TwoHandsHammer and above as two-handed and [ShieldMin, ShieldMax) as shields.
    /// Gear_LENGTH (= WEAPONS) ends the real types; WEAPONS and Max are the "any weapon"/"any gear"
    /// war effort choices (Rift picks 0..15) and WarriorEquip ends that list (GuildWarEffortGive).
    /// Each alias is declared after its first name so ToString gives the real name.
    /// </summary>
    public enum GearType
    {
        Helmet = 0,
        Shoulder = 1,
        Chest = 2,
        Gauntlets = 3,
        Pants = 4,
        Boots = 5,
        OneHandSword = 6,
        OneHandHammer = 7,
        OneHandAxe = 8,
        OneHandSpear = 9,
        OneHandStaff = 10,
        OneHandWand = 11,
        Shield = 12,
        ShieldMin = Shield,
        TwoHandsHammer = 13,
        First2HandedWeapon = TwoHandsHammer,
        ShieldMax = TwoHandsHammer,
        WEAPONS = 14,
        Gear_LENGTH = WEAPONS,
        Max = 15,
        WarriorEquip = 16
    }
}
