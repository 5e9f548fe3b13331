namespace WelroLor
{
    /// <summary>
    /// RewardPack watcher for currency pickups.
    /// </summary>
    public delegate void OnCurrencyGathered(int amount);
}
