namespace WelroLor
{
    /// <summary>
    /// Chance that a drop source drops a kind of drop.
    /// </summary>
    public interface IPickingChance
    {
        float GetDropChance(DropType dropType);
    }
}
