// Stand-in for Opsive Behavior Designer: BehaviorManager, which ticks the enabled trees.
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public enum UpdateIntervalType
    {
        EveryFrame,
        Manual
    }

    /// <summary>
    /// Ticks every enabled tree, from its own Update (EveryFrame) or only when Tick is called
    /// (Manual). The last manager to wake is the one trees enabled afterwards join; when a tree is
    /// enabled with no manager alive, one is created on its own GameObject, as the library does.
    /// </summary>
    public class BehaviorManager : MonoBehaviour
    {
        public static BehaviorManager instance;

        private UpdateIntervalType m_updateInterval = UpdateIntervalType.EveryFrame;
        [System.NonSerialized]
        private readonly List<Behavior> m_behaviors = new List<Behavior>();

        public UpdateIntervalType UpdateInterval
        {
            get { return m_updateInterval; }
            set { m_updateInterval = value; }
        }

        /// <summary>
        /// Runs one tick of every enabled tree, in the order they were enabled.
        /// </summary>
        public void Tick()
        {
            Behavior[] behaviors = m_behaviors.ToArray();
            for (int i = 0; i < behaviors.Length; i++)
            {
                Behavior behavior = behaviors[i];
                if (behavior == null)
                {
                    // Destroyed since it was enabled.
                    m_behaviors.RemoveAll(b => ReferenceEquals(b, behavior));
                    continue;
                }
                behavior.TickTree();
            }
        }

        internal static BehaviorManager GetOrCreate()
        {
            if (instance == null)
            {
                GameObject managerObject = new GameObject("Behavior Manager");
                instance = managerObject.AddComponent<BehaviorManager>();
            }
            return instance;
        }

        internal void AddBehavior(Behavior behavior)
        {
            if (!m_behaviors.Exists(b => ReferenceEquals(b, behavior)))
            {
                m_behaviors.Add(behavior);
            }
        }

        internal void RemoveBehavior(Behavior behavior)
        {
            m_behaviors.RemoveAll(b => ReferenceEquals(b, behavior));
        }

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            if (m_updateInterval == UpdateIntervalType.EveryFrame)
            {
                Tick();
            }
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(instance, this))
            {
                instance = null;
            }
            foreach (Behavior behavior in m_behaviors)
            {
                if (!ReferenceEquals(behavior, null))
                {
                    behavior.ForgetManager();
                }
            }
            m_behaviors.Clear();
        }
    }
}
