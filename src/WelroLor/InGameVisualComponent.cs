/*
 * Drives a character's Animator parameters and material for in-game play: actions, rolls, death
 * and revive, hit blink, rim lighting for buffs and pickups, buff VFX, and an optional blob
 * shadow. Reset (also reached through Initialize) rebinds the animator, collects its
 * SetNormalizedTime and StateCompleteNotifier behaviours and wires them to the character's
 * callbacks. It must run before anything uses those lists. Hit, StartBuff, StopBuff, CollectGold
 * and CollectLoot only set start colors, target colors and damping factors. ManualUpdate then
 * eases the blink alpha and rim color toward their targets each frame. Buff VFX pool elements are
 * tracked per BuffData and returned to the pool when the buff restarts or stops.
 */
#define MIGHTY_KEEP_WARNINGS

namespace WelroLor {
    using Rendavio;
    using System.Collections.Generic;
    using UnityEngine;

    public class InGameVisualComponent : CharacterVisualComponent {
        #region Animator Parameters Names

        /// <summary>
        /// Transform paths searched under the animator transform when a gear slot has no visual
        /// equipment to attach to. Gauntlets and OffHand use the same path, as do Boots and
        /// RightFoot.
        /// </summary>
        private static class BoneNameFromGearSlot {
            public const string Helmet = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Neck/Bip001 Head";
            public const string Shoulder = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Neck";
            public const string Chest = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1";
            public const string Gauntlets = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Neck/Bip001 R Clavicle/Bip001 R UpperArm/Bip001 R Forearm/Bip001 R Hand";
            public const string Pants = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 R Thigh";
            public const string Boots = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 R Thigh/Bip001 R Calf/Bip001 R Foot";
            public const string MainHand = "Bip001/Bip001 Prop1";
            public const string OffHand = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Neck/Bip001 R Clavicle/Bip001 R UpperArm/Bip001 R Forearm/Bip001 R Hand";
            public const string RightFoot = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 R Thigh/Bip001 R Calf/Bip001 R Foot";
            public const string LeftFoot = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 L Thigh/Bip001 L Calf/Bip001 L Foot";
        }

        /// <summary>
        /// GetBoneNameFromExoticAttachSlot indexes this array by (int)ExoticAttachSlot, so each
        /// slot value must have an entry at its integer position.
        /// </summary>
        private static class ExoticBoneName {
            public static readonly string[] BoneNames = new string[] { "", "Root/Trike_Body/Trike_Canon_Arm_01/Trike_Canon_Arm_02/Trike_Canon_Main/Trike_Canon_Head" };
        }

        /// <summary>
        /// Shader property names written with Material.SetColor on m_material.
        /// </summary>
        protected static class MaterialParameters {
            public const string BlinkColor = "_BlinkColor";
            public const string RimColor = "_RimLightColor";
            public const string Alpha = "_Alpha";
        }

        /// <summary>
        /// SetAnimatorBehaviourData matches these against each behaviour's StateName to choose
        /// which callbacks to wire.
        /// </summary>
        private static class StateNames {
            public const string Action = "Action";
            public const string Revive = "Revive";
            public const string Death = "Death";
            public const string Roll = "Roll";
            public const string Spawn = "Spawn";
        }

        private static class InGameCharacterTriggers {
            public const string Action = "Action";
            public const string IsInAction = "IsInAction";
            public const string Roll = "Roll";

            public const string Death = "Die";
            public const string Revive = "Revive";

            public const string ActionType = "ActionType";
            public const string ActionIndex = "ActionIndex";
            public const string ActionDuration = "ActionDuration";
            public const string AnimationDuration = "AnimationDuration";

            public const string MoveSpeed = "MoveSpeed";
            public const string CanMove = "CanMove";
            public const string CanAct = "CanAct";
            public const string CanRoll = "CanRoll";

            public const string MoveCancelAvailableTime = "MoveCancelAvailableTime";
            public const string ActCancelAvailableTime = "ActCancelAvailableTime";
            public const string RollCancelLockedTimeStart = "RollCancelLockedTimeStart";
            public const string RollCancelLockedTimeEnd = "RollCancelLockedTimeEnd";
            public const string IsCancellable = "IsCancellable";
            public const string PrepareAction = "PrepareAction";
        }

        #endregion Animator Parameters Names

        /// <summary>
        /// Empty until Reset fills it from the animator.
        /// </summary>
        private List<SetNormalizedTime> m_behaviours;
        
        private List<StateCompleteNotifier> m_notifiers;

        private BlobShadow m_blobShadow;

        /// <summary>
        /// Shared by all instances and indexed by (int)GameStats. The first constructor to run
        /// builds it.
        /// </summary>
        protected static List<Color> s_buffRimColors = null;

        /// <summary>
        /// Buffs currently shown, in the order they started. After StopBuff, the last entry decides
        /// the rim color.
        /// </summary>
        protected List<BuffData> m_currentBuffs = new List<BuffData>();

        /// <summary>
        /// UpdateBlink fades only the alpha toward 0; the RGB part stays as set.
        /// </summary>
        protected Color m_blinkColor;

        protected float m_blinkDampingFactor = 1f;

        protected Color m_hitBlinkColor = Color.white;

        protected float m_hitBlinkDampingFactor = 0.15f;

        /// <summary>
        /// An alpha of 0 means no rim is showing. StartBuff tests this to choose between fading in
        /// and blending from the current color.
        /// </summary>
        protected Color m_rimColor = new Color(1f, 1f, 1f, 0f);

        /// <summary>
        /// UpdateRim eases m_rimColor toward this value using m_rimDampingFactor.
        /// </summary>
        protected Color m_rimColorTarget = new Color(1f, 1f, 1f, 0f);

        protected float m_rimDampingFactor = 1f;
        
        protected Color m_enemyAttackRimColor = new Color(1f, 0f, 0f, 2f);
        
        protected float m_enemyAttackDampingFactor = 0.2f;
        
        /// <summary>
        /// The pickup rims start at alpha 2 and fade to alpha 0.
        /// </summary>
        protected Color m_collectLootRimColor = new Color(0f, 0.6f, 0.8f, 2f);

        protected Color m_collectGoldRimColor = new Color(1f, 1f, 0f, 2f);

        protected float m_collectDampingFactor = 0.2f;

        /// <summary>
        /// The list for a buff is created once and then cleared and reused on each restart.
        /// </summary>
        Dictionary<BuffData, List<PoolElement>> m_dictionaryBuffVfxPerBuff = new Dictionary<BuffData, List<PoolElement>>();

        #region Ctor

        public InGameVisualComponent(BaseCharacter character) : base(character) {
            m_behaviours = new List<SetNormalizedTime>();
            m_notifiers = new List<StateCompleteNotifier>();

            // The shadow is created only when the character has one and the device does not use
            // planar character shadows. Otherwise m_blobShadow stays null, and every shadow call
            // in this class is skipped.
            if (character.HasShadow && !SingletonMonoBehaviour<MightyDeviceParams>.Instance.CharacterPlanarShadows) {
                CreateBlobShadow((GameCharacter)character, character.gameObject.transform);
            }
            
            // Stats not given a color here keep new Color(), which is transparent black.
            if (s_buffRimColors == null) {
                s_buffRimColors = new List<Color>();
                for (int i = 0; i < (int) GameStats.Count; i++) {
                    s_buffRimColors.Add(new Color());
                }
                s_buffRimColors[(int) GameStats.AttackPower]	= new Color(1f ,0, 0);
                s_buffRimColors[(int) GameStats.CriticalChance]	= new Color(1, 1f, 0);
                s_buffRimColors[(int) GameStats.Reach]			= new Color(1f ,0, 1f);
                s_buffRimColors[(int) GameStats.Defense]		= new Color(0, 0, 1f);
                s_buffRimColors[(int) GameStats.HpRegen]		= new Color(0, 1f, 1f);
            }
        }

        void CreateBlobShadow(GameCharacter character, Transform parent)
        {
            // The shadow is parented 0.2 units below the character's origin. Its feet are first
            // looked up under this transform, then under its first child.
            var shadow = Object.Instantiate(SingletonMonoBehaviour<MightyDataManager>.Instance.BlobShadowPrefab);
            shadow.transform.SetParent(parent);
            shadow.transform.localPosition = new Vector3(0, -0.2f, 0);
            m_blobShadow = shadow.GetComponent<BlobShadow>();

            Transform footLeft = transform.FindChild("Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 L Thigh/Bip001 L Calf/Bip001 L Foot");
            Transform footRight = transform.FindChild("Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 R Thigh/Bip001 R Calf/Bip001 R Foot");
            if (footLeft == null) {
                footLeft = transform.GetChild(0).FindChild("Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 L Thigh/Bip001 L Calf/Bip001 L Foot");
            }
            if (footRight == null) {
                footRight = transform.GetChild(0).FindChild("Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 R Thigh/Bip001 R Calf/Bip001 R Foot");
            }
            m_blobShadow.SetFeet(footLeft, footRight);
        }
        #endregion Ctor

        #region Public

        public void Initialize()
        {
            Reset();
        }

        public virtual void Reset() {
			// The animator is rebound before its behaviours are read, and both lists are cleared
			// before being refilled, so calling Reset again does not duplicate entries.
			m_animator.Rebind();
			m_behaviours.Clear();
            var behaviours = m_animator.GetBehaviours<SetNormalizedTime>();
            for (int i = 0; i < behaviours.Length; i++) {
                m_behaviours.Add(behaviours[i]);
            }

            m_notifiers.Clear();
            var notifiers = m_animator.GetBehaviours<StateCompleteNotifier>();
            for (int i = 0; i < notifiers.Length; i++) {
                m_notifiers.Add(notifiers[i]);
            }

            SetAnimatorBehaviourData((GameCharacter)this.character);

            // Every renderer goes back to the shared material, and an existing shadow is rescaled
            // to the character and shown.
            for (int i = 0; i < m_renderers.Count; i++) {
                m_renderers[i].sharedMaterial = m_material;
            }

            if (m_blobShadow) {
                GameCharacter gameCharacter = (GameCharacter)this.character;
                m_blobShadow.SetScaleFactor(gameCharacter.GetCharacterScale());
                m_blobShadow.SetActive(true);
            }
        }

        /// <summary>
        /// Behaviours whose StateName matches none of the cases are left as they are. Spawn and
        /// Revive get a null update function.
        /// </summary>
        public void SetAnimatorBehaviourData(ICharacterAnimatorCallbacks animatorCallbacks) {
            for (int i = 0; i < m_behaviours.Count; i++) {
                SetNormalizedTime behaviour = m_behaviours[i];
                switch (behaviour.StateName) {
                    case StateNames.Action:
                    case StateNames.Roll:
                        behaviour.UpdateFunction = animatorCallbacks.ActionUpdateFunction;
                        behaviour.AnimLengthFunction = animatorCallbacks.AnimLengthFunction;
                        break;

                    case StateNames.Spawn:
                    case StateNames.Revive:
                        behaviour.UpdateFunction = null;
                        break;
                }
            }

            for (int i = 0; i < m_notifiers.Count; i++) {
                StateCompleteNotifier notifier = m_notifiers[i];
                switch (notifier.StateName) {
                    case StateNames.Death:
                        notifier.StateCompleteFct = animatorCallbacks.DeathCompleteFunction;
                        break;

                    case StateNames.Revive:
                        notifier.StateCompleteFct = animatorCallbacks.ReviveCompleteFunction;
                        break;

                    case StateNames.Spawn:
                        notifier.StateCompleteFct = animatorCallbacks.SpawnCompleteFunction;
                        break;

                    case StateNames.Action:
                    case StateNames.Roll:
                        notifier.StateCompleteFct = animatorCallbacks.ActionCompleteFunction;
                        break;
                }
            }
        }

        /// <summary>
        /// Must be called every frame for the blink and rim fades to progress.
        /// </summary>
        public virtual void ManualUpdate() {
            UpdateBlink();
            UpdateRim();
        }

        public void LateUpdate()
        {
            if (m_blobShadow)
            {
                m_blobShadow.ManualLateUpdate();
            }
        }

        public void Move(float speed) {
            m_animator.SetFloat(InGameCharacterTriggers.MoveSpeed, speed);
        }

        /// <summary>
        /// These read Animator bool parameters. ResetAction sets CanAct to true directly.
        /// </summary>
        public bool CanCancelWithAction() {
            return m_animator.GetBool(InGameCharacterTriggers.CanAct);
        }

        public bool CanCancelWithMove() {
            return m_animator.GetBool(InGameCharacterTriggers.CanMove);
        }

        public bool CanCancelWithRoll() {
            return m_animator.GetBool(InGameCharacterTriggers.CanRoll);
        }

        /// <summary>
        /// animType is split into tens and units. Example: value 23 gives ActionType floor(2.3) = 2
        /// and ActionIndex 23 % 10 = 3.
        /// </summary>
        public void StartAnimation(ActionAnimationAlias animType, bool canBeCanceled = true, float canMoveTime = 1f, float canActTime = 1f, float lockRollTimeStart = 0f, float lockRollTimeEnd = 1f, float actionDuration = 0f, float animationDuration = 0f, bool prepareAction = false) {
            int animationType = (int)Mathf.Floor((int)animType / 10f);
            int animationIndex = (int)animType % 10;
            
            // Action is set as a bool here, while StartRoll fires Roll as a trigger.
            m_animator.SetBool(InGameCharacterTriggers.Action, true);
            m_animator.SetFloat(InGameCharacterTriggers.ActionType, animationType);
            m_animator.SetFloat(InGameCharacterTriggers.ActionIndex, animationIndex);
            m_animator.SetFloat(InGameCharacterTriggers.ActionDuration, actionDuration);
            m_animator.SetFloat(InGameCharacterTriggers.AnimationDuration, animationDuration);

            m_animator.SetFloat(InGameCharacterTriggers.MoveCancelAvailableTime, canMoveTime);
            m_animator.SetFloat(InGameCharacterTriggers.ActCancelAvailableTime, canActTime);
            m_animator.SetFloat(InGameCharacterTriggers.RollCancelLockedTimeStart, lockRollTimeStart);
            m_animator.SetFloat(InGameCharacterTriggers.RollCancelLockedTimeEnd, lockRollTimeEnd);
            m_animator.SetBool(InGameCharacterTriggers.IsCancellable, canBeCanceled);

            m_animator.SetBool(InGameCharacterTriggers.PrepareAction, prepareAction);
        }

        public void ResetAction() {
            m_animator.SetBool(InGameCharacterTriggers.CanAct, true);
        }

        /// <summary>
        /// A roll is always flagged as cancellable, and no action type or index is set for it.
        /// </summary>
        public void StartRoll(float actionDuration = 0f, float canMoveTime = 1f, float canActTime = 1f, float lockRollTimeStart = 0f, float lockRollTimeEnd = 1f) {
            m_animator.SetTrigger(InGameCharacterTriggers.Roll);

            m_animator.SetFloat(InGameCharacterTriggers.ActionDuration, actionDuration);
            m_animator.SetBool(InGameCharacterTriggers.IsCancellable, true);
            m_animator.SetFloat(InGameCharacterTriggers.MoveCancelAvailableTime, canMoveTime);
            m_animator.SetFloat(InGameCharacterTriggers.ActCancelAvailableTime, canActTime);
            m_animator.SetFloat(InGameCharacterTriggers.RollCancelLockedTimeStart, lockRollTimeStart);
            m_animator.SetFloat(InGameCharacterTriggers.RollCancelLockedTimeEnd, lockRollTimeEnd);
        }

        /// <summary>
        /// Pending Action and Revive triggers are reset before Death fires, so a queued one cannot
        /// play after death starts.
        /// </summary>
        public virtual void StartDeath() {
            if (m_blobShadow)
            {
                m_blobShadow.SetActive(false);
            }
            m_animator.ResetTrigger(InGameCharacterTriggers.Action);
			m_animator.ResetTrigger(InGameCharacterTriggers.Revive);
            m_animator.SetTrigger(InGameCharacterTriggers.Death);
		}

        /// <summary>
        /// Turns the shadow back on before firing the Revive trigger.
        /// </summary>
        public void StartRevive() {
            if (m_blobShadow)
            {
                m_blobShadow.SetActive(true);
            }
            m_animator.SetTrigger(InGameCharacterTriggers.Revive);
        }

        public void DisableCurrentNotifiers() {
            for (int i = 0; i < m_notifiers.Count; i++) {
                m_notifiers[i].Disable();
            }
        }

        /// <summary>
        /// Starts the blink at Color.white, whose alpha is 1. UpdateBlink then fades that alpha
        /// with factor 0.15.
        /// </summary>
        public void Hit() {
            m_blinkColor = m_hitBlinkColor;
            m_blinkDampingFactor = m_hitBlinkDampingFactor;
            m_material.SetColor(MaterialParameters.BlinkColor, m_blinkColor);
        }

        /// <summary>
        /// The rim color comes from the index of the buff's first set stat effect. When no rim is
        /// showing, the rim starts from the target's RGB at alpha 0, so it fades in without
        /// blending colors; otherwise it starts from the current color. Example: an AttackPower
        /// buff with no rim goes from (1,0,0,0) toward (1,0,0,10). The buff is added to
        /// m_currentBuffs once, and an index past the color list only logs a warning.
        /// </summary>
        public void StartBuff(BuffData buff) {
            Color previousBuffColor = m_rimColor;
            int buffIndex = GetBuffRimColorIndex(buff);
            if(s_buffRimColors.Count > buffIndex) {
                Color targetColor = s_buffRimColors[buffIndex];
                m_rimColor = previousBuffColor.a == 0 ? new Color(targetColor.r,targetColor.g,targetColor.b,0) : previousBuffColor;
                m_rimColorTarget = new Color(targetColor.r,targetColor.g,targetColor.b,10);
                m_rimDampingFactor = 0.2f;
                if (!m_currentBuffs.Contains(buff)) {
                    m_currentBuffs.Add(buff);
                }
            } else {
                global::Debug.LogWarning("Missing RimLight color for Buff " + ((GameStats)buffIndex).ToString());
            }

            // When this buff already has VFX, its elements go back to the pool and its list is
            // reused before new ones are spawned. A null prefab throws after any earlier elements
            // in the array have already been spawned and added to the list.
            if(null != buff.BuffVfxArray) {
                List<PoolElement> listOfPoolElements = null;
                if(m_dictionaryBuffVfxPerBuff.ContainsKey(buff)) {
                    listOfPoolElements = m_dictionaryBuffVfxPerBuff[buff];
                    StopBuffVfx(buff);
                } else {
                    listOfPoolElements = new List<PoolElement>();
                    m_dictionaryBuffVfxPerBuff.Add(buff, listOfPoolElements);
                }

                foreach(BuffVfxData buffVfx in buff.BuffVfxArray) {
                    if(null == buffVfx.VfxPrefab) {
                        throw new System.ArgumentNullException("VfxPrefab", "invalid BuffVfxData");
                    }
                    
                    PoolElement poolElement = MightyPoolManager.GetFreeElement<PoolElement>(buffVfx.VfxPrefab);
                    listOfPoolElements.Add(poolElement);
                    VfxComponentBase vfxComponentBase = poolElement.GetComponent<VfxComponentBase>();
                    Transform t = vfxComponentBase.GetGameObject().transform;
                    Vector3 deltaPos = Vector3.zero;
                    // A VFX with no slot is parented to this transform. Its offset is the
                    // collider's size plus its center relative to this transform, scaled per axis
                    // by BBoxOffsetRatio. Example: size (1,2,1), relative center (0,1,0) and ratio
                    // (0,0.5,0) give (1,3,1) scaled to (0,1.5,0).
                    if(GearSlot.None == buffVfx.AttachedSlot && ExoticAttachSlot.None == buffVfx.ExoticAttachedSlot) {
                        Vector3 boxPosSize = Vector3.zero;
                        if(null != character) {
                            Collider c = character.GetComponent<Collider>();
                            if(null != c) {
                                Bounds b = c.bounds;
                                // This adds bounds size to the bounds center taken relative to
                                // this transform, then uses the result as part of a local offset.
                                boxPosSize = b.size + (b.center - this.transform.position);
                            }
                        }
                        t.SetParent(this.transform,false);
                        deltaPos = Vector3.Scale(boxPosSize, buffVfx.BBoxOffsetRatio);
                    } else {
                        // AttachedSlot takes precedence over ExoticAttachedSlot. An attached VFX
                        // is also rotated, and deltaPos stays zero.
                        Transform attachTransform = null;
                        if(GearSlot.None != buffVfx.AttachedSlot) {
                            attachTransform = GetAttachTransform(buffVfx.AttachedSlot);
                        } else if(ExoticAttachSlot.None != buffVfx.ExoticAttachedSlot) {
                            attachTransform = GetAttachTransform(buffVfx.ExoticAttachedSlot);
                        }
                        t.SetParent(attachTransform,false);
                        t.Rotate(buffVfx.AttachedSlotRotation);
                    }
                    
                    // The prefab's world position is used as the local position, plus any bounds
                    // offset.
                    t.localPosition = buffVfx.VfxPrefab.transform.position + deltaPos;
                        
                    vfxComponentBase.ActivateVFX();
                }
            }
        }

        /// <summary>
        /// The pool elements are returned and the list is cleared, but the buff stays as a key. The
        /// dictionary indexer throws if the buff has no entry, so callers check first.
        /// </summary>
        void StopBuffVfx(BuffData buff)  {
            foreach(PoolElement element in m_dictionaryBuffVfxPerBuff[buff]) {
                element.ReturnToPool();
            }
            m_dictionaryBuffVfxPerBuff[buff].Clear();
        }

        /// <summary>
        /// If other buffs remain, the rim jumps at once to the last remaining buff's color at alpha
        /// 10, with no fade. If none remain, the current color fades to alpha 0 with factor 0.2.
        /// </summary>
        public void StopBuff(BuffData buff) {
            m_currentBuffs.Remove(buff);
            int count = m_currentBuffs.Count;
            if(count > 0) {
                BuffData b = m_currentBuffs[count-1];
                Color c = s_buffRimColors[GetBuffRimColorIndex(b)];
                Color target = new Color(c.r,c.g,c.b,10);
                m_rimColor = target;
                m_rimColorTarget = target;
                m_material.SetColor(MaterialParameters.RimColor, m_rimColor);
            } else {
                m_rimColorTarget = new Color(m_rimColor.r,m_rimColor.g,m_rimColor.b,0f);
                m_rimDampingFactor = 0.2f;
            }

            if(m_dictionaryBuffVfxPerBuff.ContainsKey(buff)) {
                StopBuffVfx(buff);
            }
        }

        /// <summary>
        /// Only shown while no buff is active, so a buff rim is never overridden. The rim starts at
        /// full color and fades to alpha 0.
        /// </summary>
        public void CollectGold() {
            if (m_currentBuffs.Count == 0) {
                m_rimColor = m_collectGoldRimColor;
                m_rimColorTarget = m_collectGoldRimColor;
                m_rimColorTarget.a = 0f;
                m_rimDampingFactor = m_collectDampingFactor;
                m_material.SetColor(MaterialParameters.RimColor, m_rimColor);
            }
        }

        public void CollectLoot() {
            if (m_currentBuffs.Count == 0) {
                m_rimColor = m_collectLootRimColor;
                m_rimColorTarget = m_collectLootRimColor;
                m_rimColorTarget.a = 0f;
                m_rimDampingFactor = m_collectDampingFactor;
                m_material.SetColor(MaterialParameters.RimColor, m_rimColor);
            }
        }

        /// <summary>
        /// Skipped once the alpha reaches 0, so the material is no longer written.
        /// </summary>
        void UpdateBlink() {
            if (m_blinkColor.a > 0) {
                m_blinkColor.a = ExtendedMath.Damping(m_blinkColor.a, 0, TimeManager.GameDeltaTime, m_blinkDampingFactor); ;
                m_material.SetColor(MaterialParameters.BlinkColor, m_blinkColor);
            }
        }

        void UpdateRim() {
            // Stops once the squared RGBA distance is 0.001 or less. Example: with only the alpha
            // 0.03 away, 0.0009 ends the fade.
            if (((Vector4)m_rimColor - (Vector4)m_rimColorTarget).sqrMagnitude > 0.001f) {
                m_rimColor = ExtendedMath.Damping((Vector4)m_rimColor, (Vector4)m_rimColorTarget, TimeManager.GameDeltaTime, m_rimDampingFactor); ;
                m_material.SetColor(MaterialParameters.RimColor, m_rimColor);
            }
        }

        /// <summary>
        /// None returns the animator root. An attachment slot with equipped visual gear uses that
        /// object's transform. Otherwise the bone path is searched under the animator, which
        /// returns null when no child matches.
        /// </summary>
        public Transform GetAttachTransform(GearSlot slot) {
            if(GearSlot.None == slot) {
                return this.m_animator.transform;
            }
            
            Transform attachTransform = null;
            if(GearSystemData.IsAttachmentSlot(slot) 
                && VisualEquipment.ContainsKey(slot) 
                && null != VisualEquipment[slot]) {
                attachTransform = VisualEquipment[slot].transform;
            } else {
                attachTransform = this.m_animator.transform.FindChild( GetBoneNameFromGearSlot(slot) );
            }
            return attachTransform;
        }
        
        public Transform GetAttachTransform(ExoticAttachSlot slot) {
            if(ExoticAttachSlot.None == slot) {
                return this.m_animator.transform;
            }
            
            Transform attachTransform = null;
            attachTransform = attachTransform = this.m_animator.transform.FindChild(GetBoneNameFromExoticAttachSlot(slot));
            return attachTransform;
        }

        /// <summary>
        /// Covers eight gear slots. Any other slot logs a warning.
        /// </summary>
        public static string GetBoneNameFromGearSlot(GearSlot gearSlot) {
            switch (gearSlot) {
                case GearSlot.Helmet:
                    return BoneNameFromGearSlot.Helmet;
                case GearSlot.Shoulder:
                    return BoneNameFromGearSlot.Shoulder;
                case GearSlot.Chest:
                    return BoneNameFromGearSlot.Chest;
                case GearSlot.Gauntlets:
                    return BoneNameFromGearSlot.Gauntlets;
                case GearSlot.Pants:
                    return BoneNameFromGearSlot.Pants;
                case GearSlot.Boots:
                    return BoneNameFromGearSlot.Boots;
				case GearSlot.MainHand:
                    return BoneNameFromGearSlot.MainHand;
                case GearSlot.OffHand:
                    return BoneNameFromGearSlot.OffHand;
                default:
                    global::Debug.LogWarning("Can't find a bone name from this gearSlot " + gearSlot.ToString());
                    return string.Empty;
            }
        }
        public static string GetBoneNameFromExoticAttachSlot(ExoticAttachSlot exoticAttachSlot) {
            return ExoticBoneName.BoneNames[(int)exoticAttachSlot];
        }

        /// <summary>
        /// Gives the index of the first set stat effect, which StartBuff and StopBuff use as a
        /// GameStats index into s_buffRimColors, or int.MaxValue when none is set. Example: effects
        /// [unset, set, set] give 1. StartBuff checks the index against the list count; StopBuff
        /// indexes with it directly.
        /// </summary>
        public static int GetBuffRimColorIndex(BuffData buff) {
            int index = int.MaxValue;
            BuffStatEffectData[] effectsData = buff.BuffEffectsData.BuffStatEffects;

            for (int j = 0; j < effectsData.Length; j++) {
                if (effectsData[j].IsSet()) {
                    index = j;
                    break;
                }
            }

            return index;
        }
        #endregion Public
    }
}
