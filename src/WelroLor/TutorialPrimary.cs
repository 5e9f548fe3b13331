namespace WelroLor
{
    /// <summary>
    /// Primary tutorials, in the order they are played (MightyPlayerTutorialProgression
    /// returns the first one not completed); Count sizes the completion array.
    /// </summary>
    public enum TutorialPrimary
    {
        FirstDungeon = 0,
        FirstDungeonRewards = 1,
        InventoryEquip = 2,
        DungeonSelection = 3,
        ShortcutEquip = 4,
        InventoryUpgrade = 5,
        Count = 6
    }
}
