/*
 * Specialises MightyAction for a GameCharacter source. Initialize also registers the action's
 * cooldown with the character. StartAction starts the roll or animation chosen by the data's
 * animation alias. AttachVfx can hang VFX on a gear or exotic slot of the character's visual
 * component.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public class MightyCharacterAction : MightyAction
    {
        public MightyCharacterAction(MightyActionData data)
            : base(data)
        {
            m_data = data;
        }

        public ActionAnimationAlias AnimationName { get { return m_data.m_animationMessage; } }

        public override void Initialize(IMightyActionSource source, OnActionCooldownProgressChanged onActionCooldownProgressChanged = null)
        {
            // The source must be a GameCharacter; with as, anything else becomes null and the
            // calls below fail on it.
            GameCharacter gc = source as GameCharacter;
            base.Initialize(gc, onActionCooldownProgressChanged);
            // Registered after base.Initialize, so the character receives a fully initialized
            // action.
            gc.RegisterActionCooldown(this);
        }

        public override void StartAction(IMightyActionSource source, out bool isFollowingTarget, bool prepareAction = false)
        {
            GameCharacter gc = source as GameCharacter;

            // prepareAction goes to StartAnimation below rather than to the base call.
            base.StartAction(source, out isFollowingTarget);

            switch(m_data.m_animationMessage) {
                // Rolls use their own entry point, which takes only the animation duration and the
                // frame markers.
                case ActionAnimationAlias.Roll:
                    gc.VisualComponent.StartRoll(
                        m_data.m_animationCustomDuration,
                        m_data.m_moveDenialNormFrame,
                        m_data.m_nextAttackNormFrame,
                        m_data.m_rollLockedNormStart,
                        m_data.m_rollLockedNormEnd
                    );
                    break;

                // With no animation, the action VFX is started directly here.
                case ActionAnimationAlias.NoAnimation:
                    StartActionVfx();
                    break;

                default:
                    // Cancelling is allowed unless m_isCancellingDisabled is set.
                    gc.VisualComponent.StartAnimation(
                        m_data.m_animationMessage,
                        !m_data.m_isCancellingDisabled,
                        m_data.m_moveDenialNormFrame,
                        m_data.m_nextAttackNormFrame,
                        m_data.m_rollLockedNormStart,
                        m_data.m_rollLockedNormEnd,
                        m_data.m_actionCustomDuration,
                        m_data.m_animationCustomDuration,
                        prepareAction
                    );
                    break;
            }
        }


        protected override VfxComponentBase AttachVfx(ActionVfxData vfxData, IMightyActionSource source, Transform attachmentTransform = null) {
            if(vfxData == null || vfxData.m_fxObject == null) { return null; }

            // The slot is read from the effect VFX settings whatever vfxData is passed, so the
            // prepare VFX goes on the same slot.
            GearSlot gearSlot = m_data.m_effect.m_effectVfx.m_attachedSlot;
            ExoticAttachSlot exoticAttachedSlot = m_data.m_effect.m_effectVfx.m_exoticAttachedSlot;

            if (gearSlot != GearSlot.None || exoticAttachedSlot != ExoticAttachSlot.None)
            {
                GameCharacter gc = (GameCharacter)source;

                Transform gearAttachTransform = null;

                // A gear slot wins over an exotic slot when both are set.
                if (gearSlot != GearSlot.None)
                {
                    gearAttachTransform = gc.VisualComponent.GetAttachTransform(gearSlot);
                }
                else if (exoticAttachedSlot != ExoticAttachSlot.None)
                {
                    gearAttachTransform = gc.VisualComponent.GetAttachTransform(exoticAttachedSlot);
                }

                // If the slot transform comes back null, the base falls back to the source's
                // transform.
                VfxComponentBase vfx = base.AttachVfx(vfxData, source, gearAttachTransform);

                // The slot rotation is added on top of the instance's current rotation after
                // attaching.
                vfx.GetGameObject().transform.Rotate(m_data.m_effect.m_effectVfx.m_attachedSlotRotation);

                return vfx;
            }

            return base.AttachVfx(vfxData, source);
        }
    }
}
