// Stand-in for Opsive Behavior Designer: Behavior / BehaviorTree, the component that runs a task graph.
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    /// <summary>
    /// Runs its own copy of an ExternalBehavior's graph, ticked by the BehaviorManager. Assigning
    /// ExternalBehavior copies the asset's variables into the tree (by name) and its graph, whose
    /// named SharedVariable fields are bound to the tree's variables, so GetVariable and
    /// SetVariableValue reach the tasks. EnableBehavior starts the graph (the tasks' OnAwake runs
    /// once per loaded graph); when the root finishes the tree starts again on the next tick if
    /// RestartWhenComplete is set, else it stops and raises OnBehaviorEnd, as DisableBehavior does
    /// for a running tree.
    /// </summary>
    public abstract class Behavior : MonoBehaviour
    {
        private ExternalBehavior m_externalBehavior;
        private bool m_startWhenEnabled = true;
        private bool m_restartWhenComplete = false;

        // What the tree has loaded, and for which component (a copied component loads again).
        [NonSerialized]
        private Behavior m_loadedFor;
        [NonSerialized]
        private ExternalBehavior m_loadedFrom;
        [NonSerialized]
        private Task m_root;
        [NonSerialized]
        private List<Task> m_tasks;
        [NonSerialized]
        private List<SharedVariable> m_variables;
        [NonSerialized]
        private bool m_awakened;
        [NonSerialized]
        private bool m_running;
        [NonSerialized]
        private bool m_hasStarted;
        [NonSerialized]
        private int m_runId;
        [NonSerialized]
        private BehaviorManager m_manager;

        public event System.Action OnBehaviorEnd;

        public ExternalBehavior ExternalBehavior
        {
            get { return m_externalBehavior; }
            set
            {
                bool wasRunning = m_running;
                if (wasRunning)
                {
                    Stop(false);
                }
                m_externalBehavior = value;
                Load();
                if (wasRunning)
                {
                    EnableBehavior();
                }
            }
        }

        public bool StartWhenEnabled
        {
            get { return m_startWhenEnabled; }
            set { m_startWhenEnabled = value; }
        }

        public bool RestartWhenComplete
        {
            get { return m_restartWhenComplete; }
            set { m_restartWhenComplete = value; }
        }

        internal int RunId
        {
            get { return m_runId; }
        }

        /// <summary>
        /// The tree's variable of that name, or null when the tree has none.
        /// </summary>
        public SharedVariable GetVariable(string name)
        {
            EnsureLoaded();
            return TaskGraphLoader.FindVariable(m_variables, name);
        }

        /// <summary>
        /// Sets the value of the tree's variable of that name; for a name the tree does not
        /// declare, a variable holding the value is added.
        /// </summary>
        public void SetVariableValue(string name, object value)
        {
            EnsureLoaded();
            SharedVariable variable = TaskGraphLoader.FindVariable(m_variables, name);
            if (variable == null)
            {
                SharedVariable given = value as SharedVariable;
                if (given != null)
                {
                    given.Name = name;
                    m_variables.Add(given);
                    return;
                }
                variable = new SharedObjectValue();
                variable.Name = name;
                m_variables.Add(variable);
            }
            SharedVariable source = value as SharedVariable;
            variable.SetValue(source != null ? source.GetValue() : value);
        }

        public void CheckForSerialization()
        {
            EnsureLoaded();
        }

        public void EnableBehavior()
        {
            EnsureLoaded();
            if (m_running || m_root == null)
            {
                return;
            }
            m_running = true;
            m_runId++;
            int runId = m_runId;
            m_manager = BehaviorManager.GetOrCreate();
            m_manager.AddBehavior(this);

            if (!m_awakened)
            {
                m_awakened = true;
                List<Task> tasks = new List<Task>(m_tasks);
                for (int i = 0; i < tasks.Count; i++)
                {
                    tasks[i].OnAwake();
                    if (m_runId != runId)
                    {
                        return;
                    }
                }
            }
        }

        public void DisableBehavior()
        {
            if (!m_running)
            {
                return;
            }
            Stop(true);
        }

        public void Start()
        {
            m_hasStarted = true;
            if (m_startWhenEnabled)
            {
                EnableBehavior();
            }
        }

        private void OnEnable()
        {
            if (m_hasStarted && m_startWhenEnabled)
            {
                EnableBehavior();
            }
        }

        private void OnDisable()
        {
            DisableBehavior();
        }

        private void OnDestroy()
        {
            if (m_running)
            {
                Stop(false);
            }
        }

        // One tick of the graph (BehaviorManager.Tick).
        internal void TickTree()
        {
            if (!m_running || m_root == null)
            {
                return;
            }
            int runId = m_runId;
            TaskStatus status = BehaviorRunner.Execute(m_root, this, runId);
            if (m_runId != runId || status == TaskStatus.Running)
            {
                return;
            }
            // The root has finished (all tasks are inactive again).
            if (!m_restartWhenComplete)
            {
                m_running = false;
                m_runId++;
                RemoveFromManager();
                if (OnBehaviorEnd != null)
                {
                    OnBehaviorEnd();
                }
            }
        }

        // Internal: the manager is going away; the tree stops without notice.
        internal void ForgetManager()
        {
            m_manager = null;
            if (m_running)
            {
                m_running = false;
                m_runId++;
                BehaviorRunner.EndActive(m_root);
            }
        }

        private void Stop(bool notify)
        {
            m_running = false;
            m_runId++;
            RemoveFromManager();
            BehaviorRunner.EndActive(m_root);
            if (notify && OnBehaviorEnd != null)
            {
                OnBehaviorEnd();
            }
        }

        private void RemoveFromManager()
        {
            if (m_manager != null)
            {
                m_manager.RemoveBehavior(this);
                m_manager = null;
            }
        }

        private void EnsureLoaded()
        {
            if (m_loadedFor != this)
            {
                // A copy of another tree's component: nothing of the original's run is kept.
                m_running = false;
                m_manager = null;
                Load();
            }
            else if (m_variables == null || !ReferenceEquals(m_loadedFrom, m_externalBehavior))
            {
                if (m_running)
                {
                    Stop(false);
                }
                Load();
            }
        }

        // Copies the asset's variables and graph for this tree.
        private void Load()
        {
            m_loadedFor = this;
            m_loadedFrom = m_externalBehavior;
            m_variables = new List<SharedVariable>();
            m_tasks = new List<Task>();
            m_root = null;
            m_awakened = false;
            if (ReferenceEquals(m_externalBehavior, null))
            {
                return;
            }
            foreach (SharedVariable variable in m_externalBehavior.Variables)
            {
                m_variables.Add(variable.Copy());
            }
            m_root = TaskGraphLoader.Load(this, m_externalBehavior.RootTask, m_variables, m_tasks);
        }
    }

    public class BehaviorTree : Behavior
    {
    }
}
