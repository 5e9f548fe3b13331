// Stand-in for Opsive Behavior Designer: loading a tree's own copy of a task graph, and running it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime
{
    /// <summary>
    /// Copies an ExternalBehavior's graph for one tree, as the library deserializes a fresh set of
    /// tasks per tree: each task is created anew (its constructor and field initializers run) and
    /// takes the serialized fields (public, or marked SerializeField, not NonSerialized) of the
    /// original. A SharedVariable field with a Name is bound to the tree's variable of that name
    /// (added to the tree when missing); one without a Name gets its own copy.
    /// </summary>
    internal sealed class TaskGraphLoader
    {
        private readonly Behavior m_owner;
        private readonly List<SharedVariable> m_variables;
        private readonly Dictionary<Task, Task> m_copies = new Dictionary<Task, Task>();
        private readonly List<Task> m_tasks = new List<Task>();

        private TaskGraphLoader(Behavior owner, List<SharedVariable> variables)
        {
            m_owner = owner;
            m_variables = variables;
        }

        // Returns the copied root; 'tasks' receives every copied task in depth-first order.
        internal static Task Load(Behavior owner, Task root, List<SharedVariable> variables, List<Task> tasks)
        {
            if (root == null)
            {
                return null;
            }
            TaskGraphLoader loader = new TaskGraphLoader(owner, variables);
            Task copy = loader.CopyTask(root);
            tasks.AddRange(loader.m_tasks);
            return copy;
        }

        internal static SharedVariable FindVariable(List<SharedVariable> variables, string name)
        {
            for (int i = 0; i < variables.Count; i++)
            {
                if (variables[i].Name == name)
                {
                    return variables[i];
                }
            }
            return null;
        }

        private Task CopyTask(Task original)
        {
            Task copy;
            if (m_copies.TryGetValue(original, out copy))
            {
                return copy;
            }
            copy = (Task)Activator.CreateInstance(original.GetType(), true);
            m_copies[original] = copy;
            copy.SetOwner(m_owner);
            m_tasks.Add(copy);

            for (Type type = original.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                foreach (FieldInfo field in fields)
                {
                    if (!IsSerialized(field))
                    {
                        continue;
                    }
                    field.SetValue(copy, CopyValue(field.GetValue(original)));
                }
            }

            ParentTask parent = original as ParentTask;
            if (parent != null)
            {
                List<Task> children = new List<Task>(parent.Children.Count);
                foreach (Task child in parent.Children)
                {
                    children.Add(child == null ? null : CopyTask(child));
                }
                ((ParentTask)copy).ReplaceChildren(children);
            }
            return copy;
        }

        private object CopyValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            SharedVariable variable = value as SharedVariable;
            if (variable != null)
            {
                return BindVariable(variable);
            }
            Task task = value as Task;
            if (task != null)
            {
                return CopyTask(task);
            }
            Array array = value as Array;
            if (array != null)
            {
                Array arrayCopy = (Array)array.Clone();
                for (int i = 0; i < arrayCopy.Length; i++)
                {
                    object element = arrayCopy.GetValue(i);
                    if (element is Task || element is SharedVariable)
                    {
                        arrayCopy.SetValue(CopyValue(element), i);
                    }
                }
                return arrayCopy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                {
                    list.Add((element is Task || element is SharedVariable) ? CopyValue(element) : element);
                }
                return list;
            }
            return value;
        }

        private SharedVariable BindVariable(SharedVariable variable)
        {
            if (string.IsNullOrEmpty(variable.Name))
            {
                return variable.Copy();
            }
            SharedVariable treeVariable = FindVariable(m_variables, variable.Name);
            if (treeVariable == null)
            {
                treeVariable = variable.Copy();
                m_variables.Add(treeVariable);
            }
            return treeVariable;
        }

        // Unity's rule: public fields, or fields marked SerializeField, unless NonSerialized.
        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || field.IsLiteral)
            {
                return false;
            }
            if (field.IsPublic)
            {
                return true;
            }
            foreach (object attribute in field.GetCustomAttributes(false))
            {
                if (attribute.GetType().Name == "SerializeField")
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Runs a graph as the library does: a task that becomes active gets OnStart, then OnUpdate
    /// each tick until it stops returning Running, then OnEnd. Within a tick execution moves on to
    /// the next task at once, until a task returns Running or the root finishes. A parent task runs
    /// the child given by CurrentChildIndex while CanExecute holds, resuming a Running child on the
    /// next tick without asking again, and hears each finished child in OnChildExecuted.
    /// </summary>
    internal static class BehaviorRunner
    {
        internal static TaskStatus Execute(Task task, Behavior tree, int runId)
        {
            if (!task.m_active)
            {
                task.m_active = true;
                ParentTask parentToStart = task as ParentTask;
                if (parentToStart != null)
                {
                    parentToStart.ResetRun();
                }
                task.OnStart();
                if (tree.RunId != runId)
                {
                    return TaskStatus.Inactive;
                }
            }

            TaskStatus status;
            ParentTask parent = task as ParentTask;
            if (parent != null)
            {
                status = RunParent(parent, tree, runId);
            }
            else
            {
                status = task.OnUpdate();
            }
            if (tree.RunId != runId)
            {
                return TaskStatus.Inactive;
            }

            if (status != TaskStatus.Running)
            {
                task.m_active = false;
                task.OnEnd();
            }
            return status;
        }

        private static TaskStatus RunParent(ParentTask parent, Behavior tree, int runId)
        {
            while (true)
            {
                Task child = parent.m_runningChild;
                if (child == null)
                {
                    if (!parent.CanExecute())
                    {
                        break;
                    }
                    int index = parent.CurrentChildIndex();
                    if (index < 0 || index >= parent.Children.Count || parent.Children[index] == null)
                    {
                        break;
                    }
                    child = parent.Children[index];
                }

                TaskStatus childStatus = Execute(child, tree, runId);
                if (tree.RunId != runId)
                {
                    return TaskStatus.Inactive;
                }
                if (childStatus == TaskStatus.Running)
                {
                    parent.m_runningChild = child;
                    return TaskStatus.Running;
                }
                parent.m_runningChild = null;
                parent.m_lastChildStatus = childStatus;
                parent.m_childRan = true;
                parent.OnChildExecuted(childStatus);
            }
            return parent.m_childRan ? parent.m_lastChildStatus : TaskStatus.Success;
        }

        // Ends every active task, the deepest first (the tree is being disabled).
        internal static void EndActive(Task task)
        {
            if (task == null || !task.m_active)
            {
                return;
            }
            ParentTask parent = task as ParentTask;
            if (parent != null)
            {
                Task child = parent.m_runningChild;
                parent.m_runningChild = null;
                EndActive(child);
            }
            task.m_active = false;
            task.OnEnd();
        }
    }
}
