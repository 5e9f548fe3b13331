namespace WelroLor
{
    /// <summary>
    /// The pause screen, told when the game pauses; its buttons can be made inactive.
    /// </summary>
    public interface PauseUI
    {
        void NotifyPauseEnter();
        void SetInteractable(bool interactable);
    }
}
