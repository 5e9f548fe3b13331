using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Fires one callback at most once per state entry, when normalized time passes the configured
    /// fraction or when the state exits early.
    /// </summary>
    public class StatePercentageNotifier: StateMachineBehaviour
    {
        struct StateCallbackInfo
        {
            public float precentage;
            public StatePrecentageNotifier callback;
        }

        /// <summary>
        /// Holds a single callback; a second SetupPercentageEvent call replaces the first.
        /// </summary>
        StateCallbackInfo m_callbackInfos;
        [SerializeField]string m_stateName;
        bool m_stateActivated;

        public string StateName { get { return m_stateName; } }

        public void SetupPercentageEvent( float precentage, StatePrecentageNotifier callback)
        {
            m_callbackInfos.precentage = precentage;
            m_callbackInfos.callback = callback;
        }
	
		// OnStateEnter is called before OnStateEnter is called on any state inside this state machine
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            m_stateActivated = false;
        }

        // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The threshold is in normalized time, so 0.5 means halfway through one loop of the
            // clip.
            if (stateInfo.normalizedTime >= m_callbackInfos.precentage)
            {
                StateComplete();
            }
        }

        // OnStateExit is called before OnStateExit is called on any state inside this state machine
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Exit also fires the callback, so a state left before the threshold still reports.
            StateComplete();
        }

        void StateComplete()
        {
            if (m_stateActivated == false)
            {
                if (m_callbackInfos.callback != null)
                {
                    m_callbackInfos.callback();
                }
                m_stateActivated = true;
            }
        }

        public void Disable()
        {
            m_stateActivated = true;
        }
    }
}
