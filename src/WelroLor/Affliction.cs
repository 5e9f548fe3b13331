/*
 * Base for status effects on a GameCharacter. It keeps the effect's data asset, the id and
 * tracking markers of whoever applied it, and a stack count that decides whether it is active.
 * Subclasses raise m_StackCount after calling base.Start and lower it before calling base.Stop. As
 * a result, the started notification and StartCosmetics run only for the first stack, and the
 * stopped notification, watcher clearing and StopCosmetics run only once the count is back to
 * zero. Listeners hook in through three watcher lists, and a started watcher can hand back
 * progress and stop watchers that are then registered automatically.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public abstract class Affliction : IAffliction
    {
        protected AfflictionData m_AfflictionData;
        /// <summary>
        /// Written only by the first Start of an activation, so IsSharingSameSource compares
        /// against whoever applied the first stack; Reset sets it back to zero.
        /// </summary>
        protected ushort m_SourceId;
        /// <summary>
        /// Replaced on every Start, even for extra stacks, so it holds the markers of the most
        /// recent application.
        /// </summary>
        protected MightyActionTrackingMarkers m_SourceActionTrackingMarkers;
        /// <summary>
        /// Zero means inactive; subclasses own the increments and decrements around base.Start and
        /// base.Stop.
        /// </summary>
        protected int m_StackCount;

        private List<OnAlterationStarted> m_AlterationStartedWatchers = new List<OnAlterationStarted>();
        private List<OnAlterationStopped> m_AlterationStoppedWatchers = new List<OnAlterationStopped>();
        private List<OnAlterationProgressChanged> m_AlterationProgressChangedWatchers = new List<OnAlterationProgressChanged>();


        protected Affliction(AfflictionData afflictionData) {
            // Initialize is virtual and called here, so an override runs before the derived
            // constructor's body.
            Initialize(afflictionData);
        }

        public bool IsActive() {
            return (m_StackCount > 0);
        }

        public virtual void Reset() {
            m_StackCount = 0;
            m_SourceId = 0;
        }

        public virtual void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId) {
            m_SourceActionTrackingMarkers = sourceActionTrackingMarkers;

            // An already active affliction only refreshes the markers; notifications and cosmetics
            // are not repeated for added stacks.
            if (m_StackCount > 0) {
                return;
            }

            m_SourceId = sourceId;

            OnAlterationStarted(m_AfflictionData.m_Icon);
            StartCosmetics(character);
        }

        public virtual void Update(GameCharacter character) {
            // The cast to byte keeps only the low eight bits of the count.
            OnAlterationProgressChanged(GetProgress(), (byte)m_StackCount);
        }

        public virtual void Stop(GameCharacter character) {
            // Subclasses decrement before calling here, so while any stack remains nothing is
            // stopped.
            if (m_StackCount > 0) {
                return;
            }

            // Stopped watchers are notified before every list is cleared, so a later activation
            // has no watchers until new ones register.
            OnAlterationStopped();
            ClearWatchers();
            StopCosmetics(character);
        }


        /// <summary>
        /// Copies fetter bits for ActionEffectTypes values 0 to 2 from actionFetters into the
        /// character's affliction fetter component. Bits the source lacks are cleared as well as
        /// set ones written, so the last affliction to call this in a frame decides those three
        /// bits.
        /// </summary>
        public void SetActionFetters(GameCharacter character, MightyActionFettersComponent actionFetters) {
            MightyActionFettersComponent gameCharacterActionFetters = character.AfflictionComponent.AfflictionActionFettersComponent;
            for (int i = 0, iMax = 3; i < iMax; i++) {
                ActionEffectTypes actionType = (ActionEffectTypes)i;
                gameCharacterActionFetters.SetActionFetter(actionType, actionFetters.IsFettered(actionType));
            }
        }

        public AfflictionType GetAfflictionType() {
            return m_AfflictionData.GetAfflictionType();
        }

        public virtual void Initialize(AfflictionData afflictionData) {
            this.m_AfflictionData = afflictionData;
        }


        public abstract float GetProgress();
        public abstract void StartCosmetics(GameCharacter character);
        public abstract void StopCosmetics(GameCharacter character);


        public bool IsSharingSameSource(ushort sourceId) {
            return m_SourceId == sourceId;
        }

        public bool IsSharingSameData(AfflictionData afflictionData) {
            return m_AfflictionData == afflictionData;
        }

        public void RegisterAlterationStartedWatcher(OnAlterationStarted watcher) {
            m_AlterationStartedWatchers.Add(watcher);
        }

        public void RegisterAlterationStoppedWatcher(OnAlterationStopped watcher) {
            m_AlterationStoppedWatchers.Add(watcher);
        }

        public void RegisterAlterationProgressChangedWatcher(OnAlterationProgressChanged watcher) {
            m_AlterationProgressChangedWatchers.Add(watcher);
            // A new progress watcher is called at once with the current progress and stack count
            // instead of waiting for the next Update.
            watcher(GetProgress(), (byte)m_StackCount);
        }

        public void ClearWatchers() {
            m_AlterationStartedWatchers.Clear();
            m_AlterationStoppedWatchers.Clear();
            m_AlterationProgressChangedWatchers.Clear();
        }

        private void OnAlterationStarted(Sprite alterationIcon) {
            OnAlterationProgressChanged progressChangedWatcher = null;
            OnAlterationStopped alterationStoppedWatcher = null;

            for (int i = 0, iMax = m_AlterationStartedWatchers.Count; i < iMax; i++) {
                // Each started watcher may return, through the out parameters, a progress watcher
                // and a stop watcher for this activation; non-null ones are registered.
                m_AlterationStartedWatchers[i](alterationIcon, out progressChangedWatcher, out alterationStoppedWatcher);
                if (progressChangedWatcher != null) {
                    // Registration calls the watcher at once, and subclasses that raise
                    // m_StackCount after base.Start, as the dot and timed afflictions do, give it
                    // a first report of the count before this stack.
                    RegisterAlterationProgressChangedWatcher(progressChangedWatcher);
                    progressChangedWatcher = null;
                }
                if (alterationStoppedWatcher != null) {
                    RegisterAlterationStoppedWatcher(alterationStoppedWatcher);
                    alterationStoppedWatcher = null;
                }
            }
        }

        private void OnAlterationStopped() {
            for (int i = 0, iMax = m_AlterationStoppedWatchers.Count; i < iMax; i++) {
                m_AlterationStoppedWatchers[i]();
            }
        }

        private void OnAlterationProgressChanged(float alterationProgress, byte stackSize = 1) {
            for (int i = 0, iMax = m_AlterationProgressChangedWatchers.Count; i < iMax; i++) {
                m_AlterationProgressChangedWatchers[i](alterationProgress, stackSize);
            }
        }
    }
}
