namespace WelroLor
{
    /// <summary>
    /// Something a GameEventTrigger starts (a spawner waiting for its trigger).
    /// </summary>
    public interface IGameEvent
    {
        void StartGameEvent();
    }
}
