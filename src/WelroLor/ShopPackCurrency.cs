namespace WelroLor
{
    /// <summary>
    /// Currency a shop pack is paid with: real money (IAP), soft or hard currency, or a gacha key.
    /// </summary>
    public enum ShopPackCurrency
    {
        IAP,
        SC,
        HC,
        HardGachaKey,
        EventGachaKey,
        GuildGachaKey
    }
}
