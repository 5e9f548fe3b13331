/*
 * Creates Pool components and indexes them by name and by prefab. Initialize builds one pool per
 * serialized MightyPoolData entry under the given transform. CreatePoolIfNeeded adds pools later
 * under the stored transform, so Initialize has to run first. Each pool lives on its own child
 * GameObject, and both lookup maps are filled together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rendavio
{
    [Serializable]
    public class PoolManager
    {
        [NonSerialized]
        protected Transform m_transform = null;

        public List<MightyPoolData> m_poolData = new List<MightyPoolData>();

        [NonSerialized]
        Dictionary<string, Pool> m_pools = new Dictionary<string, Pool>();

        [NonSerialized]
        Dictionary<GameObject, Pool> m_mapPrefabPools = new Dictionary<GameObject, Pool>();

        /// <summary>
        /// Default name for automatic pools; a prefab named "Bullet" gets "AutomaticPool_Bullet".
        /// </summary>
        const string c_DefaultPoolNamePrefix = "AutomaticPool_";

        public bool IsValidPool(string poolName)
        {
            return m_pools.ContainsKey(poolName);
        }

        public bool IsValidPool(GameObject prefab)
        {
            return m_mapPrefabPools.ContainsKey(prefab);
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException; IsValidPool can check beforehand.
        /// </summary>
        public GameObject GetElement(string poolName, BeforeBackFromPoolDelegate beforeBackFromPool = null)
        {
            return m_pools[poolName].GetElement(beforeBackFromPool);
        }

        public GameObject GetElement(GameObject prefab, BeforeBackFromPoolDelegate beforeBackFromPool = null)
        {
            return m_mapPrefabPools[prefab].GetElement(beforeBackFromPool);
        }

        /// <summary>
        /// The element is checked out before its component is looked up, so it stays in use even
        /// when the component is missing.
        /// </summary>
        public ComponentType GetElement<ComponentType>(string poolname, BeforeBackFromPoolDelegate beforeBackFromPool = null)
        {
            GameObject element = GetElement(poolname, beforeBackFromPool);
            ComponentType component = element.GetComponent<ComponentType>();
            return component;
        }

        public ComponentType GetElement<ComponentType>(GameObject prefab, BeforeBackFromPoolDelegate beforeBackFromPool = null)
        {
            GameObject element = GetElement(prefab, beforeBackFromPool);
            ComponentType component = element.GetComponent<ComponentType>();
            return component;
        }

        public void ReturnUsedElements()
        {
            foreach (Pool pool in m_pools.Values)
            {
                pool.ReturnUsedElements();
            }
        }

        public void Initialize(Transform transform)
        {
            m_transform = transform;

            foreach (MightyPoolData data in m_poolData)
            {
                PreparePool(m_transform, data);
            }
        }

        protected void PreparePool(Transform transform, MightyPoolData poolData)
        {
            string poolName = poolData.Name;
            GameObject prefab = poolData.GetPrefab();
            PoolEmptyStrategy poolEmptyStrategy = poolData.m_poolEmptyStrategy;
            int poolSize = poolData.m_poolSize;
            PreparePool(transform, poolName, prefab, poolEmptyStrategy, poolSize);
        }

        /// <summary>
        /// The holder GameObject is parented to transform, and PoolName is set before Initialize so
        /// the pool's messages carry the name. Adding to the maps throws ArgumentException for a
        /// duplicate name or prefab, after the holder and its elements have already been created.
        /// </summary>
        protected void PreparePool(Transform transform, string poolName, GameObject prefab, PoolEmptyStrategy poolEmptyStrategy = PoolEmptyStrategy.Extend_Double, int poolSize = 2)
        {
            if (null == transform)
            {
                throw new Exception("Transform is null!");
            }

            GameObject PoolHolder = new GameObject(poolName);
            PoolHolder.transform.SetParent(transform);
            Pool pool = PoolHolder.AddComponent<Pool>();
            pool.PoolName = poolName;
            pool.Initialize(prefab, poolSize, poolEmptyStrategy);
            m_pools.Add(poolName, pool);
            m_mapPrefabPools.Add(prefab, pool);
        }



        /// <summary>
        /// Only the prefab is checked for an existing pool. A new prefab under an existing name
        /// throws in PreparePool, and calling this before Initialize throws "Transform is null!".
        /// </summary>
        public void CreatePoolIfNeeded(GameObject prefab, string poolName = null, PoolEmptyStrategy poolEmptyStrategy = PoolEmptyStrategy.Extend_Double, int poolSize = 2)
        {
            if (null == prefab)
            {
                throw new ArgumentNullException("prefab");
            }

            if (IsValidPool(prefab))
            {
                return;
            }

            if (poolName == null)
            {
                poolName = c_DefaultPoolNamePrefix + prefab.name;
            }

            PreparePool(m_transform, poolName, prefab, poolEmptyStrategy, poolSize);
        }
    }
}
