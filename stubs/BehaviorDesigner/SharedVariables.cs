// Stand-in for Opsive Behavior Designer: shared variables (SharedVariable, SharedVariable<T>, SharedFloat/Int/Bool).
using System;

namespace BehaviorDesigner.Runtime
{
    /// <summary>
    /// A value that tasks and their tree share by name. A task field holding a variable with a
    /// Name is bound to the tree's variable of that name when the tree loads its graph; a variable
    /// without a Name stays private to its task.
    /// </summary>
    public abstract class SharedVariable
    {
        private string m_name;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public abstract object GetValue();

        public abstract void SetValue(object value);

        // A copy holding the same value (per-tree copies of a graph's variables).
        internal SharedVariable Copy()
        {
            return (SharedVariable)MemberwiseClone();
        }
    }

    public abstract class SharedVariable<T> : SharedVariable
    {
        protected T mValue;

        public T Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public override object GetValue()
        {
            return mValue;
        }

        public override void SetValue(object value)
        {
            if (value == null)
            {
                mValue = default(T);
            }
            else if (value is T)
            {
                mValue = (T)value;
            }
            else
            {
                // Numbers of another type (an int given to a float variable).
                mValue = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public override string ToString()
        {
            return mValue == null ? "(null)" : mValue.ToString();
        }
    }

    [Serializable]
    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value)
        {
            return new SharedFloat { mValue = value };
        }
    }

    [Serializable]
    public class SharedInt : SharedVariable<int>
    {
        public static implicit operator SharedInt(int value)
        {
            return new SharedInt { mValue = value };
        }
    }

    [Serializable]
    public class SharedBool : SharedVariable<bool>
    {
        public static implicit operator SharedBool(bool value)
        {
            return new SharedBool { mValue = value };
        }
    }

    // Holds a value given to Behavior.SetVariableValue for a name the tree does not declare.
    [Serializable]
    internal class SharedObjectValue : SharedVariable<object>
    {
    }
}
