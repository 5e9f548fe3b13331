/*
 * Tutorial HUD that fires guided animation triggers, plays a scripted thumb-stick drag under input
 * id -2 from a pointer's screen position, lifts skill buttons above an overlay and makes revives
 * free. While the movement animation runs, the real thumb handler is unregistered from the control
 * manager. This class, which registers itself as a controllable in Start, records the first real
 * press and its latest move. When the animation stops, the handler is registered again, reset and
 * fed that recorded touch, so a finger already down keeps steering.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    [RequireComponent(typeof(Animator))]
    public sealed class MightyTutorialUIManager : MightyUIManager, IControllable
    {
        const string UI_MSG_TUTORIAL_INTRO = "TutorialIntroduction";

        /// <summary>
        /// Hashed once at type load, so each SetTrigger call below skips string hashing.
        /// </summary>
        static int ANIMATOR_MOVEMENT = Animator.StringToHash("Movement");
        static int ANIMATOR_ATTACK = Animator.StringToHash("Attack");
        static int ANIMATOR_SKILL = Animator.StringToHash("Skill");
        static int ANIMATOR_SKILL_FORCED = Animator.StringToHash("SkillForced");
        static int ANIMATOR_DODGE = Animator.StringToHash("Dodge");
        static int ANIMATOR_ABORT = Animator.StringToHash("Abort");

        [Header("UI Elements")]
        [SerializeField]
        Button m_pauseButton;

        [SerializeField]
        ThumbHandler m_thumbHandler;
        [SerializeField]
        RectTransform m_thumbHandlerPointer;
        [SerializeField]
        RectTransform m_tapPointer;
        ParticleSystem m_tapPointerParticles;

        [SerializeField, Header("Core Elements")]
        Text m_revivePriceText;
        /// <summary>
        /// int.MinValue and float.MinValue mean that no press or move is recorded; ResetInputs
        /// restores them.
        /// </summary>
        int m_inputId = int.MinValue;
        Vector2 m_inputPosition_Pressed = Vector2.zero;
        Vector2 m_inputPosition_Moved = Vector2.zero;
        float m_inputTime_Pressed = float.MinValue;
        float m_inputTime_Moved = float.MinValue;

        Animator m_tutorialAnimator;
        SkillButtonGroup m_skillButtonGroup;
        TutorialIntroductionUI m_tutorialIntroductionUI;

        protected override void Awake()
        {
            base.Awake();
            // m_gameUI is set by base.Awake, so the base call must come first.
            m_tutorialIntroductionUI = m_gameUI.GetComponentInChildren<TutorialIntroductionUI>();
            m_tutorialAnimator = GetComponent<Animator>();
            m_tapPointerParticles = m_tapPointer.GetComponent<ParticleSystem>();
        }

        protected override void Start()
        {
            base.Start();
            m_skillButtonGroup = m_gameUI.GetComponentInChildren<SkillButtonGroup>();
            ControlManager.Instance.AddControllable(this);
        }

        #region Revive functions

        public override void StartRevive()
        {
            base.StartRevive();
            // Runs after the base revive screen is entered and overwrites the price label;
            // GetReviveCount below also reports no revives used.
            m_revivePriceText.text = "FREE";
        }

        #endregion // ~Revive Functions

        #region TutorialIntroduction Functions

        public void StartTutorialIntroduction()
        {
            m_tutorialIntroductionUI.ShowIntroduction();
            m_tutorialIntroductionUI.EnableIntroduction();
        }
        #endregion // ~Tutorial Intro

        #region Skill Buttons Tutorial

        public void RefreshSkillButtons()
        {
            // Empty slots are skipped, so only buttons holding a skill are refreshed.
            for(int i = 0; i < m_skillButtonGroup.SkillButtons.Length; ++i)
            {
                if(!m_skillButtonGroup.SkillButtons[i].IsEmpty)
                {
                    m_skillButtonGroup.SkillButtons[i].QuickRefresh();
                }
            }
        }

        public void PositionSkillButtonOverOverlay(int skillIndex)
        {
            //Add a canvas to keep the button scene node on top of the rest, to simulate draw over the bg overlay
            Canvas canvas = m_skillButtonGroup.SkillButtons[skillIndex].gameObject.AddComponent<Canvas>();
            // A nested canvas with overriding sort order 1 draws above its sibling UI, and the
            // raycaster added next lets the button still receive clicks on that canvas.
            // RestoreSkillButtonPosition undoes both.
            canvas.overrideSorting = true;
            canvas.sortingOrder = 1;
            m_skillButtonGroup.SkillButtons[skillIndex].gameObject.AddComponent<GraphicRaycaster>();
        }

        public void RestoreSkillButtonPosition(int skillIndex)
        {
            //Restore the skill button initial parenting by removing the additions from PositionSkillButtonOverOverlay
            GraphicRaycaster raycaster = m_skillButtonGroup.SkillButtons[skillIndex].gameObject.GetComponent<GraphicRaycaster>();
            Destroy(raycaster);
            Canvas canvas = m_skillButtonGroup.SkillButtons[skillIndex].gameObject.GetComponent<Canvas>();
            Destroy(canvas);
        }

        public void SetTapPointerOnSkill(int skillIndex)
        {
            RectTransform skillButtonRectTr = m_skillButtonGroup.SkillButtons[skillIndex].transform as RectTransform;
            m_tapPointer.position = skillButtonRectTr.position;
        }

        public void UpdateTapPointerAnimation()
        {
            // Advances the particle system's time by hand from TimeManager.GUIDeltaTime instead of
            // its own clock, so it must be called every frame the pointer should animate.
            m_tapPointerParticles.time += TimeManager.GUIDeltaTime;
        }

        #endregion

        #region Returns

        public void StartMovementTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_MOVEMENT);
            // Besides the animation, takes the real thumb handler out of the control manager until
            // StopMovementTutorialAnimation puts it back.
            PreventThumbHandlerControl();
        }

        public void StartAttackTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_ATTACK);
        }

        public void StartSkillTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_SKILL);
        }

        public void StartSkillForcedTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_SKILL_FORCED);
        }

        public void StartDodgeTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_DODGE);
        }

        public void StopMovementTutorialAnimation()
        {
            // Order matters: abort the animation, register the handler, clear it, then replay the
            // recorded press and last move. For example, a press at (100,200) moved to (140,200)
            // reaches the handler as a press at (100,200) followed by a move to (140,200).
            StopTutorialAnimation();
            RestoreThumbHandlerControl();
            m_thumbHandler.ResetInputs();
            if (m_inputId != int.MinValue)
            {
                m_thumbHandler.NotifyInputPressed(m_inputId, m_inputPosition_Pressed, m_inputTime_Pressed);
                // Stays float.MinValue until a move arrives for the recorded id, so a press with
                // no move replays the press alone.
                if (m_inputTime_Moved != float.MinValue)
                {
                    m_thumbHandler.NotifyInputMoved(m_inputId, m_inputPosition_Moved, m_inputTime_Moved);
                }
            }
        }

        public void StopTutorialAnimation()
        {
            m_tutorialAnimator.SetTrigger(ANIMATOR_ABORT);
        }

        public void StartMoveThumbHandler()
        {
            m_thumbHandler.ResetInputs();
            // The scripted drag uses the same id -2 for press, move and release, so the handler
            // treats them as one gesture; times come from the real-time clock.
            m_thumbHandler.NotifyInputPressed(-2, GetThumbHandlerPointerScreenPosition(), Time.realtimeSinceStartup);
        }

        public void MoveThumbHandler()
        {
            m_thumbHandler.NotifyInputMoved(-2, GetThumbHandlerPointerScreenPosition(), Time.realtimeSinceStartup);
        }

        public void StopMoveThumbHandler()
        {
            m_thumbHandler.NotifyInputReleased(-2, GetThumbHandlerPointerScreenPosition(), Time.realtimeSinceStartup);
        }

        Vector2 GetThumbHandlerPointerScreenPosition()
        {
            // Looks up the child camera on every call and projects the pointer's world position to
            // screen pixels.
            return RectTransformUtility.WorldToScreenPoint(GetComponentInChildren<Camera>(), m_thumbHandlerPointer.position);
        }

        void RestoreThumbHandlerControl()
        {
            ControlManager.Instance.AddControllable(m_thumbHandler);
        }

        void PreventThumbHandlerControl()
        {
            m_thumbHandler.ResetInputs();
            ControlManager.Instance.RemoveControllable(m_thumbHandler);
        }

        public void ResetInputs()
        {
            m_inputId = int.MinValue;
            m_inputPosition_Pressed = Vector2.zero;
            m_inputPosition_Moved = Vector2.zero;
            m_inputTime_Pressed = float.MinValue;
            m_inputTime_Moved = float.MinValue;
        }

        public void NotifyInputPressed(int inputId, Vector2 position, float timeStamp)
        {
            // Only the first press is kept; later presses are ignored until that id is released or
            // ResetInputs runs.
            if (m_inputId == int.MinValue)
            {
                m_inputId = inputId;
                m_inputPosition_Pressed = position;
                m_inputTime_Pressed = timeStamp;
            }
        }

        /// <summary>
        /// Held events are ignored; only the press and the latest move are replayed.
        /// </summary>
        public void NotifyInputHeld(int inputId, Vector2 position, float timeStamp)
        {
        }

        public void NotifyInputMoved(int inputId, Vector2 position, float timeStamp)
        {
            if (m_inputId == inputId)
            {
                m_inputPosition_Moved = position;
                m_inputTime_Moved = timeStamp;
            }
        }

        public void NotifyInputReleased(int inputId, Vector2 position, float timeStamp)
        {
            // Releasing the recorded touch clears it, so nothing is replayed for a finger already
            // lifted.
            if (m_inputId == inputId)
            {
                ResetInputs();
            }
        }

        /// <summary>
        /// Always zero here, so GetReviveLeft equals the pack count and GetRevivePack picks the
        /// first pack.
        /// </summary>
        public override int GetReviveCount()
        {
            return 0;
        }

        #endregion

        public void TutorialIntroductionButtonPressed()
        {
            GameMenuAudio.PlayButtonReleased();
            m_tutorialIntroductionUI.HideIntroduction();
            // Hides the panel, then has the game end the intro, which starts the initial floor
            // intro.
            MightyTutorialGame.StopTutorialIntroduction();
        }

        public void EnablePauseButton()
        {
            // Toggles the Button component itself, so clicks are only handled while it is enabled.
            m_pauseButton.enabled = true;
        }

        public void DisablePauseButton()
        {
            m_pauseButton.enabled = false;
        }

        /// <summary>
        /// Null when the running game is not the tutorial game.
        /// </summary>
        MightyTutorialGame MightyTutorialGame { get { return SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame; } }
    }
}
