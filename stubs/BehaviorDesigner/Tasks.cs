// Stand-in for Opsive Behavior Designer: the task types (Task, Action, Conditional, ParentTask, Decorator, Sequence, Selector).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus
    {
        Inactive,
        Failure,
        Success,
        Running
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskCategoryAttribute : Attribute
    {
        public TaskCategoryAttribute(string category)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TaskDescriptionAttribute : Attribute
    {
        public TaskDescriptionAttribute(string description)
        {
        }
    }

    /// <summary>
    /// A node of a behaviour tree. The tree calls OnAwake once after loading its graph, OnStart
    /// when the task becomes active, OnUpdate every tick while it is active (Running keeps it
    /// active), and OnEnd when it finishes or the tree is disabled.
    /// </summary>
    public abstract class Task
    {
        // Set by the tree that owns this task (the game object the tree is on).
        protected GameObject gameObject;
        protected Transform transform;

        [NonSerialized]
        private Behavior m_owner;

        // Runtime state used by the runner (BehaviorRunner); never copied between graphs.
        [NonSerialized]
        internal bool m_active;

        public Behavior Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }

        public virtual void OnAwake()
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        public virtual void OnEnd()
        {
        }

        protected T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal void SetOwner(Behavior owner)
        {
            m_owner = owner;
            gameObject = owner.gameObject;
            transform = owner.transform;
        }
    }

    public abstract class Action : Task
    {
    }

    public abstract class Conditional : Task
    {
    }

    /// <summary>
    /// A task with children. While CanExecute is true the runner runs the child given by
    /// CurrentChildIndex and reports its final status to OnChildExecuted. The parent ends with the
    /// last child's status, or Success when no child ran.
    /// </summary>
    public abstract class ParentTask : Task
    {
        [NonSerialized]
        private List<Task> m_children = new List<Task>();

        [NonSerialized]
        internal Task m_runningChild;
        [NonSerialized]
        internal TaskStatus m_lastChildStatus;
        [NonSerialized]
        internal bool m_childRan;

        public List<Task> Children
        {
            get { return m_children; }
        }

        /// <summary>
        /// Builds the graph in code; returns this task so calls can be chained.
        /// </summary>
        public ParentTask AddChild(Task child)
        {
            m_children.Add(child);
            return this;
        }

        public virtual int CurrentChildIndex()
        {
            return 0;
        }

        public virtual bool CanExecute()
        {
            return true;
        }

        public virtual void OnChildExecuted(TaskStatus childStatus)
        {
        }

        internal void ResetRun()
        {
            m_runningChild = null;
            m_lastChildStatus = TaskStatus.Inactive;
            m_childRan = false;
        }

        internal void ReplaceChildren(List<Task> children)
        {
            m_children = children;
        }
    }

    public abstract class Decorator : ParentTask
    {
    }

    public abstract class Composite : ParentTask
    {
    }

    /// <summary>
    /// Runs its children in order until one fails: Failure when a child fails, else Success.
    /// </summary>
    public class Sequence : Composite
    {
        private int m_currentChildIndex = 0;
        private TaskStatus m_executionStatus = TaskStatus.Inactive;

        public override int CurrentChildIndex()
        {
            return m_currentChildIndex;
        }

        public override bool CanExecute()
        {
            return m_currentChildIndex < Children.Count && m_executionStatus != TaskStatus.Failure;
        }

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            m_currentChildIndex++;
            m_executionStatus = childStatus;
        }

        public override void OnEnd()
        {
            m_executionStatus = TaskStatus.Inactive;
            m_currentChildIndex = 0;
        }
    }

    /// <summary>
    /// Runs its children in order until one succeeds: Success when a child succeeds, else Failure.
    /// </summary>
    public class Selector : Composite
    {
        private int m_currentChildIndex = 0;
        private TaskStatus m_executionStatus = TaskStatus.Inactive;

        public override int CurrentChildIndex()
        {
            return m_currentChildIndex;
        }

        public override bool CanExecute()
        {
            return m_currentChildIndex < Children.Count && m_executionStatus != TaskStatus.Success;
        }

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            m_currentChildIndex++;
            m_executionStatus = childStatus;
        }

        public override void OnEnd()
        {
            m_executionStatus = TaskStatus.Inactive;
            m_currentChildIndex = 0;
        }
    }
}
