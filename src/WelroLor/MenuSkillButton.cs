/*
 * A skill slot button for the skills menu that shows either an unlocked skill or a locked
 * placeholder, and reports clicks by skill index. An unlocked skill shows its icon and level, or
 * MAX; the placeholder shows the unlock player level, or MAX. The owner calls SetSkillData, then
 * Refresh, which compares the unlock level with the player's current level to pick Lock or Unlock
 * and to switch raycasts on or off. The skill index int.MaxValue marks an empty slot, which
 * Refresh always shows locked. Clicks reach the owner through SetSkillSelectedCallback, which
 * binds a fixed index, or SetButtonData, which passes the index stored at click time.
 */
#define MIGHTY_KEEP_ERRORS

using Rendavio;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace WelroLor
{
    [RequireComponent(
        typeof(Button),
        typeof(NonDrawingGraphic)
        )
    ]
    public sealed class MenuSkillButton : MonoBehaviourExtended
    {
        //****************************************************************************
        // const & readonly
        //****************************************************************************

		private const string SKILL_LEVEL_MAX_LABEL = "MAX";
        /// <summary>
        /// Clip name under which AddAnimation registers the highlight clip and Highlight plays it.
        /// </summary>
        private const string ANIMATION_HIGHLIGHT = "Highlight";

        //****************************************************************************
        // variables
        //****************************************************************************

        private Button m_button;
        /// <summary>
        /// Enable and Disable toggle raycastTarget on this graphic to make the button clickable or
        /// not.
        /// </summary>
        private NonDrawingGraphic m_buttonArea;
        /// <summary>
        /// Set only by AddAnimation; Highlight and StopHighlight both read it.
        /// </summary>
        private Animation m_animation;

        [SerializeField]
        [Header("UI Prefabs")]
        private Sprite m_spriteLocked;
        [SerializeField]
        private Material m_materialGrey;

        [Header("UI Elements - Common")]
        [SerializeField]
        private Image m_visualBackground;

        [Header("UI Elements - Locked")]
        [SerializeField]
        private CanvasGroup m_visualLockedCanvas;
        [SerializeField]
        private Text m_visualLockedLabel;

        [Header("UI Elements - Skill")]
        [SerializeField]
        private CanvasGroup m_visualSkillCanvas;
        [SerializeField]
        private Text m_visualSkillLabel;
        [SerializeField]
        private Image m_visualSkillLabelBackground;

        private StringBuilder m_stringBuilder;
        private Sprite m_skillIcon;
        private int m_skillLevelCurrent;
        private int m_skillLevelMax;
        private int m_playerLevelUnlock;
        private SelectSkill m_skillSelectedCallback;
        /// <summary>
        /// int.MaxValue means no skill is assigned; IsEmpty tests for exactly this value.
        /// </summary>
        private int m_skillIndex = int.MaxValue;

        //****************************************************************************
        // public methods
        //****************************************************************************

        public int SkillIndex { get { return m_skillIndex; } }

        //****************************************************************************
        // private methods
        //****************************************************************************

        private void Awake()
        {
            // Reused by Lock and Unlock to build the label text.
            m_stringBuilder = new StringBuilder(3);

            m_button = GetComponent<Button>();
            m_buttonArea = GetComponent<NonDrawingGraphic>();
        }

        private void Start()
        {
        }

        //****************************************************************************
        // public methods
        //****************************************************************************

        public void AddAnimation( AnimationClip animation )
        {
            m_animation = gameObject.AddComponent<Animation>();
            m_animation.playAutomatically = false;
            m_animation.AddClip( animation, ANIMATION_HIGHLIGHT );
        }

        public void SetSkillSelectedCallback( SelectSkill skillSelectedCallback, int skillIndex )
        {
            // The lambda captures skillIndex, so this listener always reports the index given
            // here, not one later set by SetSkillData; each call adds another listener.
            UnityAction action = () => { skillSelectedCallback( skillIndex ); };
            m_button.onClick.AddListener( action );
        }
        
        public void SetButtonData( SelectSkill skillSelectedCallback )
        {
            m_skillSelectedCallback = skillSelectedCallback;

            // Removing listeners first drops any added by SetSkillSelectedCallback, so only
            // SelectSkill stays bound.
            m_button.onClick.RemoveAllListeners();
            m_button.onClick.AddListener( this.SelectSkill );
        }

        public void SetSkillData( int skillIndex, Sprite skillIcon, int skillLevelCurrent, int skillLevelMax, int playerLevelUnlock )
        {
            m_skillIndex = skillIndex;
            m_skillIcon = skillIcon;
            m_skillLevelCurrent = skillLevelCurrent;
            m_skillLevelMax = skillLevelMax;
            m_playerLevelUnlock = playerLevelUnlock;
        }

        public void SetFontSize( int fontSize )
        {
            m_visualLockedLabel.fontSize = fontSize;
            m_visualSkillLabel.fontSize = fontSize;
        }

        public void Refresh()
        {
            if( IsEmpty() )
            {
                Lock();
                Disable();

                return;
            }

			MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			MightyPlayerExperience experience = profile.Experience;

            // Example: unlock level 5 with player level 5 unlocks; with player level 4 it locks.
            if( m_playerLevelUnlock <= experience.CurrentLevel )
            {
                Unlock();
                Enable();
            }
            else
            {
                Lock();
                Disable();
            }
        }

        public void Enable()
        {
            m_buttonArea.raycastTarget = true;
        }

        public void Disable()
        {
            m_buttonArea.raycastTarget = false;
        }

        public void ApplyGreyColor()
        {
            ApplyColor( m_materialGrey );
        }

        public void RestoreDefaultColor()
        {
            ApplyColor( null );
        }

        public void Highlight()
        {
            // Locked or empty buttons never start the animation.
            if( IsLocked() )
            {
                return;
            }

            if( !m_animation.isPlaying )
            {
                m_animation.Play( ANIMATION_HIGHLIGHT );                
            }

            // PingPong keeps the clip running back and forth; StopHighlight switches to Once so
            // playback ends instead of looping.
            m_animation.wrapMode = WrapMode.PingPong;
        }

        public void StopHighlight()
        {
            m_animation.wrapMode = WrapMode.Once; 
        }

        //****************************************************************************
        // private methods
        //****************************************************************************

        private bool IsLocked()
        {
            // Only Lock sets the locked canvas alpha to 1, so that alpha serves as the locked
            // flag.
            return m_visualLockedCanvas.alpha == 1.0f || IsEmpty();
        }

        public bool IsEmpty() 
        {
            return m_skillIndex == int.MaxValue;
        }

        private void Unlock()
        {
            m_stringBuilder.Remove( 0, m_stringBuilder.Length );

            // Shows the current level, or "MAX" once current reaches max.
            if( m_skillLevelCurrent < m_skillLevelMax )
            {
                m_stringBuilder.Append( m_skillLevelCurrent );
            }
            else
            {
                m_stringBuilder.Append( SKILL_LEVEL_MAX_LABEL );
            }

            m_visualLockedCanvas.alpha = 0.0f;
            m_visualSkillCanvas.alpha = 1.0f;
            m_visualSkillLabel.text = m_stringBuilder.ToString();
            m_visualBackground.sprite = m_skillIcon;
        }

        private void Lock()
        {
            m_stringBuilder.Remove( 0, m_stringBuilder.Length );

            // Below max the locked label shows the player level that unlocks the skill. Example:
            // current 2, max 3, unlock 10 shows "10"; at max it shows MAX as Unlock does.
            if( m_skillLevelCurrent < m_skillLevelMax )
            {
                m_stringBuilder.Append( m_playerLevelUnlock );
            }
            else
            {
                m_stringBuilder.Append( SKILL_LEVEL_MAX_LABEL );
            }

            m_visualSkillCanvas.alpha = 0.0f;
            m_visualLockedCanvas.alpha = 1.0f;
            m_visualLockedLabel.text = m_stringBuilder.ToString();
            m_visualBackground.sprite = m_spriteLocked;
        }

        /// <summary>
        /// Passing null restores each graphic's default material.
        /// </summary>
        private void ApplyColor( Material color = null )
        {
            m_visualSkillLabel.material = color;
            m_visualSkillLabelBackground.material = color;
            m_visualLockedLabel.material = color;
            m_visualBackground.material = color;
        }

        private void SelectSkill()
        {
            // Nothing happens until SetButtonData has stored a callback.
            if( m_skillSelectedCallback != null )
            {
                m_skillSelectedCallback( m_skillIndex );
            }
        }
    }
}
