/*
 * Walks the player, one highlighted button at a time, from the main menu or the drop-opening
 * screen to upgrading a piece of gear. It runs only when the equipped chest gear is still at
 * upgrade level 0 and the soft currency covers its upgrade cost. The nested TutorialFSM holds the
 * steps as TutorialState values. Each step's enter method attaches the manager's single shared
 * tutorial button to a real UI element, adds a press handler and disables menu inputs, and its
 * leave method undoes all three. A press handler forwards the click to the real button and sets
 * State to the next step, while wait steps advance from watcher callbacks instead. The final state
 * completes the tutorial through the owning MightyTutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	/// <summary>
	/// Primary tutorial whose steps live entirely in the nested state machine built by CreateFSM.
	/// </summary>
	public sealed class MightyTutorial_InventoryUpgrade : MightyTutorial
	{
		public MightyTutorial_InventoryUpgrade (MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting) : base (managerReference, shouldSkipSceneInitilizationWaiting)
		{
		}

		public override bool IsPrimaryTutorial ()
		{
			return true;
		}

		/// <summary>
		/// Checks only that the MightyMenuSystem singleton has been created; whether the tutorial
		/// is actually needed is decided later, in the FSM constructor.
		/// </summary>
		public override bool IsTutorialReady ()
		{
            return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated();
		}

		/// <summary>
		/// The id comes from the shared TutorialPrimary enum, so no other tutorial may reuse
		/// this value.
		/// </summary>
		public override int GetTutorialId ()
		{
			return (int)TutorialPrimary.InventoryUpgrade;
		}

		/// <summary>
		/// The skip flag passed here selects the FSM's first state.
		/// </summary>
		protected override FlexibleFSM CreateFSM (bool shouldSkipSceneInitilizationWaiting)
		{
			return new TutorialFSM (this, shouldSkipSceneInitilizationWaiting);
		}

		private sealed class TutorialFSM : FlexibleFSM
		{
			/// <summary>
			/// Back-reference to the owning tutorial, used to reach the shared tutorial button and
			/// tutorial data through TutorialManager, and to call CompleteTutorial at the end.
			/// </summary>
			private MightyTutorial_InventoryUpgrade m_tutorialRef;


			public TutorialFSM (MightyTutorial_InventoryUpgrade tutorialRef, bool shouldSkipSceneInitilizationWaiting)
			{
				m_tutorialRef = tutorialRef;
                // Registers one state per TutorialState value, so every int assigned to
                // InitialState or State below is a cast from that enum.
                CreateStatesFromEnum(typeof(TutorialState));

				MightyPlayerProfile playerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;

				// Verifying whether the tutorial must be taken.
				Gear equippedChestGear = playerProfile.Stash.GetEquippedGear (GearSlot.Chest);
				// The tutorial only runs when both conditions hold: the chest slot's gear has
				// never been upgraded, and the soft currency covers
				// GearSystemData.ComputeUpgradeCost for it. For example, gear at upgrade level 1
				// goes straight to TutorialCompleted, as does level 0 gear the player cannot yet
				// afford.
				if (equippedChestGear.UpgradeLevel == 0  &&  playerProfile.Resources.HasEnoughtCurrency(MightyCurrencyType.Soft, GearSystemData.ComputeUpgradeCost(equippedChestGear)))
				{
					// Starting the FSM.
                    if (shouldSkipSceneInitilizationWaiting)
                    {
                        // With the skip flag set, the flow starts from the drop-opening screen's
                        // Next button and reaches SelectQuest through the shortcut, bypassing the
                        // quest, campaign and dungeon steps.
                        InitialState = (int)TutorialState.GoToNextQuest;
                    }
                    else
                    {
                        // Otherwise it waits for the menu system and walks the long path: quest
                        // menu, campaign menu, dungeon, then quest selection.
                        InitialState = (int)TutorialState.WaitMenuSystemInitialization;
                    }
				}
				else
				{
					// Skipping the tutorial because the gear is already upgraded or the upgrade can't be afforded.
					InitialState = (int)TutorialState.TutorialCompleted;
				}
			}


            // GoToNextQuest
            private void OnEnterGoToNextQuest ()
            {
                // Initializing tutorial button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                // The target is the Next button of the MightyDropOpening singleton, so that screen
                // has to exist when this state is entered.
                Transform buttonTransform = SingletonMonoBehaviour<MightyDropOpening>.Instance.NextButton.transform;

                tutorialButton.Attach (buttonTransform);
                tutorialButton.Activate ();

                // The shared tutorial button carries one listener per active state; the leave
                // method removes it so that a press in a later state cannot also run this handler.
                tutorialButton.ButtonClickedEvent.AddListener(OnNextQuestButtonPressed);

                // Menu inputs stay disabled until the leave method re-enables them, leaving the
                // tutorial button's press handler to move the flow on.
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs ();
            }

            private void OnLeaveGoToNextQuest ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                // Teardown mirrors OnEnterGoToNextQuest; every leave method below follows the same
                // sequence of deactivate, detach, remove listener, enable inputs.
                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnNextQuestButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnNextQuestButtonPressed ()
            {
                // Invoking the real button's onClick makes the screen respond as if the player had
                // tapped it; only then does State move on to waiting for the campaign menu.
                SingletonMonoBehaviour<MightyDropOpening>.Instance.NextButton.onClick.Invoke ();
                State = (int)TutorialState.WaitCampaignMenuAppearanceFromShortcut;
            }

            // WaitCampaignMenuAppearanceFromShortcut
            private void OnEnterWaitCampaignMenuAppearanceFromShortcut ()
            {
                // Waiting for the callback.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                // The watcher calls OnCampaignMenuFromShortcutAppeared once the campaign menu
                // shows; inputs stay disabled meanwhile.
                menuSystem.TutorialWatcherComponent.RegisterConsumableCallback (OnCampaignMenuFromShortcutAppeared);

                // Disable the inputs from the menu.
                menuSystem.DisableInputs ();
            }

            private void OnLeaveWaitCampaignMenuAppearanceFromShortcut ()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnCampaignMenuFromShortcutAppeared ()
            {
                // The shortcut path joins the long path here, at SelectQuest, skipping dungeon
                // selection.
                State = (int)TutorialState.SelectQuest;
            }

            // WaitMenuSystemInitialization.
            private void OnEnterWaitMenuSystemInitialization ()
            {
                // Waiting for the callback.
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.RegisterConsumableCallback (OnMenuSystemInitialized);
            }

            private void OnMenuSystemInitialized ()
            {
                // Entered only when the skip flag was not set; from here the flow starts at the
                // footer's quest button.
                State = (int)TutorialState.OpenQuestMenu;
            }

            // OpenQuestMenu
            private void OnEnterOpenQuestMenu ()
            {
                // Initializing tutorial button.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                Transform buttonTransform = menuSystem.FooterButtonReferences.QuestButton.transform;

                tutorialButton.Attach (buttonTransform);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnFooterQuestButtonPressed);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveOpenQuestMenu ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnFooterQuestButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnFooterQuestButtonPressed ()
            {
                // Forwards the click to the footer quest button and moves on to highlighting the
                // campaign button.
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.QuestButton.onClick.Invoke ();
                State = (int)TutorialState.OpenCampaignMenu;
            }

            // OpenCampaignMenu
            private void OnEnterOpenCampaignMenu ()
            {
                // Initializing tutorial button.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                Transform buttonTransform = menuSystem.CampaignButton.transform;

                tutorialButton.Attach (buttonTransform);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnCampaignButtonPressed);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveOpenCampaignMenu ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnCampaignButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnCampaignButtonPressed ()
            {
                // Opens the campaign menu through its real button, then waits for the watcher to
                // report that the menu appeared.
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.CampaignButton.onClick.Invoke ();
                State = (int)TutorialState.WaitCampaignMenuAppearance;
            }

            // WaitCampaignMenuAppearance
            private void OnEnterWaitCampaignMenuAppearance ()
            {
                // Waiting for the callback.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                // OnCampaignMenuAppeared moves to SelectDungeon once the watcher fires it.
                menuSystem.TutorialWatcherComponent.RegisterConsumableCallback (OnCampaignMenuAppeared);

                // Disable the inputs from the menu.
                menuSystem.DisableInputs ();
            }

            private void OnLeaveWaitCampaignMenuAppearance ()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnCampaignMenuAppeared ()
            {
                State = (int)TutorialState.SelectDungeon;
            }

            // SelectDungeon.
            private void OnEnterSelectDungeon ()
            {
                // Initializing tutorial button.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

                // The castle index comes from the dungeon-selection tutorial's data rather than
                // this tutorial's, so both tutorials point at the same entry of m_storyCastles.
                int castleIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_DungeonSelection.CastleIndex;

                // The anchor is the root of the footer quest button's hierarchy; the castle, not
                // the anchor, supplies the highlighted area.
                Transform tutorialButtonAnchorTransform = menuSystem.FooterButtonReferences.QuestButton.transform.root;

                Vector2 minPosition;
                Vector2 maxPosition;
                // GetTransform2D fills the min and max corners of the castle's area, and
                // AttachTo3D then uses these in place of a UI button transform.
                menuSystem.MightyMetagame.m_storyCastles[castleIndex].menuCastle.GetTransform2D (out minPosition, out maxPosition);

                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.AttachTo3D (tutorialButtonAnchorTransform, minPosition, maxPosition);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnDungeonButtonPressed);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveSelectDungeon ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnDungeonButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnDungeonButtonPressed ()
            {
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

                // There is no real button to forward to here, so the handler plays the button
                // sound itself and opens the quest selection for the castle's data directly.
                menuSystem.MainMenuAudio.PlayButtonReleased (false);

                // Generating the quests.
                int castleIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_DungeonSelection.CastleIndex;

                // Uses the same CastleIndex as OnEnterSelectDungeon, so the opened quest list
                // belongs to the highlighted castle.
                menuSystem.ShowQuestSelection (menuSystem.MightyMetagame.m_storyCastles[castleIndex].castleData);

                State = (int)TutorialState.WaitQuestSelectionMenuAppearance;
            }

            // WaitQuestSelectionMenuAppearance.
            private void OnEnterWaitQuestSelectionMenuAppearance ()
            {
                // Ideally, we should check whether the menu is already showed, but let's simplify
                // the problem by just considering that it is the case.
                OnQuestSelectionMenuAppeared ();
            }

            /// <summary>
            /// Nothing to undo, because the enter method disables no inputs and attaches no button.
            /// </summary>
            private void OnLeaveWaitQuestSelectionMenuAppearance ()
            {
            }

            /// <summary>
            /// Called directly from OnEnterWaitQuestSelectionMenuAppearance, so the switch to
            /// SelectQuest happens while that enter method is still running.
            /// </summary>
            private void OnQuestSelectionMenuAppeared ()
            {
                State = (int)TutorialState.SelectQuest;
            }

            // SelectQuest.
            private void OnEnterSelectQuest ()
            {
                // Initializing tutorial button.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                
                // As in SelectDungeon, the anchor is the root of the footer quest button's
                // hierarchy, and the highlighted area is passed as separate corners.
                Transform tutorialButtonAnchorTransform = menuSystem.FooterButtonReferences.QuestButton.transform.root;
                // QuestIndex comes from this tutorial's own data; OnQuestButtonPressed reads it
                // again to find the same button.
                int questIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryUpgrade.QuestIndex;

                Button questButton = SingletonMonoBehaviour<MenuStoryQuest>.Instance.QuestSelectionMenu.GetQuestButton (questIndex);

				// The cast throws if the quest button's transform is not a RectTransform.
				RectTransform buttonTransform = (RectTransform)questButton.transform;
				// Converts the world position to screen pixels; the conversion to Vector2 drops
				// the z depth returned by WorldToScreenPoint.
				Vector2 buttonPosition = Camera.main.WorldToScreenPoint(buttonTransform.position);

				// Adds the rect's local min and max offsets to the screen point without applying
				// any canvas or transform scale, hence unscaled. Example: a button at screen (500,
				// 300) with rect min (-100, -40) and max (100, 40) gives corners (400, 260) and
				// (600, 340).
				Vector2 minUnscaledPosition = buttonPosition + buttonTransform.rect.min;
				Vector2 maxUnscaledPosition = buttonPosition + buttonTransform.rect.max;

				// Min and Max order the corners so the first is lower-left even if the rect has
				// negative width or height; ScreenToViewportPoint then maps pixels to the 0..1
				// range. On a full 1000 by 600 screen, the example corners become (0.4, 0.433) and
				// (0.6, 0.567).
				Vector2 scaledMinPosition = Camera.main.ScreenToViewportPoint(new Vector2(Mathf.Min(minUnscaledPosition.x, maxUnscaledPosition.x), Mathf.Min(minUnscaledPosition.y, maxUnscaledPosition.y)));
				Vector2 scaledMaxPosition = Camera.main.ScreenToViewportPoint(new Vector2(Mathf.Max(minUnscaledPosition.x, maxUnscaledPosition.x), Mathf.Max(minUnscaledPosition.y, maxUnscaledPosition.y)));

                tutorialButton.AttachTo3D (tutorialButtonAnchorTransform, scaledMinPosition, scaledMaxPosition);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnQuestButtonPressed);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveSelectQuest ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnQuestButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnQuestButtonPressed ()
            {
                int questIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryUpgrade.QuestIndex;

                // Looks the button up again by QuestIndex rather than keeping it from the enter
                // method, then forwards the click.
                SingletonMonoBehaviour<MenuStoryQuest>.Instance.QuestSelectionMenu.GetQuestButton (questIndex).onClick.Invoke ();

                // we're not waiting because we know the stuff loads fast.
                State = (int)TutorialState.StartQuest;
            }

            // WaitQuestBriefingMenuAppearance.
            private void OnEnterWaitQuestBriefingMenuAppearance ()
            {
                // Waiting for the callback only if the menu is not already showed.

                // Ideally, we should check whether it is actually the case, but let's simplify
                // the problem by just considering that it is the case.
                SingletonMonoBehaviour<MenuStoryQuest>.Instance.TutorialWatcherComponent.RegisterConsumableCallback (OnQuestBriefingMenuAppeared);

                // Disable the inputs from the menu.
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs ();
            }

            private void OnLeaveWaitQuestBriefingMenuAppearance ()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            /// <summary>
            /// Leads to StartQuest, the same state that OnQuestButtonPressed sets directly.
            /// </summary>
            private void OnQuestBriefingMenuAppeared ()
            {
                State = (int)TutorialState.StartQuest;
            }

            // StartQuest.
            private void OnEnterStartQuest ()
            {
                // Initializing tutorial button.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                // The target is the Play button of the quest briefing menu on the MenuStoryQuest
                // singleton.
                Transform buttonTransform = SingletonMonoBehaviour<MenuStoryQuest>.Instance.QuestBriefingMenu.PlayButton.transform;

                tutorialButton.Attach (buttonTransform);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnStartQuestButtonPressed);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveStartQuest ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnStartQuestButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnStartQuestButtonPressed ()
            {
                // Unlike the other press handlers, this one forwards no click to the Play button;
                // it goes on to the metascore warning popup instead.
                State = (int)TutorialState.ShowMetascoreWarning;
            }

            // ShowMetascoreWarning.
            private void OnEnterShowMetascoreWarning ()
            {
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

                // The popup is shown first so that its GoToMenuButton can serve as the attachment
                // target below.
                menuSystem.ShowMetascoreWarningPopup ();

                // Initializing tutorial button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Attach (menuSystem.MetascoreWarningPopup.GoToMenuButton.transform);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnUpgradeButtonPressed);
                // Registers ShowHeroMenu, which opens the hero page through the footer hero
                // button, as the popup's go-to-menu callback; the next state highlights a button
                // on that page.
                menuSystem.MetascoreWarningPopup.SetGoToMenuButtonCallback(ShowHeroMenu);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveShowMetascoreWarning ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnUpgradeButtonPressed);

                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

                menuSystem.EnableInputs ();
                // Hiding the popup in the leave method means that leaving this state by any path
                // also closes it.
                menuSystem.HideMetascoreWarningPopup ();
            }

            private void OnUpgradeButtonPressed ()
            {
                // Forwards the click to the popup's go-to-menu button before moving on to the
                // equipment step.
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.MetascoreWarningPopup.GoToMenuButton.onClick.Invoke ();
                State = (int)TutorialState.OpenEquipmentMenu;
            }

            private void ShowHeroMenu ()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.FooterButtonReferences.HeroButton.onClick.Invoke ();
            }


            // OpenEquipmentMenu.
            private void OnEnterOpenEquipmentMenu ()
            {
                // Initializing tutorial button.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                Transform buttonTransform = menuSystem.HeroPage.EquipButton.transform;

                tutorialButton.Attach (buttonTransform);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnEquipmentButtonPressed);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveOpenEquipmentMenu ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnEquipmentButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnEquipmentButtonPressed ()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.HeroPage.EquipButton.onClick.Invoke ();
                State = (int)TutorialState.OpenWeaponMenu;
            }

            // OpenWeaponMenu.
            private void OnEnterOpenWeaponMenu ()
            {
                // Initializing tutorial button.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;


                // This step targets the hero page's chest anchor, the same slot whose gear the
                // constructor checks.
                tutorialButton.Attach (menuSystem.HeroPage.AnchorChest.transform);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnWeaponMenuButtonPressed);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveOpenWeaponMenu ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnWeaponMenuButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnWeaponMenuButtonPressed ()
            {
                // Requires a Button component on the chest anchor; the click is forwarded to it
                // directly.
                Button weaponButton = SingletonMonoBehaviour<MightyMenuSystem>.Instance.HeroPage.AnchorChest.GetComponent<Button>();
                weaponButton.onClick.Invoke();
                // Goes straight to SelectWeapon without passing through WaitWeaponMenuAppearance.
                State = (int)TutorialState.SelectWeapon;
            }

            // WaitWeaponMenuAppearance.
            private void OnEnterWaitWeaponMenuAppearance ()
            {
                // Waiting for the callback.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                menuSystem.TutorialWatcherComponent.RegisterConsumableCallback (OnWeaponMenuAppeared);

                // Disable the inputs from the menu.
                menuSystem.DisableInputs ();
            }

            private void OnLeaveWaitWeaponMenuAppearance ()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnWeaponMenuAppeared ()
            {
                // Leads to SelectWeapon, the same state that OnWeaponMenuButtonPressed sets
                // directly.
                State = (int)TutorialState.SelectWeapon;
            }

            // SelectWeapon.
            private void OnEnterSelectWeapon ()
            {
                // Initializing tutorial button.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

                // WeaponIndex from this tutorial's data picks the card on the equipment page;
                // OnWeaponButtonPressed reads it again to find the same card.
                int equipmentCardIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryUpgrade.WeaponIndex;

                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Attach (menuSystem.EquipmentPage.GetCardButton (equipmentCardIndex).transform);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnWeaponButtonPressed);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveSelectWeapon ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnWeaponButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnWeaponButtonPressed ()
            {
                int equipmentCardIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryUpgrade.WeaponIndex;

                Button weaponButton = SingletonMonoBehaviour<MightyMenuSystem>.Instance.EquipmentPage.GetCardButton (equipmentCardIndex);

                weaponButton.onClick.Invoke ();
                State = (int)TutorialState.ShowWeaponInfo;
            }

            // ShowWeaponInfo.
            private void OnEnterShowWeaponInfo ()
            {
                // Initializing tutorial button.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

            MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
             
                // Targets the Info button in the equipment page's contextual menu.
                tutorialButton.Attach (menuSystem.EquipmentPage.ContextualMenuButtonReferences.InfoButton.transform);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnShowWeaponInfoButtonPressed);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveShowWeaponInfo ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnShowWeaponInfoButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnShowWeaponInfoButtonPressed ()
            {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EquipmentPage.ContextualMenuButtonReferences.InfoButton.onClick.Invoke ();
                State = (int)TutorialState.UpgradeWeapon;
            }


            // UpgradeWeapon.
            private void OnEnterUpgradeWeapon ()
            {
                // Initializing tutorial button.
                MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;

                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                // The upgrade button lives on the GearDetailsPopup singleton, not on the menu
                // system, so this step reads it from there.
                tutorialButton.Attach (SingletonMonoBehaviour<GearDetailsPopup>.Instance.UpgradeButtonComponentReference.UpgradeButtonReference.transform);
                tutorialButton.Activate ();

                tutorialButton.ButtonClickedEvent.AddListener(OnUpgradeWeaponButtonPressed);

                menuSystem.DisableInputs ();
            }

            private void OnLeaveUpgradeWeapon ()
            {
                // Deinitializing button.
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

                tutorialButton.Deactivate ();
                tutorialButton.Detach ();

                tutorialButton.ButtonClickedEvent.RemoveListener(OnUpgradeWeaponButtonPressed);

                SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
            }

            private void OnUpgradeWeaponButtonPressed ()
            {
                // Forwarding this click is the last player action; TutorialCompleted follows
                // immediately.
                SingletonMonoBehaviour<GearDetailsPopup>.Instance.UpgradeButtonComponentReference.UpgradeButtonReference.onClick.Invoke ();
                State = (int)TutorialState.TutorialCompleted;
            }


            // TutorialCompleted.
            private void OnEnterTutorialCompleted ()
            {
                // Reached either from the upgrade step or directly from the constructor when the
                // tutorial is skipped, so completion is recorded in both cases.
                m_tutorialRef.CompleteTutorial ();
                SingletonMonoBehaviour<MainProcess>.Instance.AndroidBackButton.enabled = true;
            }
		}

		/// <summary>
		/// Each value is cast to int for InitialState and State. The numbers follow declaration
		/// order, not the order in which the states are visited, which the handlers set.
		/// </summary>
		private enum TutorialState
		{
			GoToNextQuest = 0,
			WaitCampaignMenuAppearanceFromShortcut = 1,
			WaitMenuSystemInitialization = 2,
			OpenQuestMenu = 3,
			OpenCampaignMenu = 4,
			WaitCampaignMenuAppearance = 5,
			SelectDungeon = 6,
			WaitQuestSelectionMenuAppearance = 7,
			SelectQuest = 8,
			WaitQuestBriefingMenuAppearance = 9,
			StartQuest = 10,
			ShowMetascoreWarning = 11,
			OpenEquipmentMenu = 12,
			OpenWeaponMenu = 13,
			WaitWeaponMenuAppearance = 14,
			SelectWeapon = 15,
			ShowWeaponInfo = 16,
			UpgradeWeapon = 17,
			TutorialCompleted = 18,
		}
	}
}
