/*
 * Runtime counterpart of a MightyActionData asset. It builds the form and effect logic, attaches
 * the effect and prepare VFX and the sound component on Initialize, and tracks a cooldown that
 * callers can shorten or lengthen. Initialize must run before StartAction, which otherwise throws.
 * StartAction restarts the cooldown and either starts the form at once or leaves that to
 * OnNormalizedTimeUpdate. That method activates the form when the normalized animation time passes
 * the activation stamp, forwards updates to the effect logic, and starts and ends VFX and sound at
 * their stamps. The prepare phase and its decal are driven by the OnPrepareAction methods.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    public class MightyAction
    {
        protected ActionEffectLogic m_effectLogic;
        protected ActionFormLogic m_formLogic;
        protected MightyActionData m_data;

        /// <summary>
        /// Set by Initialize; StartAction throws without it.
        /// </summary>
        private bool _Initialized = false;
        /// <summary>
        /// Whether the form has started during the current run; StartAction resets it.
        /// </summary>
        private bool m_effectActivated;

        /// <summary>
        /// Written by each AttachVfx call, so after Initialize it holds the instance from the last
        /// call that found a VFX object.
        /// </summary>
        private GameObject m_vfxInstance;
        private VfxComponentBase m_vfxComponent;
        private VfxComponentBase m_prepareVfxComponent;
        /// <summary>
        /// Set only when AttachVfx instantiates; VfxUpdate uses it to place effect VFX that are not
        /// attached.
        /// </summary>
        private Transform m_vfxAttachTransform;
        /// <summary>
        /// m_vfxStarted and m_vfxStopped make the effect VFX start and end at most once per run.
        /// </summary>
        private bool m_vfxStarted;
        private bool m_vfxStopped;

        private AudioComponent m_sfxComponent;
        private bool m_sfxStarted;

        protected OnActionCooldownProgressChanged m_OnActionCooldownProgressChanged;
        /// <summary>
        /// Remaining cooldown, kept between 0 and m_data.m_cooldownValue by ModifyCooldown.
        /// </summary>
        protected float m_Cooldown = 0;


        /// <summary>
        /// Only builds the form and effect logic; pools, VFX and sound wait for Initialize.
        /// </summary>
        public MightyAction(MightyActionData data)
        {
            m_data = data;
            m_formLogic = data.m_form.CreateActionFormLogic();
            m_effectLogic = data.m_effect.CreateActionEffectLogic();
        }

        public ActionEffect ActionEffect
        {
            get { return m_data.m_effect; }
        }
        public ActionEffectLogic ActionEffectLogic
        {
            get { return m_effectLogic; }
        }
        public float AnimationCustomDuration {
            get { return m_data.m_animationCustomDuration; }
            // The setter writes into the data object itself, so every holder of that same
            // MightyActionData sees the new duration.
            set { m_data.m_animationCustomDuration = value; }
        }
        public float ActionCustomDuration {
            get { return m_data.m_actionCustomDuration; }
        }
        public float TargetingDistance {
            get { return m_data.m_form.TargetingDistance; }
        }
        public bool SnapToTarget {
            get { return m_data.m_isSnappingToTarget; }
        }
        public bool SnapWithNoTarget {
            get { return m_data.m_isSnappingWithNoTarget; }
        }
        public float SnapDistance {
            get { return m_data.m_snapDistance; }
        }
        public float SnapDuration {
            get { return m_data.m_snapDuration; }
        }
        public float SnapStartNormTime {
            get { return m_data.m_snapStartNormTime; }
        }
        public float SnapNoTargetDistance {
            get { return m_data.m_snapNoTargetDistance; }
        }
        public float SnapNoTargetDuration {
            get { return m_data.m_snapNoTargetDuration; }
        }
        public float SnapNoTargetStartNormTime {
            get { return m_data.m_snapNoTargetStartNormTime; }
        }
        public List<ActionEffectTypes> ActionEffectTypes {
            get { return m_data.m_actionTypes; }
        }
        public bool AreMovementsAllowed {
            get { return m_data.m_areMovementsAllowed; }
        }

        public virtual void Initialize(IMightyActionSource source, OnActionCooldownProgressChanged onActionCooldownProgressChanged = null)
        {
            _Initialized = true;
            m_formLogic.CreateSpawnedPrefabPools();
            m_effectLogic.Initialize(source);

            // The effect VFX is attached before the prepare VFX, and both calls write the shared
            // m_vfxInstance.
            m_vfxComponent = AttachVfx(m_data.m_effect.m_effectVfx, source);
            m_prepareVfxComponent = AttachVfx(m_data.m_prepareActionVFX, source);

            // An audio component is fetched only when the effect has a sound, so VfxUpdate plays
            // nothing otherwise.
            if(ActionEffect.m_effectSound != null) {
                m_sfxComponent = source.GetAudioComponent();
            }

            // May be null; StartCooldown and ModifyCooldown check it before calling.
            m_OnActionCooldownProgressChanged = onActionCooldownProgressChanged;
        }

        /// <summary>
        /// Finds or creates the VFX instance under attachmentTransform, which defaults to the
        /// source's transform, and returns its VfxComponentBase. Returns null with no data or no
        /// VFX object, and throws when the instance root lacks that component.
        /// </summary>
        protected virtual VfxComponentBase AttachVfx(ActionVfxData vfxData, IMightyActionSource source, Transform attachmentTransform = null)
        {
            if (vfxData == null || vfxData.m_fxObject == null) { return null; }

            if (attachmentTransform == null) {
                attachmentTransform = source.GetTransform();
            }

            GameObject vfxObject = vfxData.m_fxObject;
            // A direct child with the prefab's name is reused instead of instantiating another.
            Transform vfxTransform = attachmentTransform.Find(vfxObject.name);
            if (vfxTransform == null)
            {
                m_vfxInstance = Object.Instantiate(vfxObject);
                // Renaming to the prefab name lets the Find above match this instance later,
                // instead of Unity's "(Clone)" name.
                m_vfxInstance.name = vfxObject.name;
                vfxTransform = m_vfxInstance.transform;

                m_vfxAttachTransform = attachmentTransform;

                // specific case when the vfx is not attached to any bones, so we attach it to the outside of the prefab
                if (!vfxData.m_isAttached) {
                    attachmentTransform = source.GetTransform().parent;
                }

                // With worldPositionStays false, the prefab's local position, rotation and scale
                // are kept relative to the new parent.
                vfxTransform.SetParent(attachmentTransform, false);
            }
            else
            {
                m_vfxInstance = vfxTransform.gameObject;
            }

            VfxComponentBase vfx = m_vfxInstance.GetComponent<VfxComponentBase>();
            if (vfx == null) { throw new System.Exception("no VfxComponentBase"); }

            return vfx;
        }

        public virtual void StartAction(IMightyActionSource source, out bool isFollowingTarget, bool prepareAction = false)
        {
            if (!_Initialized) { throw new System.Exception("not initialized!"); }

            isFollowingTarget = m_data.m_isFollowingTarget;

            m_vfxStarted = false;
            m_vfxStopped = false;
            m_sfxStarted = false;

            m_effectActivated = false;

            // The cooldown starts when the action starts, not when its effect activates.
            StartCooldown();

            // Without a time stamp the decal is removed and the form starts at once; otherwise
            // EffectUpdate does the same later.
            if(!m_data.m_effect.m_hasTimeStampActivation)
            {
                m_effectActivated = true;
                m_formLogic.StopDecal();
                m_formLogic.StartForm(source, m_effectLogic);
            }
        }

        protected void StartActionVfx() {
            if (m_vfxComponent != null) m_vfxComponent.ActivateVFX();
        }

        /// <summary>
        /// Resets only the form and effect logic; the cooldown and the VFX and sound flags are left
        /// as they are.
        /// </summary>
        public void ResetAction(IMightyActionSource source)
        {
            m_formLogic.Reset();
            m_effectLogic.Reset();
        }

        public void OnPrepareActionStart(IMightyActionSource src, float animDuration)
        {
            // The null check comes first, so m_prepareActionVFX is read only when a prepare VFX
            // was attached.
            if (m_prepareVfxComponent != null && m_data.m_prepareActionVFX.m_startDuringAnim == PrepareVfxType.Start)
                m_prepareVfxComponent.ActivateVFX();

            float decalDur = 0f;
            // Example: animDuration 0.5, stamp 0.4 and custom duration 1.5 give a decal of 0.5 +
            // 0.6 = 1.1.
            if (m_data.m_effect.m_hasTimeStampActivation)
                decalDur = m_data.m_effect.m_activationTimeStamp * m_data.m_animationCustomDuration;


            m_formLogic.StartDecal(src, animDuration + decalDur);
        }
        public void OnPrepareActionLoop(IMightyActionSource src)
        {
            if (m_prepareVfxComponent != null && m_data.m_prepareActionVFX.m_startDuringAnim == PrepareVfxType.Loop)
                m_prepareVfxComponent.ActivateVFX();
        }
        /// <summary>
        /// Ends the prepare VFX whichever mode started it.
        /// </summary>
        public void OnPrepareActionEnd(IMightyActionSource src) {
            if(m_prepareVfxComponent != null) {
                m_prepareVfxComponent.EndVfx();
            }
        }

        public void OnNormalizedTimeUpdate(float normalizedTime, IMightyActionSource source)
        {
            // EffectUpdate runs first, so the frame that crosses the activation stamp also updates
            // the newly started effect logic.
            EffectUpdate(normalizedTime, source);
            if (m_effectActivated)
            {
                m_effectLogic.OnNormalizedTimeUpdate(normalizedTime, source);
            }
            VfxUpdate(normalizedTime);
        }

        private void EffectUpdate(float normalizedTime, IMightyActionSource source)
        {
            if (m_data.m_effect.m_hasTimeStampActivation && !m_effectActivated) 
            {
                // Strict comparison: with a stamp of 0, activation waits for the first update
                // whose normalized time is above 0.
                if (m_data.m_effect.m_activationTimeStamp < normalizedTime) 
                {
                    m_effectActivated = true;
                    m_formLogic.StopDecal();
                    m_formLogic.StartForm(source, m_effectLogic);
                }
            }
        }
         
        private void VfxUpdate(float normalizedTime)
        {
            EffectVfxData vfx = m_data.m_effect.m_effectVfx;
            if (vfx.m_fxObject != null)
            {
                // Start and end sit in an if/else, so the VFX cannot start and end in the same
                // update; the end also needs an end stamp later than the start stamp.
                if (!m_vfxStarted && vfx.m_startTimeStamp <= normalizedTime)
                {
                    if (!m_data.m_effect.m_effectVfx.m_isAttached)
                    {
                        GameObject go = m_vfxComponent.GetGameObject();
                        // Detached VFX are placed once, at start, at the attach transform plus the
                        // slot offset, then rotated by the slot rotation on top of that
                        // transform's rotation.
                        go.transform.position = m_vfxAttachTransform.position + m_data.m_effect.m_effectVfx.m_attachedSlotOffset;
                        go.transform.rotation = m_vfxAttachTransform.rotation;
                        go.transform.Rotate(m_data.m_effect.m_effectVfx.m_attachedSlotRotation);
                    }
                    m_vfxComponent.ActivateVFX();
                    m_vfxStarted = true;
                }
                else if (vfx.m_endTimeStamp > vfx.m_startTimeStamp && !m_vfxStopped && vfx.m_endTimeStamp <= normalizedTime)
                {
                    m_vfxComponent.EndVfx();
                    m_vfxStopped = true;
                }

                if (vfx.m_cameraOriented)
                {
                    Transform vfxTransform = m_vfxComponent.GetGameObject().transform;
                    // Keeps only the main camera's yaw, so the VFX faces it horizontally on every
                    // update.
                    vfxTransform.rotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);
                }
            }

            // Sound follows the VFX start stamp and plays once per run, even when there is no VFX
            // object.
            if(!m_sfxStarted && m_sfxComponent != null && vfx.m_startTimeStamp <= normalizedTime) {
                m_sfxStarted = true;
                m_sfxComponent.Play(this.ActionEffect.m_effectSound);
            }
        }

        public CooldownType ActionCooldownType { get { return m_data.m_cooldownType; } }
        /// <summary>
        /// Sets the full cooldown and notifies, whatever the cooldown type.
        /// </summary>
        public virtual void StartCooldown() {
            m_Cooldown = m_data.m_cooldownValue;
            if (m_OnActionCooldownProgressChanged != null) {
                m_OnActionCooldownProgressChanged();
            }
        }
        public void ResetCooldown() {
            // Subtracting the full value clamps the remaining time to 0, making the action ready.
            DecreaseCooldown(m_data.m_cooldownValue);
        }
        public virtual bool DecreaseCooldown(float value) {
            return ModifyCooldown(value, false);
        }
        public virtual bool ModifyCooldown(float value, bool isValueRelative) {
            
            if (isValueRelative) {
                // Relative values are fractions of the full cooldown. Example: full 10, remaining
                // 6, value 0.25 takes off 2.5, leaving 3.5.
                value = m_data.m_cooldownValue * value;
            }

            // Negative values lengthen the cooldown but never past full. Example: full 4,
            // remaining 1, relative -1 gives 1 + 4 = 5, clamped to 4.
            m_Cooldown = Mathf.Min(m_data.m_cooldownValue, Mathf.Max(0, m_Cooldown - value));

            if(m_OnActionCooldownProgressChanged != null) {
                m_OnActionCooldownProgressChanged();
            }

            // True when the action is ready after the change.
            return !IsInCooldown();
        }
        public bool IsInCooldown() {
            // CooldownType.None never counts as cooling down, whatever m_Cooldown holds.
            return m_data.m_cooldownType != CooldownType.None && m_Cooldown > 0;
        }
        /// <summary>
        /// Goes from 0 just after the cooldown starts to 1 when it is ready. Returns 1 for
        /// no cooldown type or a zero cooldown, which also avoids a division by zero.
        /// </summary>
        public float GetCooldownProgress() {
            if(m_data.m_cooldownType == CooldownType.None || m_data.m_cooldownValue == 0) {
                return 1.0f;
            }

            // Example: full 10 with 2.5 left gives 0.75.
            return 1.0f - m_Cooldown / m_data.m_cooldownValue;

        }


        public void SetActionTrackingMarkers(MightyActionTrackingMarkers actionTrackingMarkers) {
            m_effectLogic.SetActionTrackingMarkers(actionTrackingMarkers);
        }

    }
}
