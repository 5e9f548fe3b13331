/*
 * Builds the object pools for collectible drops in story mode and decides which mesh and idle and
 * collect effects each drop type and rarity shows. InitializeCollectibleDropsPools has CountDrops
 * tally the undistributed gear and material drops per (type, rarity) pair. For each pair,
 * CreateCollectibleDropPrefab builds an inactive template dressed by DropRepresentationSettings
 * and registers a pool sized to that tally. Coin pools of every rarity are requested at a fixed
 * size of three with a doubling strategy. Looks for drop looks check the overload table first,
 * then fall back to the per-type mesh bundles and the shared rarity VFX bundle, and any missing
 * asset throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Also exposes the objective and drop managers and the revive packs that MightyUIManager
    /// prices revives from.
    /// </summary>
    public class MightyStoryGameSystem : WelroLorSystem
    {
        [SerializeField]
        StoryObjectiveManager m_objectivesManager;
        [SerializeField]
        StoryDropManager m_dropManager;

        [SerializeField]
        GameObject m_collectibleDropBasePrefab;

        [Serializable]
        class DropRepresentationSettings
        {
            public DropRarityMeshBundle GearMeshList;
            public DropRarityMeshBundle MaterialMeshList;
            public DropRarityMeshBundle CoinsMeshList;
            public DropRarityVFXListBundle VFX;

            /// <summary>
            /// Scanned in order; the first entry whose key matches both type and rarity wins and
            /// supplies both mesh and VFX, so later duplicates are never used.
            /// </summary>
            public DropRepresentationOverload[] m_overloads;

            /// <summary>
            /// Resolves the representation from an overload or from the fallback bundles, then
            /// checks all three outputs and throws rather than handing back a null asset, so no
            /// pool is registered for that pair.
            /// </summary>
            public void GetCollectiblePrefabs(DropType dropType, DropRarity dropRarity, out Mesh mesh, out GameObject idleVFX, out GameObject collectVFX)
            {
                DropVFXList dropVFXList = null;

                // The overload is checked before the type switch, so an overload can cover a type
                // with no fallback bundle without reaching the default throw.
                DropRepresentationOverload overload = GetDropRepresentationOverload(dropType, dropRarity);
                if (overload != null)
                {
                    mesh = overload.m_overloadValue.Mesh;
                    dropVFXList = overload.m_overloadValue.VFX;
                }
                else
                {
                    DropRarityMeshBundle meshBundle = null;

                    switch (dropType)
                    {
                        case DropType.Gear:
                            meshBundle = GearMeshList;
                            break;
                        case DropType.Material:
                            meshBundle = MaterialMeshList;
                            break;
                        case DropType.Coins:
                            meshBundle = CoinsMeshList;
                            break;
                        default:
                            // Only Gear, Material and Coins have fallback mesh bundles.
                            throw new Exception("DropType \"" + dropType + "\" not implemented!");
                    }

                    if (meshBundle == null)
                    {
                        throw new Exception("MeshList is null for DropType \"" + dropType + "\"");
                    }

                    mesh = meshBundle.GetRarityObject(dropRarity);
                    // In the fallback path the effects depend on rarity alone and are shared by
                    // every drop type; only the mesh varies per type.
                    dropVFXList = VFX.GetRarityObject(dropRarity);
                }

                // These checks run after both branches, so an overload with an empty mesh or VFX
                // list throws just like a missing fallback asset.
                if (null == mesh)
                {
                    throw new Exception("Mesh is null for DropType \"" + dropType + "\" and DropRarity \"" + dropRarity + "\"");
                }

                if (dropVFXList == null)
                {
                    throw new Exception("vfx list is null for DropRarity \"" + dropRarity + "\"");
                }

                idleVFX = dropVFXList.m_idleVFX;
                if (null == idleVFX)
                {
                    throw new Exception("idleVFX is null for DropRarity \"" + dropRarity + "\"");
                }

                collectVFX = dropVFXList.m_collectVFX;
                if (null == collectVFX)
                {
                    throw new Exception("collectVFX is null for DropRarity \"" + dropRarity + "\"");
                }
            }

            DropRepresentationOverload GetDropRepresentationOverload(DropType dropType, DropRarity dropRarity)
            {
                // Linear search; returns null when nothing matches, which sends the caller to the
                // fallback bundles.
                foreach (DropRepresentationOverload overload in m_overloads)
                {
                    if (overload.m_overloadTarget.Equals(dropType, dropRarity))
                    {
                        return overload;
                    }
                }
                return null;
            }
        }
        [SerializeField]
        DropRepresentationSettings m_dropRepresentationSettings;

        [Serializable]
        class DropVFXList
        {
            public GameObject m_idleVFX;
            public GameObject m_collectVFX;
        }

        [Serializable]
        class DropRarityMeshBundle
        {
            public Mesh Common;
            public Mesh Uncommon;
            public Mesh Rare;

            /// <summary>
            /// Maps the three rarities to their fields; any other rarity value throws, and a
            /// matching but unset field returns null for the caller to reject.
            /// </summary>
            public Mesh GetRarityObject(DropRarity rarity)
            {
                switch (rarity)
                {
                    case DropRarity.Common:
                        return Common;
                    case DropRarity.Uncommon:
                        return Uncommon;
                    case DropRarity.Rare:
                        return Rare;
                    default:
                        throw new ArgumentOutOfRangeException("Unknown rarity \"" + rarity + "\" !");
                }
            }
        }

        [Serializable]
        class DropRarityVFXListBundle
        {
            public DropVFXList Common;
            public DropVFXList Uncommon;
            public DropVFXList Rare;

            public DropVFXList GetRarityObject(DropRarity rarity)
            {
                switch (rarity)
                {
                    case DropRarity.Common:
                        return Common;
                    case DropRarity.Uncommon:
                        return Uncommon;
                    case DropRarity.Rare:
                        return Rare;
                    default:
                        throw new ArgumentOutOfRangeException("Unknown rarity \"" + rarity + "\" !");
                }
            }
        }

        [Serializable]
        class DropRepresentationOverload
        {
            [Serializable]
            public struct OverloadKey
            {
                public DropType DropType;
                public DropRarity DropRarity;

                /// <summary>
                /// A two-argument helper, not an override of object.Equals; both the type and the
                /// rarity must match.
                /// </summary>
                public bool Equals(DropType dropType, DropRarity dropRarity)
                {
                    return dropType == DropType && dropRarity == DropRarity;
                }
            }

            [Serializable]
            public struct OverloadValue
            {
                public Mesh Mesh;
                public DropVFXList VFX;
            }

            public OverloadKey m_overloadTarget;
            public OverloadValue m_overloadValue;
        }

        public override StoryObjectiveManager ObjectiveManager { get { return m_objectivesManager; } }
        public override GameDropManager DropManager { get { return m_dropManager; } }

        /// <summary>
        /// Gear and material pools are sized to the exact number of pending drops and use the Crash
        /// strategy. For example, two common gear drops and one rare material give pools (Gear,
        /// Common) of 2 and (Material, Rare) of 1.
        /// </summary>
        protected override void InitializeCollectibleDropsPools()
        {
            Dictionary<KeyValuePair<DropType, DropRarity>, int> mapPrefabCount = new Dictionary<KeyValuePair<DropType, DropRarity>, int>();

            CountDrops(mapPrefabCount, DropType.Gear);
            CountDrops(mapPrefabCount, DropType.Material);

            foreach (KeyValuePair<KeyValuePair<DropType, DropRarity>, int> drop in mapPrefabCount)
            {
                KeyValuePair<DropType, DropRarity> dropProperties = drop.Key;
                CreateCollectibleDropPrefab(dropProperties.Key, dropProperties.Value, drop.Value, PoolEmptyStrategy.Crash);
            }

            // Init money drops
            CreateCollectibleDropPrefab(DropType.Coins, DropRarity.Common, 3, PoolEmptyStrategy.Extend_Double);
            CreateCollectibleDropPrefab(DropType.Coins, DropRarity.Uncommon, 3, PoolEmptyStrategy.Extend_Double);
            CreateCollectibleDropPrefab(DropType.Coins, DropRarity.Rare, 3, PoolEmptyStrategy.Extend_Double);
        }

        void CountDrops(Dictionary<KeyValuePair<DropType, DropRarity>, int> mapPrefabCount, DropType dropType)
        {
            // UndistributedDrops is indexed by the enum's integer value, so its slots must follow
            // DropType order; the key takes its type from each drop rather than from the
            // parameter.
            foreach (Drop drop in DropManager.UndistributedDrops[(int)dropType])
            {
                var dropProperties = new KeyValuePair<DropType, DropRarity>(drop.GetDropType(), drop.DropRarity);
                // The first sighting of a pair inserts 0, and the increment below then makes it 1.
                if (!mapPrefabCount.ContainsKey(dropProperties))
                {
                    mapPrefabCount.Add(dropProperties, 0);
                }
                mapPrefabCount[dropProperties]++;
            }
        }

        void CreateCollectibleDropPrefab(DropType dropType, DropRarity dropRarity, int count, PoolEmptyStrategy poolEmptyStrategy = PoolEmptyStrategy.Crash)
        {
            // The pool key comes from type and rarity; if that pool already exists, the call
            // returns before building anything, so the existing pool keeps its size and strategy.
            string prefabKey = Drop.CreateCollectibleDropKey(dropType, dropRarity);

            if (SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PoolManager.IsValidPool(prefabKey))
            {
                return;
            }

            // The template is parented under this object and deactivated at once, so it stays
            // hidden and idle while serving as the pool's source.
            GameObject dropPrefab = (GameObject)Instantiate(m_collectibleDropBasePrefab, transform, false);
            dropPrefab.SetActive(false);
            CollectibleDrop dropComponent = dropPrefab.GetComponent<CollectibleDrop>();

            Mesh mesh = null;
            GameObject idleVFX = null;
            GameObject collectVFX = null;
            m_dropRepresentationSettings.GetCollectiblePrefabs(dropType, dropRarity, out mesh, out idleVFX, out collectVFX);
            dropComponent.SetupFromPrefabs(mesh, idleVFX, collectVFX);

            // Registers the template under the key with the chosen empty-pool strategy and initial
            // count.
            MightyPoolManager._CreatePoolIfNeeded(dropPrefab, prefabKey, poolEmptyStrategy, count);
        }

        /// <summary>
        /// Read by MightyUIManager.GetRevivePacks, where the list position selects the price of the
        /// nth revive.
        /// </summary>
        public List<EmptyShopPack> Revives { get { return m_revivesAvailable; } }

        [SerializeField]
        List<EmptyShopPack> m_revivesAvailable = new List<EmptyShopPack>();
    }
}
