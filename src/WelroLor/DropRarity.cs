namespace WelroLor
{
    /// <summary>
    /// Rarity of a drop or card, from the most to the least frequent.
    /// </summary>
    public enum DropRarity
    {
        Common,
        Uncommon,
        Rare
    }
}
