using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public abstract class ActionEffectLogic
    {
        /// <summary>
        /// The data-describing ActionEffect
        /// </summary>
        protected ActionEffect m_effect;
        
        /// <summary>
        /// A list of all valid targets of this effect
        /// </summary>
        protected List<Targetable> m_effectTargets;

        /// <summary>
        /// Informations about the current action, its tracking markers, if it's secondary strike...
        /// </summary>
        protected MightyActionTrackingMarkers m_actionTrackingMarkers;

        public ActionEffectLogic(ActionEffect effect)
        {
            m_effect = effect;
            // Starts with room for one, the common single-target case.
            m_effectTargets = new List<Targetable>(1);
        }


        /// <summary>
        /// Add a character to the list of valid targets for this effect
        /// </summary>
        /// <param name="targetable">The valid target to add</param>
        public void AddTarget(Targetable targetable)
        {
            // Duplicates are not filtered, so a target added twice is affected twice.
            m_effectTargets.Add(targetable);
        }

        /// <summary>
        /// Clear all targets from this effect
        /// </summary>
        public void ClearTargets()
        {
            m_effectTargets.Clear();
        }

        /// <summary>
        /// Virtual so subclasses can pass the markers on to nested logic.
        /// </summary>
        public virtual void SetActionTrackingMarkers(MightyActionTrackingMarkers actionTrackingMarkers)
        {
            m_actionTrackingMarkers = actionTrackingMarkers;
        }

        /// <summary>
        /// Will Initialize the ActionEffectLogic. This method is called once all valid targets are set.
        /// </summary>
        /// <param name="source">The source that initiated the effect</param>
        public abstract void Initialize(IMightyActionSource source);

        /// <summary>
        /// Will apply this effect to all members of m_effectTargets
        /// </summary>
        /// <param name="sourceStats">The stats of the character that initiated the effect</param>
        /// <param name="sourceId">The id of the character that initiated the effect</param>
        /// <param name="sourceActionFormReport">The action form report of the character that initiated the effect</param>
        public abstract void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport);

        /// <summary>
        /// Called every frame with the action's normalized time, for logic that runs timed parts.
        /// </summary>
        public virtual void OnNormalizedTimeUpdate(float normalizedTime, IMightyActionSource source)
        {
        }

        /// <summary>
        /// Called when we need to reset the state of the logic.
        /// </summary>
        public abstract void Reset();
    }
}
