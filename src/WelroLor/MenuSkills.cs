/*
 * Runs the skills menu: a row of equipped-skill slots above a scrollable collection of all skills.
 * A small state machine drives it, and its enter and leave handlers switch canvases, raycasts,
 * colours and highlights. Enable calls Initialize, which fetches the skill list, reuses or creates
 * one collection button per skill, destroys extra ones and fills the slots from the profile's
 * equipped skills. Clicking a collection skill opens a contextual menu, from which the player can
 * open a detail popup or enter equip mode. In equip mode a slot click puts the chosen skill there,
 * swapping with any slot that held it. m_collectionSkillIndex carries the chosen skill between
 * states, and each entry into Idle saves the slots to the profile.
 */
using System.Collections.Generic;

using Rendavio;

using UnityEngine;
using UnityEngine.UI;


namespace WelroLor
{
    [RequireComponent(
        typeof(CanvasGroup)
        )
    ]
    public sealed class MenuSkills : MonoBehaviourExtended
    {
        //****************************************************************************
        // sub-types
        //****************************************************************************

        private enum MenuSkillsState
        {
            Idle,
            /// <summary>
            /// A collection skill is chosen and its contextual menu is open.
            /// </summary>
            SelectCollectionSkill,
            /// <summary>
            /// The detail popup for the chosen skill is open.
            /// </summary>
            DetailCollectionSkill,
            /// <summary>
            /// Equip mode: slots highlighted and clickable, other collection buttons greyed.
            /// </summary>
            EquipCollectionSkill
        }

        /// <summary>
        /// The OnEnter and OnLeave handlers below act on the owning menu, including its private
        /// fields, through m_menuSkillsRef.
        /// </summary>
        private sealed class MenuSkillsFSM : FlexibleFSM
        {
            //****************************************************************************
            // variables
            //****************************************************************************

            private MenuSkills m_menuSkillsRef;

            //****************************************************************************
            // public methods
            //****************************************************************************

            public MenuSkillsFSM( MenuSkills menuSkillsRef )
            {
                m_menuSkillsRef = menuSkillsRef;

                // The state ids used with SetState are MenuSkillsState values cast to int.
                CreateStatesFromEnum( typeof( MenuSkillsState ) );

                InitialState = (int) MenuSkillsState.Idle;
            }

            //****************************************************************************
            // private methods
            //****************************************************************************

            private void OnEnterIdle()
            {
                // DisableSelection also saves the equipped skills, so entering Idle writes the
                // profile once the menu has been opened.
                m_menuSkillsRef.DisableSelection();
                m_menuSkillsRef.EnableCollection();
            }

            private void OnEnterSelectCollectionSkill()
            {
                m_menuSkillsRef.EnableContextualMenu();

                // Vertical scrolling stops so the list cannot move away from the contextual menu
                // placed over the chosen button.
                m_menuSkillsRef.m_collectionScrollRect.vertical = false;
            }

            private void OnLeaveSelectCollectionSkill()
            {
                m_menuSkillsRef.DisableContextualMenu();

                m_menuSkillsRef.m_collectionScrollRect.vertical = true;
            }

            private void OnEnterDetailCollectionSkill()
            {
                m_menuSkillsRef.EnableSkillDetailPopup();

                m_menuSkillsRef.m_backButton.enabled = false;
            }

            private void OnLeaveDetailCollectionSkill()
            {
                m_menuSkillsRef.DisableSkillDetailPopup();

                m_menuSkillsRef.m_backButton.enabled = true;
            }

            private void OnEnterEquipCollectionSkill()
            {
                // Every slot gets the highlight call, empty ones included; Highlight itself skips
                // locked or empty slots.
                for( int i = 0; i < m_menuSkillsRef.m_selectionSkillButtons.Length; ++i )
                {
                    MenuSkillButton button = m_menuSkillsRef.m_selectionSkillButtons[i];
                    button.Highlight();
                }

                m_menuSkillsRef.EnableSelection();

                for( int i = 0; i < m_menuSkillsRef.m_collectionSkillButtons.Length; ++i )
                {
                    MenuSkillButton button = m_menuSkillsRef.m_collectionSkillButtons[i];

                    // The chosen skill keeps its colour while every other collection button is
                    // greyed.
                    if( i != m_menuSkillsRef.m_collectionSkillIndex )
                    {
                        button.ApplyGreyColor();
                    }
                }

                // The collection stops taking clicks while a slot is being chosen.
                m_menuSkillsRef.DisableCollection();
            }

            private void OnLeaveEquipCollectionSkill()
            {
                for( int i = 0; i < m_menuSkillsRef.m_selectionSkillButtons.Length; ++i )
                {
                    MenuSkillButton button = m_menuSkillsRef.m_selectionSkillButtons[i];
                    button.StopHighlight();
                }

                // Leaving equip mode saves the slots through DisableSelection.
                m_menuSkillsRef.DisableSelection();

                for( int i = 0; i < m_menuSkillsRef.m_collectionSkillButtons.Length; ++i )
                {
                    MenuSkillButton button = m_menuSkillsRef.m_collectionSkillButtons[i];

                    button.RestoreDefaultColor();
                }

                m_menuSkillsRef.EnableCollection();
            }
        }

        //****************************************************************************
        // variables
        //****************************************************************************

        // A skill's level (SkillData.m_level) goes from 1 to 3.
        private const int c_skillLevelMax = 3;

        [SerializeField]
        private int m_selectionSkillButtonFontSize = 50;
        [SerializeField]
        private int m_collectionSkillButtonFontSize = 40;

        [SerializeField]
        [Header( "UI Prefabs" )]
        private GameObject m_skillButton;
        [SerializeField]
        private GameObject m_skillDetail;
        [SerializeField]
        private AnimationClip m_selectionSkillButtonAnimation;

        [SerializeField]
        [Header( "UI Elements" )]
        private Button m_backButton;
        [SerializeField]
        private RectTransform m_blur;
        [SerializeField]
        private RectTransform m_blurAnchorMenu;
        [SerializeField]
        private RectTransform m_blurAnchorPopup;
        [SerializeField]
        private CanvasGroup m_selectionCanvas;
        [SerializeField]
        private CanvasGroup m_collectionCanvas;
        [SerializeField]
        private LayoutGroup m_selectionLayout;
        [SerializeField]
        private LayoutGroup m_collectionLayout;
        [SerializeField]
        private ScrollRect m_collectionScrollRect;
        [SerializeField]
        private RectTransform m_contextualMenuTransform;
        [SerializeField]
        private CanvasGroup m_contextualMenuCanvas;
        [SerializeField]
        private MenuSkillButton m_contextualMenuSkillButton;
        [SerializeField]
        private CanvasGroup m_detailPopupCanvas;
        [SerializeField]
        private Text m_detailPopupTitleText;
        [SerializeField]
        private CanvasGroup m_detailPopupEquipButton;
        [SerializeField]
        private RectTransform m_detailPopupContentTransform;

        private CanvasGroup m_canvasMain;
        /// <summary>
        /// Sized to the profile's equipped-skill count; Awake fills it with one button per slot.
        /// </summary>
        private MenuSkillButton[] m_selectionSkillButtons = new MenuSkillButton[MightyPlayerProfile.MightyEquippedSkillsCount];
        /// <summary>
        /// Canvas reference resolution, used by GetReferenceHeight to convert screen y into
        /// reference units.
        /// </summary>
        private Vector2 m_referenceResolution;
        /// <summary>
        /// Null until the first Initialize; SaveSelection uses this to skip saving before the menu
        /// has been filled.
        /// </summary>
        private MenuSkillButton[] m_collectionSkillButtons;
        private SkillDisplay m_detailPopupSkillDisplay;
        private MenuSkillsFSM m_FSM;

        /// <summary>
        /// Skill data in collection order; a button's skill index is an index into this list.
        /// </summary>
        private List<MightyLevelUpManager.RichSkillData> m_richSkillsData;
        /// <summary>
        /// Index of the collection skill being acted on; int.MinValue means none, distinct from the
        /// empty-slot marker int.MaxValue.
        /// </summary>
        private int m_collectionSkillIndex = int.MinValue;

        //****************************************************************************
        // private methods
        //****************************************************************************

        private void Awake()
        {
            m_canvasMain = GetComponent<CanvasGroup>();

            // Get reference resolution
            m_referenceResolution = transform.root.GetComponent<CanvasScaler>().referenceResolution;

            // Create selection buttons
            for( int i = 0; i < m_selectionSkillButtons.Length; ++i )
            {
                GameObject skillObject = Instantiate( m_skillButton );
                MenuSkillButton button = skillObject.GetComponent<MenuSkillButton>();
                // Each slot reports its slot number i to ReplaceSelectionSkill, not a skill index.
                button.SetSkillSelectedCallback( ReplaceSelectionSkill, i );
                button.SetFontSize( m_selectionSkillButtonFontSize );
                button.AddAnimation( m_selectionSkillButtonAnimation );

                button.transform.SetParent( m_selectionLayout.transform, false );

                m_selectionSkillButtons[i] = button;
            }

            // Create skill detail popup content
            GameObject detailObject = Instantiate( m_skillDetail );
            m_detailPopupSkillDisplay = detailObject.GetComponent<SkillDisplay>();
            m_detailPopupSkillDisplay.transform.SetParent( m_detailPopupContentTransform, false );

            // Create FSM instance
            m_FSM = new MenuSkillsFSM( this );

            // Instanciate rich skills data holder list
            m_richSkillsData = new List<MightyLevelUpManager.RichSkillData>();
        }

        private void Start()
        {
            m_FSM.Start();

            // The menu starts hidden and appears only when Enable is called.
            Disable_Simple();
        }

        private void Initialize()
        {

            // Get skills data to fill UI elements
            m_richSkillsData.Clear();

            MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            // GetSkills fills the cleared list in place through ref.
            menuSystem.LevelUpManager.GetSkills( ref m_richSkillsData );

            int skillCount = m_richSkillsData.Count;
            m_collectionSkillButtons = new MenuSkillButton[skillCount];

            // Update collection skill buttons
            for( int i = 0; i < skillCount; ++i )
            {
                GameObject skillButtonGameObject = null;

                // Existing children of the collection layout are reused in order, and only missing
                // buttons are instantiated.
                if( i < m_collectionLayout.transform.childCount )
                {
                    skillButtonGameObject = m_collectionLayout.transform.GetChild( i ).gameObject;
                }
                else
                {
                    skillButtonGameObject = Instantiate( m_skillButton );
                }

                MightyLevelUpManager.RichSkillData data = m_richSkillsData[i];

                MenuSkillButton button = skillButtonGameObject.GetComponent<MenuSkillButton>();
                // The skill's position i in m_richSkillsData becomes the button's skill index.
                button.SetSkillData( i, data.SkillData.m_icon, data.SkillData.m_level, c_skillLevelMax, data.UnlockLevel );
                button.SetSkillSelectedCallback( SelectCollectionSkill, i );
                button.SetFontSize( m_collectionSkillButtonFontSize );
                // SetButtonData clears the listener added just above, so clicks reach
                // SelectCollectionSkill with the index stored by SetSkillData.
                button.SetButtonData( SelectCollectionSkill );
                button.Refresh();

                button.transform.SetParent( m_collectionLayout.transform, false );

                m_collectionSkillButtons[i] = button;
            }

            // Clean up obsolete skill buttons
            for( int i = m_collectionLayout.transform.childCount - 1; i >= skillCount; --i )
            {
                // Walking backwards keeps child indices valid, since DestroyImmediate removes each
                // child at once and childCount drops during the loop.
                DestroyImmediate( m_collectionLayout.transform.GetChild( i ).gameObject );
            }

            m_collectionScrollRect.viewport = m_collectionScrollRect.viewport;

            // Get current equipped skills data to fill UI elements
            SkillData[] equippedSkillData = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.EquippedSkills;

            // Update selection skill buttons with current equipped skills
            for( int i = 0; i < equippedSkillData.Length; ++i )
            {
                SkillData data = equippedSkillData[i];
                // int.MaxValue remains if the equipped skill is not in the list, which leaves the
                // slot empty.
                int matchingDataIndex = int.MaxValue;

                // Search for matching skill index in the skill database
                for( int j = 0; j < skillCount; ++j )
                {
                    if( data == m_richSkillsData[j].SkillData )
                    {
                        matchingDataIndex = j;
                        break;
                    }
                }

                // Get data
                MightyLevelUpManager.RichSkillData richData;

                if (matchingDataIndex == int.MaxValue) {
                    // With no match, icon and levels come from the skill at the same position i,
                    // but the slot's index stays int.MaxValue, so Refresh shows it locked and
                    // empty.
                    richData = m_richSkillsData [i];
				} else {
					richData = m_richSkillsData[matchingDataIndex];
				}

                MenuSkillButton button = m_selectionSkillButtons[i];
                button.SetSkillData( matchingDataIndex, richData.SkillData.m_icon, richData.SkillData.m_level, c_skillLevelMax, richData.UnlockLevel );
                button.Refresh();
            }
        }

        //****************************************************************************
        // public methods
        //****************************************************************************

        public void Enable()
        {
            MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
            // Menu system inputs stay off until Disable turns them back on.
            menuSystem.DisableInputs();
            menuSystem.ConsumeSkillUnlockedMarker();

            m_canvasMain.blocksRaycasts = true;
            m_canvasMain.alpha = 1.0f;

            // Rebuilding on every Enable picks up skill levels and equipped skills changed since
            // the last opening.
            Initialize();
        }

        public void Disable()
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();

            Disable_Simple();
        }

        private void Disable_Simple()
        {
            // Returning to Idle runs DisableSelection, which saves once the menu has been opened.
            m_FSM.SetState( (int) MenuSkillsState.Idle );

            m_canvasMain.blocksRaycasts = false;
            m_canvasMain.alpha = 0.0f;

            // Closing both overlays also restores the elastic scroll and moves the blur back to
            // the menu anchor.
            DisableContextualMenu();
            DisableSkillDetailPopup();
        }

        private void EnableSelection()
        {
            m_selectionCanvas.blocksRaycasts = true;
        }

        private void DisableSelection()
        {
            SaveSelection();

            m_selectionCanvas.blocksRaycasts = false;
        }

        private void EnableCollection()
        {
            m_collectionCanvas.blocksRaycasts = true;
        }

        private void DisableCollection()
        {
            m_collectionCanvas.blocksRaycasts = false;
        }

        private void EnableContextualMenu()
        {
            m_contextualMenuCanvas.alpha = 1.0f;
            m_contextualMenuCanvas.blocksRaycasts = true;

            // m_collectionSkillIndex must be a valid index here, so SelectCollectionSkill sets it
            // before changing state.
            SkillData contextualSkill = m_richSkillsData[m_collectionSkillIndex].SkillData;
            // An unlock level of 0 makes Refresh show this button unlocked whenever the player
            // level is 0 or more.
            m_contextualMenuSkillButton.SetSkillData( m_collectionSkillIndex, contextualSkill.m_icon, contextualSkill.m_level, c_skillLevelMax, 0 );
            m_contextualMenuSkillButton.Refresh();

            // Compute offset
            Camera camera = SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuCameraUI;
            MenuSkillButton sourceButton = m_collectionSkillButtons[m_collectionSkillIndex];

			RectTransform sourceButtonTransform = (RectTransform) sourceButton.transform;
			RectTransform mainTransform = (RectTransform) transform;
			RectTransform contextTransform = (RectTransform) m_contextualMenuSkillButton.transform;

            // These heights are screen-space y scaled to reference-resolution units, measured from
            // the screen bottom; rootHeight is this menu's bottom edge and scrollRectHeight the
            // viewport's top edge.
            float sourceButtonHeight = GetReferenceHeight( camera, mainTransform, sourceButtonTransform.position );
            float rootHeight = GetReferenceHeight( camera, mainTransform, mainTransform.position ) + mainTransform.rect.yMin;
            float scrollRectHeight = GetReferenceHeight( camera, mainTransform, m_collectionScrollRect.viewport.position ) + m_collectionScrollRect.viewport.rect.yMax;
            float contextButtonHalfHeight = contextTransform.rect.size.y * 0.5f;
            float contextMenuHeight = m_contextualMenuTransform.rect.height;

            // Negative overlap means the button centre plus half the contextual button rises above
            // the viewport top, so the content moves down by it. Example: viewport top 1000,
            // button 980, half height 50 gives -30.
            float overlap = ( scrollRectHeight - ( sourceButtonHeight + contextButtonHalfHeight ) );
            if( overlap < 0.0f )
            {
                // Unrestricted stops the elastic scroll from pulling the content back;
                // DisableContextualMenu restores Elastic.
                m_collectionScrollRect.movementType = ScrollRect.MovementType.Unrestricted;

                m_collectionScrollRect.content.localPosition += new Vector3( 0.0f, overlap, 0.0f );
            }

            // Positive reverseOverlap means the menu hanging below the button would pass this
            // menu's bottom edge, so the content moves up. Example: bottom 100, button 300, menu
            // height 250 gives 50.
            float reverseOverlap = ( rootHeight - ( sourceButtonHeight - contextMenuHeight ) );
            if( reverseOverlap > 0.0f )
            {
                m_collectionScrollRect.movementType = ScrollRect.MovementType.Unrestricted;

                m_collectionScrollRect.content.localPosition += new Vector3( 0.0f, reverseOverlap, 0.0f );
            }

            // Placed after both scroll adjustments so it follows the button's moved position.
            m_contextualMenuTransform.position = sourceButton.transform.position;
        }

        private float GetReferenceHeight( Camera menuCameraUI, RectTransform mainCanvas, Vector3 position )
        {
            // Example: screen y 540 with a 1080-pixel camera and reference height 1920 gives 960.
            return ( RectTransformUtility.WorldToScreenPoint( menuCameraUI, position ).y * m_referenceResolution.y / menuCameraUI.pixelHeight );
        }

        private void DisableContextualMenu()
        {
            m_contextualMenuCanvas.alpha = 0.0f;
            m_contextualMenuCanvas.blocksRaycasts = false;

            m_collectionScrollRect.movementType = ScrollRect.MovementType.Elastic;
        }

        private void EnableSkillDetailPopup()
        {
            SkillData data = m_richSkillsData[m_collectionSkillIndex].SkillData;

            m_detailPopupCanvas.alpha = 1.0f;
            m_detailPopupCanvas.blocksRaycasts = true;

            m_detailPopupTitleText.text = data.Name;
            m_detailPopupSkillDisplay.Refresh( data );

            // The blur moves under the popup anchor; DisableSkillDetailPopup puts it back under
            // the menu anchor.
            m_blur.SetParent( m_blurAnchorPopup, false );

            // Check if skill is equipped to set button state
            for( int i = 0; i < m_selectionSkillButtons.Length; ++i )
            {
                MenuSkillButton button = m_selectionSkillButtons[i];
                // An already equipped skill hides the equip button and returns early; otherwise
                // the equip button is shown.
                if( button.IsEmpty() == false && button.SkillIndex == m_collectionSkillIndex )
                {
                    m_detailPopupEquipButton.alpha = 0.0f;
                    m_detailPopupEquipButton.blocksRaycasts = false;

                    return;
                }
            }

            m_detailPopupEquipButton.alpha = 1.0f;
            m_detailPopupEquipButton.blocksRaycasts = true;
        }

        private void DisableSkillDetailPopup()
        {
            m_detailPopupCanvas.alpha = 0.0f;
            m_detailPopupCanvas.blocksRaycasts = false;

            m_blur.SetParent( m_blurAnchorMenu, false );
        }

        private MenuSkillButton FindSelectionSkillButton( int skillIndex )
        {
            for( int i = 0; i < m_selectionSkillButtons.Length; ++i )
            {
                MenuSkillButton button = m_selectionSkillButtons[i];
                // Returns the first slot holding the skill, or null if none does.
                if( skillIndex == button.SkillIndex )
                {
                    return button;
                }
            }

            return null;
        }

        public void SelectCollectionSkill( int skillIndex )
        {
            m_collectionSkillIndex = skillIndex;

            m_FSM.SetState( (int) MenuSkillsState.SelectCollectionSkill );
        }

        public void DeselectCollectionSkill()
        {
            m_collectionSkillIndex = int.MinValue;

            m_FSM.SetState( (int) MenuSkillsState.Idle );
        }

        public void DetailSkill()
        {
            m_FSM.SetState( (int) MenuSkillsState.DetailCollectionSkill );
        }

        public void CloseSkillDetailPopup()
        {
            m_FSM.SetState( (int) MenuSkillsState.SelectCollectionSkill );
        }

        public void EquipSkill()
        {
            m_FSM.SetState( (int) MenuSkillsState.EquipCollectionSkill );
        }

        public void ReplaceSelectionSkill( int slotIndex )
        {
            // slotIndex is the slot number bound in Awake; skillIndex is what that slot currently
            // holds, int.MaxValue when empty.
            MenuSkillButton button = m_selectionSkillButtons[slotIndex];
            int skillIndex = button.SkillIndex;

            // Reselect selected skill, leaving
            if( m_collectionSkillIndex == skillIndex )
            {
                m_collectionSkillIndex = int.MinValue;
                m_FSM.SetState( (int) MenuSkillsState.Idle );

                return;
            }

            // Reached in equip mode, where m_collectionSkillIndex still names the chosen skill.
            MightyLevelUpManager.RichSkillData data = m_richSkillsData[m_collectionSkillIndex];

            // Looked up before the slot is overwritten, so it finds the slot that already held the
            // chosen skill, if any.
            MenuSkillButton targetButton = FindSelectionSkillButton( m_collectionSkillIndex );

            // Replace equipped skill
            {
                button.SetSkillData( m_collectionSkillIndex, data.SkillData.m_icon, data.SkillData.m_level, c_skillLevelMax, data.UnlockLevel );
                button.Refresh();
            }

            // Swap with non-equipped skill; an empty slot has no data, so the old slot is emptied
            if( targetButton != null )
            {
                // Example: skill 4 sits in slot 1 and slot 0 holds skill 7; clicking slot 0 puts 4
                // there and 7 in slot 1. If slot 0 was empty, slot 1 gets int.MaxValue and shows
                // empty.
                data = skillIndex == int.MaxValue ? data : m_richSkillsData[skillIndex];
                targetButton.SetSkillData( skillIndex, data.SkillData.m_icon, data.SkillData.m_level, c_skillLevelMax, data.UnlockLevel );
                targetButton.Refresh();
            }

            m_collectionSkillIndex = int.MinValue;
            // Entering Idle leaves equip mode, which saves the new slots.
            m_FSM.SetState( (int) MenuSkillsState.Idle );
        }

        private void SaveSelection()
        {
            // The slots are empty until Initialize fills them (Start enters Idle before that).
            if( m_collectionSkillButtons == null )
            {
                return;
            }

            MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;

            for( int i = 0; i < m_selectionSkillButtons.Length; ++i )
            {
                MenuSkillButton button = m_selectionSkillButtons[i];
                // An empty slot empties the profile's slot.
                if( button.IsEmpty() == true )
                {
                    profile.EquippedSkills[i] = null;
                    continue;
                }

                // A slot's skill index points into m_richSkillsData from the latest Initialize.
                MightyLevelUpManager.RichSkillData data = m_richSkillsData[button.SkillIndex];

                profile.EquippedSkills[i] = data.SkillData;

                // Track equipment
                MightyTrackingManager.SkillEquipEvent( data.SkillData.Name, data.SkillData.m_level );
            }

            // The change notice comes once, after every slot is written and before the save.
            profile.NotifySkillChanged();

            // Save changes
            SaveManager saveManager = SingletonMonoBehaviour<SaveManager>.Instance;
            saveManager.Save( profile, true );
        }
    }
}
