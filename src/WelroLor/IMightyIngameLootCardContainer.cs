namespace WelroLor
{
    /// <summary>
    /// An in-game screen that shows loot cards (marker: nothing is called through it).
    /// </summary>
    public interface IMightyIngameLootCardContainer
    {
    }
}
