namespace WelroLor
{
    /// <summary>
    /// The revive screen, told when the player enters it.
    /// </summary>
    public interface IReviveUI
    {
        void NotifyReviveEnter();
    }
}
