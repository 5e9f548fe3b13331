/*
 * Runs a list of nested actions as one effect. Initialize builds and initializes a MightyAction
 * for each configured entry. Starting, time updates and tracking markers are then forwarded to
 * them in list order. Initialize must run first, since the list only exists after it.
 */
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    public class CombinedEffectLogic : ActionEffectLogic
    {
        #region Fields

        private List<MightyAction> m_combinedActions;

        #endregion

        #region Constructors

        public CombinedEffectLogic(CombinedEffect effect) :
            base(effect)
        {
        }

        #endregion

        #region Overriden methods

        public override void Initialize(IMightyActionSource source)
        {
            var combinedEffect = (CombinedEffect)m_effect;

            int actionCount = combinedEffect.m_combinedActions.Count;

            this.m_combinedActions = new List<MightyAction>(actionCount);
            for (int i = 0; i < actionCount; i++)
            {
                // Each entry becomes a fresh MightyAction initialized with the same source.
                var action = new MightyAction(combinedEffect.m_combinedActions[i]);
                action.Initialize(source);
                m_combinedActions.Add(action);
            }
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            bool buffer;
            // The source is looked up again from the id, and each nested action is started for it;
            // the out flag from StartAction is discarded.
            IMightyActionSource source = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(sourceId);

            for (int i = 0, length = m_combinedActions.Count; i < length; i++)
            {
                m_combinedActions[i].StartAction(source, out buffer);
            }
        }

        /// <summary>
        /// The combined actions follow this action's animation time, so timed ones fire on it.
        /// </summary>
        public override void OnNormalizedTimeUpdate(float normalizedTime, IMightyActionSource source)
        {
            for (int i = 0, length = m_combinedActions.Count; i < length; i++)
            {
                m_combinedActions[i].OnNormalizedTimeUpdate(normalizedTime, source);
            }
        }

        public override void Reset()
        {
        }

        public override void SetActionTrackingMarkers(MightyActionTrackingMarkers actionTrackingMarkers)
        {
            // The base call stores the markers, and the stored markers are then handed to every
            // nested action.
            base.SetActionTrackingMarkers(actionTrackingMarkers);

            for (int i = 0, length = m_combinedActions.Count; i < length; i++)
            {
                m_combinedActions[i].SetActionTrackingMarkers(m_actionTrackingMarkers);
            }
        }

        #endregion
    }
}
