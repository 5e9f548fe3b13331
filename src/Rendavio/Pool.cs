/*
 * Keeps inactive instances of one prefab for reuse. Free elements sit in a FIFO queue, and used
 * elements map to an increasing checkout number that ReturnOldest uses to find the longest-held
 * one. GetElement dequeues, activates and notifies an element. ReturnElement and _FreeElement
 * deactivate it, run its watchers and reparent it under the pool. When the queue is empty, the
 * strategy chosen in Initialize decides what happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendavio;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Rendavio
{
    public class PoolEmptyException : UnityException
    {
        public PoolEmptyException(string message) : base(message)
        {
        }
    }

    public class Pool : MonoBehaviour
    {
        /// <summary>
        /// The setter also builds the empty-pool message used by the ReturnNull and Crash
        /// strategies, so the name should be set before the pool can run empty.
        /// </summary>
        public string PoolName
        {
            get { return poolName; }

            set
            {
                poolName = value;
                m_poolEmptyMessage = "Pool \"" + PoolName + "\" is empty!";
            }
        }

        private string poolName;

        private readonly Queue<GameObject> m_freeElements = new Queue<GameObject>();
        private readonly Dictionary<GameObject, long> m_usedElements = new Dictionary<GameObject, long>();
        /// <summary>
        /// Grows by one on each checkout and resets to 0 when nothing is in use, so it only orders
        /// the elements currently checked out.
        /// </summary>
        private long m_usedUniqueID = 0;

        private GameObject m_prefab;

        private delegate GameObject TreatEmptyPool(BeforeBackFromPoolDelegate deleg = null);

        private TreatEmptyPool m_emptyPoolDelegate;
        private string m_poolEmptyMessage = null;

        /// <summary>
        /// Populate runs before the strategy is picked, so an unknown strategy throws only after
        /// the elements exist. Each call adds size more elements.
        /// </summary>
        public void Initialize(GameObject prefab, int size, PoolEmptyStrategy poolEmptyStrategy)
        {
            m_prefab = prefab;
            Populate(size);

            switch (poolEmptyStrategy)
            {
                case PoolEmptyStrategy.Extend_Double:
                    m_emptyPoolDelegate = EmptyPool_Extend_Double;
                    break;
                case PoolEmptyStrategy.Crash:
                    m_emptyPoolDelegate = EmptyPool_Crash;
                    break;
                case PoolEmptyStrategy.ReturnNull:
                    m_emptyPoolDelegate = EmptyPool_ReturnNull;
                    break;
                case PoolEmptyStrategy.ReturnOldest:
                    m_emptyPoolDelegate = EmptyPool_ReturnOldest;
                    break;
                default:
                    throw new NotImplementedException("Strategy " + poolEmptyStrategy.ToString() + "is not currently implemented.");
            }
        }

        /// <summary>
        /// Frees every used element without ReturnElement's checks, iterating over a copy of the
        /// keys. It then empties the map and resets the counter.
        /// </summary>
        public void ReturnUsedElements()
        {
            foreach (GameObject key in new List<GameObject>(m_usedElements.Keys))
            {
                _FreeElement(key);
            }

            m_usedElements.Clear();
            m_usedUniqueID = 0;
        }

        /// <summary>
        /// Every instance must carry a PoolElement. The first instance without one throws, and the
        /// instances created before it stay in the queue. Passing populating=true lets
        /// OnReturnToPool tell the initial fill apart from a real return.
        /// </summary>
        private void Populate(int size)
        {
            for (int i = 0; i < size; i++)
            {
                GameObject element = Instantiate(m_prefab);
                PoolElement poolElement = element.GetComponent<PoolElement>();
                if (null == poolElement)
                {
                    throw new Exception("No PoolElement component found on prefab (pool = " + PoolName + ")");
                }
                poolElement.Pool = this;
                _FreeElement(element, true);
            }
        }

        /// <summary>
        /// Picks the lowest checkout number. With used {A:3, B:1, C:2}, B is returned and, being
        /// the only free element, is handed out again with number 4.
        /// </summary>
        private GameObject EmptyPool_ReturnOldest(BeforeBackFromPoolDelegate deleg = null)
        {
            GameObject oldest = null;
            long oldestUnique = 0;
            foreach (var b in m_usedElements)
            {
                if (oldest == null || oldestUnique > b.Value)
                {
                    oldest = b.Key;
                    oldestUnique = b.Value;
                }
            }
            ReturnElement(oldest);
            return GetElement(deleg);
        }

        private GameObject EmptyPool_ReturnNull(BeforeBackFromPoolDelegate deleg = null)
        {
            Debug.LogWarning(m_poolEmptyMessage);
            return null;
        }

        private GameObject EmptyPool_Crash(BeforeBackFromPoolDelegate deleg = null)
        {
            throw new PoolEmptyException(m_poolEmptyMessage);
        }

        /// <summary>
        /// Adds as many new elements as are in use, doubling the pool. When the used count is zero
        /// (a pool of size 0), one element is added.
        /// </summary>
        private GameObject EmptyPool_Extend_Double(BeforeBackFromPoolDelegate deleg = null)
        {
            int size = Math.Max(1, m_usedElements.Count);
            Debug.LogWarning("Extending pool \"" + PoolName + "\" by " + size + "elements.");
            Populate(size);
            // Populate has added at least one free element, so this call dequeues instead of
            // hitting the strategy again.
            return GetElement(deleg);
        }

        /// <summary>
        /// Registers the element as used, clears its watchers, runs beforeBackFromPool while the
        /// object is still inactive, activates it and then calls OnBackFromPool.
        /// </summary>
        public GameObject GetElement(BeforeBackFromPoolDelegate beforeBackFromPool = null)
        {
            if (m_freeElements.Count == 0)
            {
                return m_emptyPoolDelegate(beforeBackFromPool);
            }

            GameObject element = m_freeElements.Dequeue();

            // A queued element is deactivated when freed, so being active here means something
            // activated it while it sat in the pool.
            if (element.activeSelf)
            {
                throw new Exception("Element pulled is already active! (" + PoolName + ")");
            }

            m_usedUniqueID++;
            m_usedElements[element] = m_usedUniqueID;
            PoolElement poolElement = element.GetComponent<PoolElement>();

            // Drops callbacks registered for an earlier checkout so they cannot fire for this one.
            poolElement.ReturnToPoolWatcher.Clear();

            if (beforeBackFromPool != null)
            {
                beforeBackFromPool(poolElement);
            }

            element.SetActive(true);

            poolElement.OnBackFromPool();

            return element;
        }

        /// <summary>
        /// An element that is not in the used map only logs an error, so a second return of the
        /// same element is ignored. An inactive element gets a warning but is still freed.
        /// </summary>
        public void ReturnElement(GameObject element)
        {
            if (!element.activeSelf)
            {
                Debug.LogWarning("[Pool.ReturnElement] Trying to return an inactive element! (pool = " + PoolName + ")");
            }

            if (!m_usedElements.ContainsKey(element))
            {
                Debug.LogError("[Pool.ReturnElement] Element not found in the used elements! (pool = " + PoolName + ")");
                return;
            }
            m_usedElements.Remove(element);
            // Once nothing is in use, the checkout numbering starts again from 1.
            if (m_usedElements.Any() == false)
            {
                m_usedUniqueID = 0;
            }
            _FreeElement(element);
        }

        /// <summary>
        /// Enqueues and deactivates the element, then runs each watcher and clears the list so a
        /// watcher fires once per return. It then calls OnReturnToPool and reparents the object
        /// under the pool. With worldPositionStays false, the object keeps its local transform
        /// values.
        /// </summary>
        private void _FreeElement(GameObject element, bool populating = false)
        {
            PoolElement pElement = element.GetComponent<PoolElement>();
            if (null == pElement)
            {
                throw new Exception("No PoolElement component found on prefab");
            }


            m_freeElements.Enqueue(element);
            element.SetActive(false);

            // Notify watcher that element returned to pool
            foreach (PoolElement.PoolElementCallback watcher in pElement.ReturnToPoolWatcher)
            {
                watcher(pElement);
            }
            pElement.ReturnToPoolWatcher.Clear();

            pElement.OnReturnToPool(populating);

            pElement.transform.SetParent(transform, false);
        }
    }
}
