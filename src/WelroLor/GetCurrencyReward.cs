namespace WelroLor
{
    /// <summary>
    /// Level-up watcher for currency rewards.
    /// </summary>
    public delegate void GetCurrencyReward(int level, MightyCurrencyType currencyType, uint currencyQuantity);
}
