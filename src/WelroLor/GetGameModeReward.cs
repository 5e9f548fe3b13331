namespace WelroLor
{
    /// <summary>
    /// Level-up watcher for game-mode unlocks.
    /// </summary>
    public delegate void GetGameModeReward(int level, GameModeId gameModeId);
}
