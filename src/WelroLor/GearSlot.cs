namespace WelroLor
{
    /// <summary>
    /// Equipment slot. None is 0; the eight slots are 1 to 8 (MightyPlayerStash stores slot
    /// value - 1 in an array of OffHand entries, armour runs Helmet..MainHand exclusive) and Count is
    /// one past OffHand. GearSlots and FullBody are labels only (MenuEquipmentList), kept past Count
    /// so that loops up to Count never reach them.
    /// </summary>
    public enum GearSlot
    {
        None = 0,
        Helmet = 1,
        Shoulder = 2,
        Chest = 3,
        Gauntlets = 4,
        Pants = 5,
        Boots = 6,
        MainHand = 7,
        OffHand = 8,
        Count = 9,
        GearSlots = 10,
        FullBody = 11
    }
}
