/*
 * Wraps one pooled ComposedVfx so an effect can be described in serialized data and fetched from
 * the pool only when attached. Initialize copies the serialized settings from a template. Attach
 * fetches an element on first use, hooks its completion delegate and a return-to-pool watcher, and
 * then attaches it. On completion the registered callback runs first, then the element goes back
 * to the pool, and the watcher clears the held references so the next Attach fetches a new
 * element. Timer and fade callbacks are forwarded the same way but do not return the element.
 */
#define VERBOSE_DEBUG

#region using directives

using UnityEngine;
using Rendavio;

#endregion // using directives


namespace WelroLor
{
    [System.Serializable]
    public class PoolableComposedVfx : VfxComponentBase
    {
        #region Public Member Vars
        #endregion // Public Member Vars
        #region Private/Protected Member Vars
        [SerializeField]
        private GameObject m_VfxPoolElementPrefab;
        /// <summary>
        /// Null when no element is held; Attach fetches only in that case.
        /// </summary>
        private PoolElement m_VfxPoolElement;

        /// <summary>
        /// Passed to SetAbsoluteTimedDelegate when a fade callback is set.
        /// </summary>
        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float m_VfxFadeTimeRatio = 1.0f;

        private ComposedVfx m_Vfx;
        private ComposedVFXCompleteFunc m_CompletionCallback;
        private ComposedVFXTimedFunc m_CompletionTimerCallback;
        private ComposedVFXTimedFunc m_FadeStartedCallback;
        #endregion // Private/Protected Member Vars
        #region Properties
        public GameObject VfxPoolElementPrefab
        {
            get { return m_VfxPoolElementPrefab; }
        }
        public float VfxFadeTimeRatio
        {
            get { return m_VfxFadeTimeRatio; }
        }
        #endregion // Properties
        #region Public Member Funcs

        // Takes advantage of the fact that each field is a reference, no deep copy is needed.
        // This initializer MUST COPY every fields meaning EVERY SERIALIZED PARAMETERS.
        public void Initialize(PoolableComposedVfx poolableComposedVfx)
        {
            m_VfxPoolElementPrefab = poolableComposedVfx.VfxPoolElementPrefab;
            m_VfxFadeTimeRatio = poolableComposedVfx.VfxFadeTimeRatio;
        }
        public bool HasMandatoryData()
        {
            return m_VfxPoolElementPrefab != null;
        }
        public bool IsRunning()
        {
            // The bool test on m_Vfx is Unity's object check, false for a destroyed effect as well
            // as for null, so this is false before Attach and after a return to the pool.
            return (m_Vfx && m_Vfx.IsRunning());
        }
        public bool CanLoop()
        {
            return m_Vfx && m_Vfx.CanLoop;
        }
        public void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor)
        {
            if (m_VfxPoolElement == null)
            {
                m_VfxPoolElement = MightyPoolManager.GetFreeElement<PoolElement>(m_VfxPoolElementPrefab, null);
                m_Vfx = m_VfxPoolElement.GetComponent<ComposedVfx>();
                // The completion delegate is set on the fresh element before the watcher is added
                // and before the effect is attached.
                m_Vfx.SetCompletionDelegate(OnCompleted);

                // Registers OnReturnToPool once for each element fetched, so the wrapper drops its
                // references however the element returns.
                this.WatchReturnToPool(OnReturnToPool);
            }

            // Attach
            m_Vfx.Attach(attachmentTransform, attachmentWorldBounds, attachmentOffsetFactor);
        }
        public void Detach()
        {
            m_Vfx.Detach();
        }
        /// <summary>
        /// False once OnReturnToPool has cleared the effect, which lets the chain skip entries that
        /// hold nothing.
        /// </summary>
        public bool CanBeDetached()
        {
            return m_Vfx != null;
        }
        private void ReturnToPool()
        {
            // With no element held, this is a no-op.
            if (m_VfxPoolElement == null)
            {
                return;
            }

            // Reset callbacks
            m_CompletionCallback = null;
            m_CompletionTimerCallback = null;

            m_Vfx.ResetVFX();
            m_Vfx.EndVfx();

            // This must be called at the end since it has a Reset, which may reactivate some VFXs and/or sounds!
            m_VfxPoolElement.ReturnToPool();
        }
        public void WatchReturnToPool(PoolElement.PoolElementCallback callback)
        {
            m_VfxPoolElement.ReturnToPoolWatcher.Add(callback);
        }
        /// <summary>
        /// Clears the callbacks and both references. After any return to the pool, CanBeDetached
        /// and IsRunning are then false, and the next Attach fetches a new element.
        /// </summary>
        private void OnReturnToPool(PoolElement poolElement)
        {
            // Reset callbacks
            m_CompletionCallback = null;
            m_CompletionTimerCallback = null;

            m_Vfx.ResetVFX();
            m_Vfx = null;

            m_VfxPoolElement = null;
        }
        public void SetCompletionCallback(ComposedVFXCompleteFunc completionCallback)
        {
            m_CompletionCallback = completionCallback;
        }
        /// <summary>
        /// The caller's callback sees the effect before ResetVFX and EndVfx run on it.
        /// </summary>
        public void OnCompleted(ComposedVfx completedVfx)
        {
            // Forward
            if (m_CompletionCallback != null)
            {
                m_CompletionCallback(completedVfx);
            }

            // Return to pool upon (internal) completion
            ReturnToPool();
        }
        /// <summary>
        /// Needs an attached effect, since the timer is set on m_Vfx directly.
        /// </summary>
        public void SetCompletionTimer(float completionTimer, ComposedVFXTimedFunc completionTimerCallback)
        {
            m_CompletionTimerCallback = completionTimerCallback;
            m_Vfx.SetTimedDelegate(completionTimer, OnTimerCompleted);
        }
        /// <summary>
        /// Unlike completion, a timer only forwards and keeps the element out of the pool.
        /// </summary>
        public void OnTimerCompleted(ComposedVfx completedVfx)
        {
            // Forward
            if (m_CompletionTimerCallback != null)
            {
                m_CompletionTimerCallback(completedVfx);
                return;
            }
        }
        /// <summary>
        /// Needs an attached effect; the chain calls this only after Attach.
        /// </summary>
        public void SetFadeCallback(ComposedVFXTimedFunc completionTimerCallback)
        {
            m_FadeStartedCallback = completionTimerCallback;
            m_Vfx.SetAbsoluteTimedDelegate(m_VfxFadeTimeRatio, OnFadeStarted);
        }
        public void OnFadeStarted(ComposedVfx completedVfx)
        {
            // Forward
            if (m_FadeStartedCallback != null)
            {
                m_FadeStartedCallback(completedVfx);
            }
        }
        /// <summary>
        /// ActivateVFX, EndVfx and GetGameObject all need an attached effect.
        /// </summary>
        public void ActivateVFX()
        {
            m_Vfx.ActivateVFX();
        }
        public void EndVfx()
        {
            m_Vfx.EndVfx();
        }
        public GameObject GetGameObject()
        {
            return m_Vfx.GetGameObject();
        }
        #endregion // Public Member Funcs
        #region External Member Funcs
        #endregion // External Member Funcs
        #region Private/Protected Member Funcs
        #endregion // Private/Protected Member Funcs

    }
}
