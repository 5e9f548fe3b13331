/*
 * Enemy that spills coins each time it is hit. DropCoins spreads the drop onto five navmesh points
 * around it and plays a pooled coin VFX attached to it. Its rewards come from the story drop
 * manager's bonus drops pack, and when rewarding it drops every item, with one navmesh destination
 * per drop.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class Mimic : Enemy
    {
        /*INITIALIZATION*/
        public override void Initialize(bool backFromPool)
        {
            base.Initialize(backFromPool);

            GameObject mimicDropCoinsVfxPrefab = MightyDataManager.Instance.MimicDropCoinsVfxPrefab;
            // Makes sure the coin VFX pool exists before the first hit; the pool starts at 5 and
            // doubles when empty.
            MightyPoolManager._CreatePoolIfNeeded(mimicDropCoinsVfxPrefab, null, PoolEmptyStrategy.Extend_Double, 5);
        }

        public override void InitializeAsSummonedEnemy(int spawnDataIndex = 0, SpawnedCharacterDeathDelegate deathDelegate = null)
        {
            //Nothing!
        }
        /*END OF INITIALIZATION*/

        public override void Hit(ActionEffectTypes damageType, float baseDamage, bool isCritical, ushort sourceId, float shakeFactor, ref AttackReport attackReport)
        {
            // Coins drop before the base hit is applied.
            DropCoins();
            base.Hit(damageType, baseDamage, isCritical, sourceId, shakeFactor, ref attackReport);
        }

        public override void DropCoins()
        {
            m_dropDestinations.Clear();
            // Asks for 5 positions around the mimic, which Drop then uses as destinations.
            UPMUtilities.ComputeSurroundingPositionsInNavmesh(ref m_dropDestinations, 5, transform.position);
            m_dropSource.Drop(transform.position, ref m_dropDestinations);

            var vfx = MightyPoolManager.GetFreeElement<VfxComponentBase>(MightyDataManager.Instance.MimicDropCoinsVfxPrefab);
            GameObject go = vfx.GetGameObject();

            // The VFX follows the mimic, placed at its origin.
            go.transform.SetParent(transform);
            go.transform.localPosition = Vector3.zero;

            vfx.ActivateVFX();
        }

        protected override void PrepareRewards()
        {
            try
            {
                DropManager dropManager = WelroLorSystem.Instance.DropManager;
                // The current DropManager must be a StoryDropManager; only a KeyNotFoundException
                // from this block is caught, and it is logged with the enemy's name.
                StoryDropManager storyDropManager = (StoryDropManager)dropManager;

                m_dropSource.Initialize(GameplayElementType.Mimic);
                m_dropSource.DropsPack = storyDropManager.DropDistributor.BonusDropsPack;
            }
            catch (KeyNotFoundException _e)
            {
                Debug.LogError("An error happened while initializing the dropSource for enemy \"" + name + "\": " + _e.Message);
            }
        }

        protected override void RewardPlayer()
        {
            this.m_dropDestinations.Clear();

            int dropCount = m_dropSource.GetDropCount();

            // Destinations are sized by the drop count, one per drop.
            UPMUtilities.ComputeSurroundingPositionsInNavmesh(ref m_dropDestinations, dropCount, transform.position, true);

            m_dropSource.DropAll(transform.position, ref m_dropDestinations);
        }
    }
}
