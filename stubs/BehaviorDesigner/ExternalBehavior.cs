// Stand-in for Opsive Behavior Designer: ExternalBehavior / ExternalBehaviorTree, a task graph asset shared by trees.
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    /// <summary>
    /// A task graph and its variables, built in code: set RootTask to the root of a graph made of
    /// the project's task classes (composites Sequence/Selector, decorators, actions,
    /// conditionals; ParentTask.AddChild links them), and declare the tree variables with
    /// SetVariable. A tree given this asset runs its own copy of the graph and of the variables.
    /// </summary>
    public abstract class ExternalBehavior : ScriptableObject
    {
        private Task m_rootTask;
        private List<SharedVariable> m_variables = new List<SharedVariable>();

        public Task RootTask
        {
            get { return m_rootTask; }
            set { m_rootTask = value; }
        }

        public SharedVariable GetVariable(string name)
        {
            for (int i = 0; i < m_variables.Count; i++)
            {
                if (m_variables[i].Name == name)
                {
                    return m_variables[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Declares (or replaces) the variable of that name; the variable takes the name.
        /// </summary>
        public void SetVariable(string name, SharedVariable item)
        {
            item.Name = name;
            for (int i = 0; i < m_variables.Count; i++)
            {
                if (m_variables[i].Name == name)
                {
                    m_variables[i] = item;
                    return;
                }
            }
            m_variables.Add(item);
        }

        internal List<SharedVariable> Variables
        {
            get { return m_variables; }
        }
    }

    public class ExternalBehaviorTree : ExternalBehavior
    {
    }
}
