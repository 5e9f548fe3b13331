/*
 * Holds one milestone callback and fires it at most once per registration; registering again
 * replaces any callback still pending.
 */
using UnityEngine;

namespace WelroLor
{
    public sealed class MightyTutorialWatcherComponent
    {
        private OnTutorialMilestoneReached m_callbackMilestoneReached;


        public void RegisterConsumableCallback(OnTutorialMilestoneReached callback)
        {
            m_callbackMilestoneReached = callback;
        }

        public void OnTutorialMilestoneReached()
        {
            if (m_callbackMilestoneReached != null)
            {
                OnTutorialMilestoneReached method = m_callbackMilestoneReached;

                // Cleared before the call, so the callback can register a new one without it being
                // wiped.
                m_callbackMilestoneReached = null;
                method();
            }
        }
    }
}
