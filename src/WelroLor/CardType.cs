namespace WelroLor
{
    /// <summary>
    /// Display mode of a MightyCard.
    /// </summary>
    public enum CardType
    {
        Unknown,
        Preview,
        Full
    }
}
