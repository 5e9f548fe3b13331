using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Fires the completion callback at most once per state entry, either on reaching normalized
    /// time 1 or on exit, whichever comes first.
    /// </summary>
    public class StateCompleteNotifier: StateMachineBehaviour
    {
        [SerializeField]string m_stateName;
        
        public string StateName { get { return m_stateName; } }
        public StateCompleteFunction StateCompleteFct { set { m_stateComplete = value; } }

        StateCompleteFunction m_stateComplete;
        bool m_stateCompletedCalled;

		// OnStateEnter is called before OnStateEnter is called on any state inside this state machine
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            m_stateCompletedCalled = false;
        }

        // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (stateInfo.normalizedTime >= 1.0f)
            {
                StateComplete();
            }
        }

        // OnStateExit is called before OnStateExit is called on any state inside this state machine
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            StateComplete();
        }

        protected void StateComplete()
        {
            // Guards against a second call, since both the update at time 1 and the exit reach
            // here.
            if (m_stateCompletedCalled == false)
            {
                if (m_stateComplete != null)
                {
                    m_stateComplete();
                }
                m_stateCompletedCalled = true;
            }
        }

        /// <summary>
        /// Suppresses the callback for the rest of this entry; the next OnStateEnter re-arms it.
        /// </summary>
        public void Disable()
        {
            m_stateCompletedCalled = true;
        }
    }
}
