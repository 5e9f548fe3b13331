/*
 * Spawns the configured characters around each target and caps how many of each are alive.
 * Initialize must run first: it pools the prefabs and takes the caster's NavMeshAgent, which snaps
 * each spawn spot to a path end. Counters rise on each spawn and fall through the death callback
 * handed to every spawned character.
 */
using UnityEngine;
using Rendavio;
using System.Collections.Generic;

namespace WelroLor
{
    public class SpawnEffectLogic : ActionEffectLogic
    {
        #region Fields

        /// <summary>
        /// Scratch buffer for path corners, reused so no array is allocated per spawn.
        /// </summary>
        private Vector3[] m_corners = new Vector3[5];

        private NavMeshPath m_path = new NavMeshPath();

        private NavMeshAgent m_navMeshAgent;

        /// <summary>
        /// One live count per spawn data entry at the same index, sized in the constructor.
        /// </summary>
        private List<int> m_spawnCounters;

        private SpawnedCharacterDeathDelegate m_delegate;

        #endregion

        #region Constructors

        public SpawnEffectLogic(SpawnEffect effect) :
            base(effect)
        {
            m_spawnCounters = new List<int>();
            
            for (int i = 0; i < effect.m_spawnData.Count; ++i)
            {
                m_spawnCounters.Add(0);
            }

            m_delegate = OnSpawnedCharacterDeath;
        }

        #endregion

        #region Overriden methods

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            var effect = (SpawnEffect)m_effect;

            int targetCount = m_effectTargets.Count;
            for (int i = 0; i < targetCount; i++)
            {
                var targetable = m_effectTargets[i];

                var originPosition = targetable.transform.position;
                var originRotation = targetable.transform.rotation;
                var currentSpawnData = effect.m_spawnData;
                for (int j = 0; j < currentSpawnData.Count; ++j)
                {
                    var characterLimit = currentSpawnData[j].m_limit;
                    // Example: with a limit of 2, two spawns pass and later ones are skipped until
                    // a death callback lowers the count; a limit of 0 never blocks.
                    if (characterLimit <= 0 || m_spawnCounters[j] < characterLimit)
                    {
                        // The local offset is turned by the target's rotation, so it follows the
                        // target's facing.
                        Vector3 spawnPosition = originPosition + (originRotation * currentSpawnData[j].m_localPosition);

                        m_navMeshAgent.CalculatePath(spawnPosition, m_path);
                        int cornersCount = m_path.GetCornersNonAlloc(m_corners);

                        // The last corner written is used as the spawn spot; with no path, the
                        // target's own position is used.
                        spawnPosition = cornersCount > 0 ? m_corners[cornersCount - 1] : originPosition;

                        // The entry index is passed so that the death callback can find its
                        // counter.
                        targetable.Spawn(currentSpawnData[j].m_poolableCharacterPrefab, spawnPosition, j, m_delegate);
                        ++m_spawnCounters[j];
                    }
                }
            }
        }

        public override void Initialize(IMightyActionSource source)
        {
            var effect = (SpawnEffect)m_effect;
            GameObject spawnedVfxPrefab = MightyDataManager.Instance.SpawnedEnemyVfxPrefab;

            WelroLor.MightyPoolManager._CreatePoolIfNeeded(spawnedVfxPrefab, null, PoolEmptyStrategy.Extend_Double, 5);

            int spawnDataCount = effect.m_spawnData.Count;

            for (int i = 0; i < spawnDataCount; ++i)
            {
                WelroLor.MightyPoolManager._CreatePoolIfNeeded(effect.m_spawnData[i].m_poolableCharacterPrefab, null, PoolEmptyStrategy.Extend_Double, 5);
            }
            
            m_navMeshAgent = source.GetTargetable().GetComponent<NavMeshAgent>();
        }

        public override void Reset()
        {
        }

        #endregion

        #region Private methods

        private void OnSpawnedCharacterDeath(int spawnDataIndex)
        {
            --m_spawnCounters[spawnDataIndex];
        }

        #endregion
    }
}
