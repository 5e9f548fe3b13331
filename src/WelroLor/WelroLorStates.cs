namespace WelroLor
{
    /// <summary>
    /// States of the game-mode FSM; None means "no state change requested".
    /// </summary>
    public enum WelroLorStates
    {
        None,
        InitializeGameplay,
        Gameplay,
        Pause,
        BossIntro,
        PrepareEndGame,
        EndGame,
        Outro
    }
}
