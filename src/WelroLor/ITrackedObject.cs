using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Something a spawner wave spawns and tracks until it is done (killed, opened, broken).
    /// </summary>
    public interface ITrackedObject
    {
        Transform GetLinkedTransform();

        /// <summary>
        /// Progress towards done, in [0, 1].
        /// </summary>
        float GetTrackedProgression();

        void OnSpawnedBySpawnerWave(MightySpawnerWave wave);
    }
}
