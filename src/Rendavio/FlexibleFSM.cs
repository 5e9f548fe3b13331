using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rendavio
{
    /// <summary>
    /// State machine over the int values of an enum. CreateStatesFromEnum binds, for each enum
    /// member X, the subclass methods OnEnterX, OnUpdateX and OnLeaveX (any access level, no
    /// parameters); a missing method simply does nothing. A change of State leaves the old state
    /// and enters the new one at once, so it can be chained from inside a handler.
    /// </summary>
    public class FlexibleFSM
    {
        private sealed class StateHandlers
        {
            public Action OnEnter;
            public Action OnUpdate;
            public Action OnLeave;
        }

        private const BindingFlags c_handlerFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly Dictionary<int, StateHandlers> m_states = new Dictionary<int, StateHandlers>();
        private int m_initialState;
        private int m_state;
        private bool m_isRunning;
        private float m_elapsedTimeInState;

        /// <summary>
        /// The state Start enters. Setting it does not change the running state.
        /// </summary>
        public int InitialState
        {
            get { return m_initialState; }
            set { m_initialState = value; }
        }

        public int State
        {
            get { return m_state; }
            set { SetState(value); }
        }

        /// <summary>
        /// Game time spent in the current state, counted by ManualUpdate and reset on every entry.
        /// </summary>
        public float ElapsedTimeInState
        {
            get { return m_elapsedTimeInState; }
        }

        public void CreateStatesFromEnum(Type enumType)
        {
            if (!enumType.IsEnum)
            {
                throw new ArgumentException(enumType.Name + " is not an enum", "enumType");
            }

            foreach (object value in Enum.GetValues(enumType))
            {
                string name = Enum.GetName(enumType, value);
                StateHandlers handlers = new StateHandlers();
                handlers.OnEnter = FindHandler("OnEnter" + name);
                handlers.OnUpdate = FindHandler("OnUpdate" + name);
                handlers.OnLeave = FindHandler("OnLeave" + name);
                m_states[Convert.ToInt32(value)] = handlers;
            }
        }

        /// <summary>
        /// Enters InitialState, leaving the current state first if the machine already runs.
        /// </summary>
        public void Start()
        {
            SetState(m_initialState);
        }

        /// <summary>
        /// Leaves the current state (when running) and enters the given one, even if it is the
        /// same. The elapsed time restarts at 0.
        /// </summary>
        public void SetState(int state)
        {
            if (m_isRunning)
            {
                StateHandlers current = GetHandlers(m_state);
                if (current != null)
                {
                    Invoke(current.OnLeave);
                }
            }

            m_isRunning = true;
            m_state = state;
            m_elapsedTimeInState = 0f;

            StateHandlers handlers = GetHandlers(state);
            if (handlers != null)
            {
                Invoke(handlers.OnEnter);
            }
        }

        /// <summary>
        /// Starts the machine on its first update if nothing entered a state yet, then counts the
        /// time and runs the current state's update.
        /// </summary>
        public virtual void ManualUpdate()
        {
            if (!m_isRunning)
            {
                Start();
            }

            m_elapsedTimeInState += TimeManager.GameDeltaTime;

            StateHandlers handlers = GetHandlers(m_state);
            if (handlers != null)
            {
                Invoke(handlers.OnUpdate);
            }
        }

        private StateHandlers GetHandlers(int state)
        {
            StateHandlers handlers;
            m_states.TryGetValue(state, out handlers);
            return handlers;
        }

        private static void Invoke(Action handler)
        {
            if (handler != null)
            {
                handler();
            }
        }

        private Action FindHandler(string methodName)
        {
            // Walks up to FlexibleFSM so private handlers of intermediate classes are found too;
            // the most derived declaration wins.
            for (Type type = GetType(); type != null && type != typeof(FlexibleFSM); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, c_handlerFlags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null && method.ReturnType == typeof(void))
                {
                    return (Action)Delegate.CreateDelegate(typeof(Action), this, method);
                }
            }
            return null;
        }
    }
}
