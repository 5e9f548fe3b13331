namespace WelroLor
{
    /// <summary>
    /// RewardPack watcher for material pickups.
    /// </summary>
    public delegate void OnMaterialDropGathered(int materialDropIndex);
}
