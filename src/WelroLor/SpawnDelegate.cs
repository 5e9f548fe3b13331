using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Targetable hook spawning a summoned character.
    /// </summary>
    public delegate void SpawnDelegate(GameObject enemy, Vector3 position, int spawnDataIndex, SpawnedCharacterDeathDelegate deathDelegate);
}
