// Stand-in for the Unity engine: UnityEvent and UnityAction (listener lists invoked in order).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// This stub keeps only listeners added in code; Unity's UnityEvent also invokes the
        /// persistent ones set up in the Inspector.
        /// </summary>
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            int index = m_listeners.LastIndexOf(call);
            if (index >= 0)
            {
                m_listeners.RemoveAt(index);
            }
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        // Calls every listener in the order added; one that throws is logged and the others still run.
        public void Invoke()
        {
            foreach (UnityAction call in m_listeners.ToArray())
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in m_listeners.ToArray())
            {
                try
                {
                    call(arg0);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
