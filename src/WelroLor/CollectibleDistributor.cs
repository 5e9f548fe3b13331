/*
 * Base asset that decides how many collectibles a gameplay element drops and which pool prefab
 * they use. Subclasses supply Clone and the count, since the base count is always zero.
 */
using UnityEngine;

namespace WelroLor
{
    [System.Serializable]
    public abstract class CollectibleDistributor : ScriptableObject
    {
        [SerializeField]
        public GameObject m_CollectiblePoolPrefab = null;

        public abstract CollectibleDistributor Clone();

        public virtual void Initialize()
        { }


        /// <summary>
        /// The prefab is returned only when at least one collectible drops; otherwise it stays
        /// null.
        /// </summary>
        public void DropCollectibles(GameplayElementType sourceType, out int collectibleCount, out GameObject collectiblePrefab)
        {
            collectiblePrefab = null;
            collectibleCount = DropCollectibles(sourceType);

            if (collectibleCount > 0)
            {
                collectiblePrefab = m_CollectiblePoolPrefab;
            }
        }

        protected virtual int DropCollectibles(GameplayElementType sourceType)
        {
            return EvaluateDropCount(sourceType);
        }

        public virtual int EvaluateDropCount(GameplayElementType sourceType)
        {
            return 0;
        }

        public virtual void OnFloorLoaded()
        {
        }
    }
}
