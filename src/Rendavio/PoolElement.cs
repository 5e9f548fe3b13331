/*
 * Component that every pooled object needs. It records its owning Pool, holds watchers the pool
 * runs and clears on return, and offers virtual hooks called after activation and deactivation.
 * ReturnToPool hands the object back to its pool, or only warns when it has none.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rendavio
{
    public class PoolElement : MonoBehaviour
    {
        private Pool m_pool;
        public delegate void PoolElementCallback(PoolElement poolElement);
        public List<PoolElementCallback> ReturnToPoolWatcher = new List<PoolElementCallback>();

        public Pool Pool
        {
            get { return m_pool; }

            set { m_pool = value; }
        }

        public virtual void OnBackFromPool() { }

        public virtual void OnReturnToPool(bool populating) { }

        public void ReturnToPool()
        {
            if (null != Pool)
            {
                Pool.ReturnElement(gameObject);
            }
            else
            {
                Debug.LogWarning("No pool for this pool element : " + gameObject.name);
            }
        }
    }
}
