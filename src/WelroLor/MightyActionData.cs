/*
 * Serialized settings for one action: the effect and form to run, animation alias and durations,
 * prepare VFX, snapping, cooldown, and normalized animation frames that gate movement, the next
 * attack and rolling. MightyAction and MightyCharacterAction read these fields, and
 * AnimationCustomDuration can write one back at runtime.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public class MightyActionData : MightyScriptableObject
    {
        public List<ActionEffectTypes> m_actionTypes;
        public ActionEffect m_effect;
        public ActionForm m_form;
        public ActionAnimationAlias m_animationMessage;
        public float m_animationCustomDuration;
        public float m_actionCustomDuration;
        public PrepareVfxData m_prepareActionVFX;
        public bool m_isFollowingTarget;
        public bool m_isShakingCamera;
        public bool m_isCancellingDisabled;
        public bool m_areMovementsAllowed;
        public bool m_isSnappingToTarget;

        /// <summary>
        /// Range limits only the inspector; values set from code are not clamped.
        /// </summary>
        [Range(0, 1)]
        public float m_snapStartNormTime;

        public bool m_isSnappingWithNoTarget;

        [Range(0, 1)]
        public float m_snapNoTargetStartNormTime;

        public float m_customActionDuration;

        [Range(0, 1)]
        public float m_rollLockedNormStart;

        public CooldownType m_cooldownType;
        /// <summary>
        /// Full cooldown: ModifyCooldown clamps the remaining time to it, and 0 makes
        /// GetCooldownProgress return 1.
        /// </summary>
        public float m_cooldownValue;

        public float m_snapDistance = 2f;
        public float m_snapDuration = 0.083f;
        public float m_snapNoTargetDistance = 2f;
        public float m_snapNoTargetDuration = 0.083f;

        /// <summary>
        /// The defaults of 1 here and below put these frames at the end of the animation.
        /// </summary>
        [Range(0, 1)]
        public float m_nextAttackNormFrame = 1f;

        [Range(0, 1)]
        public float m_moveDenialNormFrame = 1f;

        [Range(0, 1)]
        public float m_rollLockedNormEnd = 1f;
    }
}
