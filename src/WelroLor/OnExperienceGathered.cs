namespace WelroLor
{
    /// <summary>
    /// RewardPack watcher for experience pickups.
    /// </summary>
    public delegate void OnExperienceGathered(int amount);
}
