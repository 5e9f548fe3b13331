namespace WelroLor
{
    /// <summary>
    /// Kind of shop pack.
    /// </summary>
    public enum ShopPackType
    {
        Empty,
        Common,
        Gacha
    }
}
