/*
 * Plays several pooled composed effects one after another as a single effect. Initialize takes the
 * data list from a template and builds a wrapper per entry, each with its own PoolableComposedVfx
 * and its index. Attach attaches every entry and routes their completion and fade callbacks back
 * through the wrappers with that index. ActivateVFX starts entry 0, and when an entry's fade
 * starts, OnFadeStarted activates the next one. The completion of the last entry fires the chain's
 * own completion callback.
 */
#define VERBOSE_DEBUG

#region using directives

using UnityEngine;
using System.Collections.Generic;

#endregion // using directives


namespace WelroLor
{
    [System.Serializable]
    public sealed class PoolableChainedComposedVfx : VfxComponentBase
    {
        #region Public Member Vars
        #endregion // Public Member Vars
        #region Private/Protected Member Vars
        /// <summary>
        /// Built by Initialize and null until then, so every method that uses it requires
        /// Initialize first.
        /// </summary>
        private List<PoolableComposedVfxWrapper> m_ChainedVfx;
        [SerializeField]
        private List<PoolableComposedVfx> m_ChainedVfxData = new List<PoolableComposedVfx>();
        /// <summary>
        /// Index of the active entry; after the last entry's fade starts, it equals the entry
        /// count.
        /// </summary>
        private int m_ChainedVfxIndex;
        private ComposedVFXCompleteFunc m_CompletionCallback;
        private ComposedVFXTimedFunc m_CompletionTimerCallback;

        // Internal Helper Class
        private class PoolableComposedVfxWrapper
        {
            public PoolableChainedComposedVfx ChainedVfxRef;
            /// <summary>
            /// The entry's position in the chain, passed back with every callback so the chain
            /// knows which entry reported.
            /// </summary>
            public int Index;
            public PoolableComposedVfx Vfx;

            public void OnCompleted(ComposedVfx completedVfx)
            {
                ChainedVfxRef.OnCompleted(Index, completedVfx);
            }
            public void OnTimerCompleted(ComposedVfx timedVfx)
            {
                ChainedVfxRef.OnTimerCompleted(Index, timedVfx);
            }
            public void OnFadeStarted(ComposedVfx timedVfx)
            {
                ChainedVfxRef.OnFadeStarted(Index, timedVfx);
            }
        }
        #endregion // Private/Protected Member Vars
        #region Properties
        #endregion // Properties
        #region Public Member Funcs

        // Takes advantage of the fact that each field is a reference, no deep copy is needed.
        // This initializer MUST COPY every fields meaning EVERY SERIALIZED PARAMETERS.
        public void Initialize(PoolableChainedComposedVfx poolableChainedComposedVfx)
        {
            m_ChainedVfxData = poolableChainedComposedVfx.m_ChainedVfxData;

            int numChainedVfx = m_ChainedVfxData.Count;
            m_ChainedVfx = new List<PoolableComposedVfxWrapper>(numChainedVfx);
            for (int i = 0; i < numChainedVfx; ++i)
            {
                PoolableComposedVfxWrapper vfxWrapper = new PoolableComposedVfxWrapper();
                vfxWrapper.ChainedVfxRef = this;
                vfxWrapper.Index = i;
                // Each entry gets its own PoolableComposedVfx, so chains built from one template
                // do not share fetched pool elements even though they share the data list.
                vfxWrapper.Vfx = new PoolableComposedVfx();
                vfxWrapper.Vfx.Initialize(m_ChainedVfxData[i]);
                m_ChainedVfx.Add(vfxWrapper);
            }
        }
        /// <summary>
        /// An empty chain counts as missing data, as does any entry without a prefab.
        /// </summary>
        public bool HasMandatoryData()
        {
            // At least one VFX?
            int numChainedVfx = m_ChainedVfx.Count;
            if (numChainedVfx == 0)
            {
                return false;
            }

            // Check recursively whether each subvfx has mandatory data
            for (int i = 0; i < numChainedVfx; ++i)
            {
                if (!m_ChainedVfx[i].Vfx.HasMandatoryData())
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Only the active entry is asked; once the index is past the end, this is false.
        /// </summary>
        public bool IsRunning()
        {
            int numChainedVfx = m_ChainedVfx.Count;
            return ((numChainedVfx > 0) && (numChainedVfx > m_ChainedVfxIndex) && m_ChainedVfx[m_ChainedVfxIndex].Vfx.IsRunning());
        }
        public void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor)
        {
            int numChainedVfx = m_ChainedVfx.Count;
            for (int i = 0; i < numChainedVfx; ++i)
            {
                PoolableComposedVfxWrapper vfxWrapper = m_ChainedVfx[i];
                vfxWrapper.Vfx.Attach(attachmentTransform, attachmentWorldBounds, attachmentOffsetFactor);
                // Attach runs before CanLoop, so the entry has already fetched its effect. Looping
                // entries get no fade callback here, so their fade does not advance the chain.
                vfxWrapper.Vfx.SetCompletionCallback(vfxWrapper.OnCompleted);
                if (!vfxWrapper.Vfx.CanLoop())
                {
                    vfxWrapper.Vfx.SetFadeCallback(vfxWrapper.OnFadeStarted);
                }
            }
        }
        public void Detach()
        {
            int numChainedVfx = m_ChainedVfx.Count;
            for (int i = 0; i < numChainedVfx; ++i)
            {
                PoolableComposedVfxWrapper vfxWrapper = m_ChainedVfx[i];
                if (vfxWrapper.Vfx.CanBeDetached())
                {
                    vfxWrapper.Vfx.Detach();
                }
            }
        }
        /// <summary>
        /// Works from the serialized data, so it can run before Initialize; it creates one pool per
        /// entry prefab, and only where needed.
        /// </summary>
        public void CreatePools(Rendavio.PoolEmptyStrategy poolEmptyStrategy = Rendavio.PoolEmptyStrategy.Extend_Double, int poolSize = 10)
        {
            int numChainedVfx = m_ChainedVfxData.Count;
            for (int i = 0; i < numChainedVfx; ++i)
            {
                MightyPoolManager._CreatePoolIfNeeded(m_ChainedVfxData[i].VfxPoolElementPrefab, null, poolEmptyStrategy, poolSize);
            }
        }
        /// <summary>
        /// The next index comes from the reporting entry, not from the stored one. With 3 entries,
        /// a fade of entry 1 activates entry 2; a fade of entry 2 sets the index to 3 and activates
        /// nothing.
        /// </summary>
        public void OnFadeStarted(int completedVfxIndex, ComposedVfx completedVfx)
        {
            // Chain the current processed VFX to the next one
            m_ChainedVfxIndex = (++completedVfxIndex);
            int numChainedVfx = m_ChainedVfx.Count;
            if (numChainedVfx == m_ChainedVfxIndex)
            {
                return;
            }
            m_ChainedVfx[m_ChainedVfxIndex].Vfx.ActivateVFX();
        }
        public void SetCompletionCallback(ComposedVFXCompleteFunc completionCallback)
        {
            m_CompletionCallback = completionCallback;
        }
        public void OnCompleted(int completedVfxIndex, ComposedVfx completedVfx)
        {
            // Special case: Chain Completed
            int numChainedVfx = m_ChainedVfx.Count;
            // Only the last entry's completion reaches the chain's callback; earlier entries still
            // return themselves to the pool when they complete.
            if ((numChainedVfx == completedVfxIndex + 1) && (m_CompletionCallback != null))
            {
                m_CompletionCallback(completedVfx);
            }
        }
        public void SetCompletionTimer(float completionTimer, ComposedVFXCompleteFunc completionTimerCallback)
        {
            Debug.LogWarningFormat("\"SetCompletionTimer\" not managed: {0}.", this.GetType().Name);
        }
        public void OnTimerCompleted(int completedVfxIndex, ComposedVfx completedVfx)
        {
            Debug.LogWarningFormat("\"OnTimerCompleted\" not managed: {0}.", this.GetType().Name);
        }
        /// <summary>
        /// Restarts from entry 0, so the chain needs at least one entry.
        /// </summary>
        public void ActivateVFX()
        {
            m_ChainedVfxIndex = 0;
            m_ChainedVfx[m_ChainedVfxIndex].Vfx.ActivateVFX();
        }
        public void EndVfx()
        {
            // End what's currently active
            m_ChainedVfx[m_ChainedVfxIndex].Vfx.EndVfx();

            // Reset the next given one for looping. MUST READY FOR NEW ATTACHMENT!
            int numChainedVfx = m_ChainedVfx.Count;
            // Looping entries from the active one onward get the fade callback that Attach left
            // out, so their fade will chain to the next entry.
            for (int i = m_ChainedVfxIndex; i < numChainedVfx; ++i)
            {
                PoolableComposedVfxWrapper vfxWrapper = m_ChainedVfx[i];
                if (vfxWrapper.Vfx.CanLoop())
                {
                    vfxWrapper.Vfx.SetFadeCallback(vfxWrapper.OnFadeStarted);
                }
            }
        }
        public GameObject GetGameObject()
        {
            // Returns the active entry's object.
            return m_ChainedVfx[m_ChainedVfxIndex].Vfx.GetGameObject();
        }
        #endregion // Public Member Funcs
        #region External Member Funcs
        #endregion // External Member Funcs
        #region Private/Protected Member Funcs
        #endregion // Private/Protected Member Funcs
    }
}
