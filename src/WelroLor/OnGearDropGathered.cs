namespace WelroLor
{
    /// <summary>
    /// RewardPack watcher for gear pickups.
    /// </summary>
    public delegate void OnGearDropGathered(int gearDropIndex);
}
