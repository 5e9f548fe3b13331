namespace WelroLor
{
    /// <summary>
    /// Called when a spawned character dies (spawn data index).
    /// </summary>
    public delegate void SpawnedCharacterDeathDelegate(int spawnDataIndex);
}
