namespace WelroLor
{
    /// <summary>
    /// Kind of gacha, the key of GachaProgression. The code names no value; the shop assets
    /// carry the numbers.
    /// </summary>
    public enum GachaType
    {
    }
}
