/*
 * Shows a row of alteration icons using a pool of tracker UI slots that the GridLayoutGroup lays
 * out, and grows the pool when every slot is in use. Starting an alteration hands the caller two
 * delegates bound to a wrapper object; the caller pushes progress through one and reports the stop
 * through the other. A stop is only queued. On the next Refresh the queued slots are cleared and
 * the remaining data is shifted down, so the slots in use are always the first ones. Wrappers move
 * together with the data, so each caller's delegates keep driving the slot that now shows its
 * alteration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    [RequireComponent(typeof(GridLayoutGroup))]
    public sealed class AlterationCoordinator : Rendavio.MonoBehaviourExtended
    {
        /// <summary>
        /// Sits between a caller's delegates and a slot. Compaction moves a wrapper to whichever
        /// slot received its data, so delegates handed out once stay valid.
        /// </summary>
        private class AlterationTrackerWrapper
        {
            public AlterationCoordinator AlterationCoordinatorRef = null;

            public AlterationTracker AlterationTracker = null;

            /// <summary>
            /// The wrapper's current position in m_AlterationTrackers; SwapAlterationTrackers
            /// rewrites it, and a stop reports it.
            /// </summary>
            public int Index = int.MinValue;

            public void OnAlterationStarted(Sprite alterationIcon, out OnAlterationProgressChanged onAlterationProgressChanged, out OnAlterationStopped onAlterationStopped)
            {
                AlterationCoordinatorRef.OnAlterationStarted(alterationIcon, out onAlterationProgressChanged, out onAlterationStopped);
            }

            public void OnAlterationProgressChanged(float alterationProgress, byte stackSize = 1)
            {
                this.AlterationTracker.OnAlterationProgressChanged(alterationProgress, stackSize);
            }

            /// <summary>
            /// Reads Index at call time, so a stop reported after a compaction still names the slot
            /// that currently shows this alteration.
            /// </summary>
            public void OnAlterationStopped()
            {
                AlterationCoordinatorRef.OnAlterationStopped(Index);
            }
        }


        [SerializeField]
        private GameObject m_AlterationTrackerPrefab = null;

        /// <summary>
        /// Slots in the order they were parented; those below m_AlterationTrackerEnabledCount are
        /// in use, and the rest are idle and reused before new ones are created.
        /// </summary>
        private List<AlterationTrackerWrapper> m_AlterationTrackers = null;

        [SerializeField]
        private byte m_AlterationTrackerDefaultCount = 10;
        
        /// <summary>
        /// Number of slots in use, which is also the index of the slot the next start takes.
        /// </summary>
        private byte m_AlterationTrackerEnabledCount = 0;

        /// <summary>
        /// Slots stopped since the last compaction; RefreshAlterationTrackerPositions processes and
        /// clears them.
        /// </summary>
        private List<int> m_AlterationTrackersDisabled = null;


        private void Awake()
        {
            m_AlterationTrackers = new List<AlterationTrackerWrapper>(m_AlterationTrackerDefaultCount);
            m_AlterationTrackersDisabled = new List<int>(m_AlterationTrackerDefaultCount);

            // Pre-creates the default number of slots; OnAlterationStarted adds more when all of
            // them are in use.
            for (byte i = 0; i < m_AlterationTrackerDefaultCount; ++i)
            {
                InstantiateAlterationTracker();
            }
        }

        private AlterationTrackerWrapper InstantiateAlterationTracker()
        {
            AlterationTrackerWrapper alterationTrackerWrapper = new AlterationTrackerWrapper();
            m_AlterationTrackers.Add(alterationTrackerWrapper);
            // Set right after Add so that Index equals the wrapper's position in the list.
            alterationTrackerWrapper.Index = m_AlterationTrackers.Count - 1;

            GameObject goAlterationTracker = Instantiate(m_AlterationTrackerPrefab);
            // Parenting appends the tracker as the last child, so the grid places it after the
            // existing slots; false keeps the prefab's local layout values.
            goAlterationTracker.transform.SetParent(transform, false);
            AlterationTracker alterationTracker = goAlterationTracker.GetComponent<AlterationTracker>();
            alterationTrackerWrapper.AlterationCoordinatorRef = this;
            alterationTrackerWrapper.AlterationTracker = alterationTracker;

            return alterationTrackerWrapper;
        }

        public void OnAlterationStarted(Sprite alterationIcon, out OnAlterationProgressChanged onAlterationProgressChanged, out OnAlterationStopped onAlterationStopped)
        {
            int alterationTrackerCount = m_AlterationTrackers.Count;
            // Every slot is in use, so one is added to keep the index below in range. Example:
            // with the default 10 and ten running alterations, the eleventh start creates slot 10.
            if (alterationTrackerCount == m_AlterationTrackerEnabledCount)
            {
                InstantiateAlterationTracker();
            }

            AlterationTrackerWrapper alterationTrackerWrapper = m_AlterationTrackers[m_AlterationTrackerEnabledCount];
            alterationTrackerWrapper.AlterationTracker.SetAlterationIcon(alterationIcon);
            // The delegates capture the wrapper, not the slot, which is what lets compaction move
            // them.
            onAlterationProgressChanged = alterationTrackerWrapper.OnAlterationProgressChanged;
            onAlterationStopped = alterationTrackerWrapper.OnAlterationStopped;
            ++m_AlterationTrackerEnabledCount;
        }

        public void OnAlterationStopped(int alterationTrackerWrapperIndex)
        {
            // Only queued; the slot keeps showing until a Refresh passes its guard.
            m_AlterationTrackersDisabled.Add(alterationTrackerWrapperIndex);
        }

        // MightyGUIController updates with Rendavio framework
        public override void ManualUpdate()
        {
            Refresh();
        }

        public void Refresh()
        {
            // With a zero GUI delta time or an inactive object, queued stops wait and no tracker
            // is redrawn.
            if (Rendavio.TimeManager.GUIDeltaTime == 0.0f ||
                !gameObject.activeInHierarchy)
                return;

            // Compaction runs first, so the loop below updates only the slots that are still in
            // use.
            RefreshAlterationTrackerPositions();

            for (byte i = 0; i < m_AlterationTrackerEnabledCount; ++i)
            {
                m_AlterationTrackers[i].AlterationTracker.ManualUpdate();
            }
        }

        /// <summary>
        /// Clears every queued slot, then moves each still-showing tracker above the lowest freed
        /// slot down into the next free slot, keeping their order. Example: slots 0 to 3 in use and
        /// slot 1 stopped; slot 2's data moves to 1, slot 3's moves to 2, and the count drops to 3.
        /// </summary>
        private void RefreshAlterationTrackerPositions()
        {
            byte alterationTrackersDisabledCount = (byte)m_AlterationTrackersDisabled.Count;
            if (alterationTrackersDisabledCount == 0)
                return;

            // Starts at the maximum so the first freed index replaces it; at the end of the loop
            // it holds the lowest freed slot.
            byte instanceIndex = byte.MaxValue;

            for (byte i = 0; i < alterationTrackersDisabledCount; ++i)
            {
                byte alterationTrackerIndex = (byte)m_AlterationTrackersDisabled[i];
                AlterationTrackerWrapper alterationTrackerWrapper = m_AlterationTrackers[alterationTrackerIndex];
                // Reset clears the icon, which makes the freed slots count as empty in the loop
                // below.
                alterationTrackerWrapper.AlterationTracker.Reset();

                if (instanceIndex > alterationTrackerIndex)
                {
                    instanceIndex = alterationTrackerIndex;
                }
            }

            AlterationTrackerWrapper instanceToUpdate = m_AlterationTrackers[instanceIndex];

            // Empty slots met here are the other freed ones and are skipped; each non-empty slot
            // fills the current lowest free slot.
            for (byte i = (byte)(instanceIndex + 1); i < m_AlterationTrackerEnabledCount; ++i)
            {
                AlterationTrackerWrapper instanceToCompare = m_AlterationTrackers[i];
                AlterationTracker alterationTracker = instanceToCompare.AlterationTracker;

                if (alterationTracker.IsEmpty())
                    continue;

                // The data is copied instead of moving GameObjects, so sibling order and grid
                // positions never change.
                alterationTracker.CloneDataTo(instanceToUpdate.AlterationTracker);
                alterationTracker.Reset();

                // Afterwards the moved alteration's wrapper points at the destination slot, and
                // the freed wrapper takes over the source slot.
                SwapAlterationTrackers(instanceToUpdate, instanceToCompare);

                // The next free slot is the one right after, because every slot below it is now
                // filled.
                instanceToUpdate = m_AlterationTrackers[++instanceIndex];    
            }

            // Subtracting the queued count hides the freed slots from Refresh and makes them the
            // next ones reused.
            m_AlterationTrackerEnabledCount -= alterationTrackersDisabledCount;
            m_AlterationTrackersDisabled.Clear();
        }

        /// <summary>
        /// Exchanges the two wrappers' list positions and Index values while each tracker stays at
        /// its own list position; only which wrapper drives which tracker changes.
        /// </summary>
        private void SwapAlterationTrackers(AlterationTrackerWrapper alterationTrackerWrapperA, AlterationTrackerWrapper alterationTrackerWrapperB)
        {
            // Swap lists ordering.
            int alterationTrackerWrapperAIndex = alterationTrackerWrapperA.Index;
            AlterationTracker alterationTrackerWrapperAInstance = alterationTrackerWrapperA.AlterationTracker;

            alterationTrackerWrapperA.Index = alterationTrackerWrapperB.Index;
            alterationTrackerWrapperA.AlterationTracker = alterationTrackerWrapperB.AlterationTracker;
            m_AlterationTrackers[alterationTrackerWrapperAIndex] = alterationTrackerWrapperB;
            m_AlterationTrackers[alterationTrackerWrapperB.Index] = alterationTrackerWrapperA;

            alterationTrackerWrapperB.AlterationTracker = alterationTrackerWrapperAInstance;
            alterationTrackerWrapperB.Index = alterationTrackerWrapperAIndex;
        }
    }
}
