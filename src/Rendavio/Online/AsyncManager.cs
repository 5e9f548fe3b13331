/*
 * Keeps every live Async task and ticks it from Unity's FixedUpdate. The manager is a static
 * singleton; its constructor creates a persistent GameObject and attaches a TargetUpdater that
 * points at the manager, so the manager's Update runs every fixed step. Tasks register with a
 * fresh id when constructed, leave the active table when they trigger, and leave both tables on
 * Unregister. Update copies the active tasks into a reused array under the lock, then calls each
 * task's Update outside the lock.
 */
using System.Collections.Generic;
using UnityEngine;

using System;


namespace Rendavio.Online
{
    /// <summary>
    /// Forwards Unity's FixedUpdate to a plain Updateable, so objects that are not components can
    /// run on the fixed step.
    /// </summary>
    class TargetUpdater<T>: MonoBehaviour where T: Updateable
    {
        public T Target { get; set; }

        void Start()
        {
        }

        void FixedUpdate()
        {
            if (Target != null)
            {
                Target.Update();
            }
        }
    }

    class AsyncManagerUpdater : TargetUpdater<Updateable>
    {}

    class AsyncManager: Updateable
    {
        private Dictionary<int, Async> m_tasks = new Dictionary<int, Async>();
        /// <summary>
        /// Reusable snapshot buffer; it only grows, up to the largest task count seen.
        /// </summary>
        private Async[] m_synchronousTasks = new Async[0];

        /// <summary>
        /// Maps each registered id to itself. Entries are removed only by Unregister, not by
        /// Trigger.
        /// </summary>
        Dictionary<int, int> m_referenced = new Dictionary<int, int>();
        private int m_taskId;

        private AsyncManagerUpdater m_updater;
        private GameObject m_singleton = null;

        protected AsyncManager()
        {
            m_singleton = new GameObject();
            m_singleton.name = "AsyncManager";
            // DontDestroyOnLoad keeps the updater components alive across scene loads.
            GameObject.DontDestroyOnLoad(m_singleton);

            RegisterUpdateable(this);
        }

        static readonly AsyncManager m_instance = new AsyncManager();

        public static AsyncManager Instance
        {
            get { return m_instance; }
        }

        private static object m_lock = new object();

        public void RegisterUpdateable(Updateable updateable)
        {
            if (updateable != null)
            {
                // Each call adds a new component, and m_updater holds only the latest;
                // UnregisterUpdateable finds them all by their target.
                m_updater = m_singleton.AddComponent<AsyncManagerUpdater>();
                m_updater.Target = updateable;
            }
        }

        public void UnregisterUpdateable(Updateable updateable)
        {
            if (updateable != null)
            {
                //Clear all updaters related to this updateable
                AsyncManagerUpdater[] updaters = m_singleton.GetComponents<AsyncManagerUpdater>();
                foreach(AsyncManagerUpdater updater in updaters)
                {
                    if (updater.Target == updateable)
                    {
                        GameObject.Destroy(updater);
                    }
                }
            }
        }


        public void Register(Async task)
        {
            lock (m_lock)
            {
                // Ids start at 1 and grow by one per registration.
                int id = ++m_taskId;

                task.Id = id;

                m_tasks[id] = task;
                /* FYI Needed to avoid the task to be collected by the garbage as they are implicitly handled by the asyncplatform*/
                m_referenced [id] = id;
            }
        }

        public void Trigger(Async task)
        {
            lock (m_lock)
            {
                int id = task.Id;
                // Only the active table changes, so a triggered task is no longer updated but
                // stays referenced.
                m_tasks.Remove(id);
            }
        }

        public void Unregister(Async task)
        {
            lock (m_lock)
            {
                int id = task.Id;
                m_referenced.Remove(id);
                m_tasks.Remove(id);
            }
        }

        public void Update()
        {
            if (m_tasks.Count > 0)
            {
                int count = 0;
                lock (m_lock)
                {
                    if (m_synchronousTasks.Length < m_tasks.Count)
                        m_synchronousTasks = new Async[m_tasks.Count];
                    
                    foreach (KeyValuePair<int, Async> pair in m_tasks)
                    {
                        m_synchronousTasks[count++] = pair.Value;
                    }
                }
                // Looping over a snapshot rather than m_tasks lets a task's Trigger remove it from
                // the dictionary during this loop without breaking enumeration.
                for(int i = 0; i < count; ++i)
                { 
                    m_synchronousTasks[i].Update();
                }
            }
        }
    }


}
