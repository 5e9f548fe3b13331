using System.Collections.Generic;

namespace Rendavio
{
    /// <summary>
    /// State machine keyed by T (an enum in practice). Subclasses fill m_StateMap in their
    /// constructor; the machine does nothing until Start picks the first state.
    /// </summary>
    public class FSM<T>
    {
        protected Dictionary<T, FSMState<T>> m_StateMap = new Dictionary<T, FSMState<T>>();
        protected FSMState<T> m_CurrentState;

        private T m_currentKey;

        /// <summary>
        /// Also used to force a state at any time: the running state is exited first, then the
        /// given one is entered, even when it is the same state.
        /// </summary>
        public void Start(T initialState)
        {
            ChangeState(initialState);
        }

        /// <summary>
        /// Runs the current state's update, then asks it for a next state and, if it gives one,
        /// exits it and enters that state. One transition at most per call.
        /// </summary>
        public virtual void ManualUpdate()
        {
            if (m_CurrentState == null)
            {
                return;
            }

            FSMState<T> state = m_CurrentState;
            state.ManualUpdate();

            // The state may have been replaced from inside its own update (Start called from
            // outside the machine); only the state that ran is asked for a transition.
            if (state != m_CurrentState)
            {
                return;
            }

            T nextState = m_currentKey;
            if (state.GetNextState(ref nextState))
            {
                ChangeState(nextState);
            }
        }

        private void ChangeState(T newState)
        {
            FSMState<T> next;
            if (!m_StateMap.TryGetValue(newState, out next))
            {
                Debug.LogError("FSM " + GetType().Name + " has no state " + newState);
                return;
            }

            if (m_CurrentState != null)
            {
                m_CurrentState.Exit();
            }

            m_currentKey = newState;
            m_CurrentState = next;
            m_CurrentState.Enter();
        }
    }
}
