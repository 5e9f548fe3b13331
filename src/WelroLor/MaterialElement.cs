namespace WelroLor
{
    /// <summary>
    /// Element of a crafting material: the second index of the 15 x 5 material grid
    /// (MightyResourcesPack.MaterialElementCount = 5), so the five elements are 0 to 4 and Count is 5.
    /// </summary>
    public enum MaterialElement
    {
        Universal = 0,
        Neutral = 1,
        Fire = 2,
        Ice = 3,
        Nature = 4,
        Count = 5
    }
}
