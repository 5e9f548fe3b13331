/*
 * Drives the dungeon-selection primary tutorial as a state machine that walks the player from the
 * footer quest button, through the campaign menu and a castle on the metagame map, to a quest and
 * then its play button. Each interactive state anchors the manager's shared tutorial button over
 * the real control, activates it, listens for its click and disables the menu system's inputs. The
 * matching leave handler deactivates, detaches and unsubscribes the button and enables inputs
 * again. A click on the tutorial button invokes the real control's onClick or action and then sets
 * the next state, while wait states register a one-shot watcher callback and advance when the menu
 * reports the milestone. The castle and quest are chosen by indices in the tutorials data.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;


namespace WelroLor
{
    public sealed class MightyTutorial_DungeonSelection : MightyTutorial
    {
        /// <summary>
        /// Listed in the order the tutorial visits them; the FSM's states are created from these
        /// members.
        /// </summary>
        private enum TutorialState { WaitMenuSystemInitialization, OpenQuestMenu, OpenCampaignMenu, WaitCampaignMenuAppearance, SelectDungeon, WaitQuestSelectionMenuAppearance, SelectQuest, WaitQuestBriefingMenuAppearance, StartQuest, TutorialCompleted };
        private sealed class TutorialFSM : FlexibleFSM
        {
            private MightyTutorial_DungeonSelection m_tutorialRef;


            /// <summary>
            /// The flag comes from the manager: StartNextTutorial passes true, and a plain
            /// StartPrimaryTutorial call passes false.
            /// </summary>
            public TutorialFSM(MightyTutorial_DungeonSelection tutorialRef, bool shouldSkipSceneInitilizationWaiting)
                : base()
            {
                m_tutorialRef = tutorialRef;
                CreateStatesFromEnum(typeof(TutorialState));

                // When skipping the start-up wait, the first state is OpenQuestMenu. Otherwise it
                // waits for the menu system and then moves on to OpenQuestMenu.
                if (shouldSkipSceneInitilizationWaiting == true)
                {
                    this.InitialState = (int)TutorialState.OpenQuestMenu;
                }
                else
                {
                    this.InitialState = (int)TutorialState.WaitMenuSystemInitialization;
                }
            }


            private void OnEnterWaitMenuSystemInitialization()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // The watcher holds a single callback, so this registration replaces any earlier
                // one still pending on the menu system.
                menuSystem.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
            }
            private void OnMenuSystemInitialized()
            {
                this.State = (int)TutorialState.OpenQuestMenu;
            }

            private void OnEnterOpenQuestMenu()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Attach(menuSystem.FooterButtonReferences.QuestButton.transform);
                tutorialButton.Activate();
                // The listener is added on enter and removed in OnLeaveOpenQuestMenu, so the
                // shared button does not keep handlers from earlier steps.
                tutorialButton.ButtonClickedEvent.AddListener(OnFooterQuestButtonPressed);


                // Menu inputs stay off until the leave handler turns them back on.
                MightyMenuSystem.Instance.DisableInputs();
            }
            private void OnLeaveOpenQuestMenu()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnFooterQuestButtonPressed);


                MightyMenuSystem.Instance.EnableInputs();
            }
            private void OnFooterQuestButtonPressed()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // Runs the real quest button's handler as if it had been pressed, then moves on to
                // the campaign step.
                menuSystem.FooterButtonReferences.QuestButton.onClick.Invoke();
                this.State = (int)TutorialState.OpenCampaignMenu;
            }

            private void OnEnterOpenCampaignMenu()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Attach(menuSystem.CampaignButton.transform);
                tutorialButton.Activate();
                tutorialButton.ButtonClickedEvent.AddListener(OnCampaignButtonPressed);


                MightyMenuSystem.Instance.DisableInputs();
            }
            private void OnLeaveOpenCampaignMenu()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnCampaignButtonPressed);


                MightyMenuSystem.Instance.EnableInputs();
            }
            private void OnCampaignButtonPressed()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // Opens the campaign through its real button, then waits for the campaign menu to
                // report that it appeared.
                menuSystem.CampaignButton.onClick.Invoke();
                this.State = (int)TutorialState.WaitCampaignMenuAppearance;
            }

            private void OnEnterWaitCampaignMenuAppearance()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                menuSystem.TutorialWatcherComponent.RegisterConsumableCallback(OnCampaignMenuAppeared);
                // Inputs stay disabled for the whole wait, until the campaign menu reports that it
                // appeared.
                menuSystem.DisableInputs();
            }
            private void OnLeaveWaitCampaignMenuAppearance()
            {
                MightyMenuSystem.Instance.EnableInputs();
            }
            private void OnCampaignMenuAppeared()
            {
                this.State = (int)TutorialState.SelectDungeon;
            }

            private void OnEnterSelectDungeon()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // CastleIndex indexes m_storyCastles both here and in OnDungeonButtonPressed, so
                // it must be a valid index into that array.
                int castleIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_DungeonSelection.CastleIndex;
                // The root of the footer hierarchy serves as parent, although the target castle
                // sits on the 3D map rather than in the footer.
                Transform footerButtonParent = menuSystem.FooterButtonReferences.QuestButton.transform.root;
                Vector2 targetCastlePivot, targetCastleVisibilityTreshold;
                // Fetches the castle's pivot and visibility threshold, which are passed on to
                // AttachTo3D.
                menuSystem.MightyMetagame.m_storyCastles[castleIndex].menuCastle.GetTransform2D(out targetCastlePivot, out targetCastleVisibilityTreshold);
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.AttachTo3D(footerButtonParent, targetCastlePivot, targetCastleVisibilityTreshold);
                tutorialButton.Activate();
                tutorialButton.ButtonClickedEvent.AddListener(OnDungeonButtonPressed);


                menuSystem.DisableInputs();
            }
            private void OnLeaveSelectDungeon()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnDungeonButtonPressed);


                MightyMenuSystem.Instance.EnableInputs();
            }
            private void OnDungeonButtonPressed()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // Unlike the other steps, no real button is invoked here: the release sound is
                // played and the configured castle's quest selection is shown directly.
                menuSystem.MainMenuAudio.PlayButtonReleased(false);
                int castleIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_DungeonSelection.CastleIndex;
                menuSystem.ShowQuestSelection(menuSystem.MightyMetagame.m_storyCastles[castleIndex].castleData);
                this.State = (int)TutorialState.WaitQuestSelectionMenuAppearance;
            }

            private void OnEnterWaitQuestSelectionMenuAppearance()
            {
                // No watcher is used: entering this state moves to SelectQuest at once.
                this.OnQuestSelectionMenuAppeared();
            }
            private void OnLeaveWaitQuestSelectionMenuAppearance()
            {
            }
            private void OnQuestSelectionMenuAppeared()
            {
                this.State = (int)TutorialState.SelectQuest;
            }

            private void OnEnterSelectQuest()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;
                // QuestIndex selects the quest button both here and in OnQuestButtonPressed.
                int questIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_DungeonSelection.QuestIndex;
                Transform footerButtonParent = menuSystem.FooterButtonReferences.QuestButton.transform.root;


                //Convert local pivot into world screen space
                Button targetQuestButton = MenuStoryQuest.Instance.QuestSelectionMenu.GetQuestButton(questIndex);
                RectTransform targetQuestButtonTransform = (RectTransform)targetQuestButton.transform;
                // Example: a button whose pivot lands at screen (400, 300), with rect min (-50,
                // -20) and max (50, 20), spans (350, 280) to (450, 320) on screen.
                Vector2 targetQuestButtonScreenPosition = Camera.main.WorldToScreenPoint(targetQuestButtonTransform.position);
                Vector2 targetQuestButtonScreenRectMin = targetQuestButtonScreenPosition + targetQuestButtonTransform.rect.min;
                Vector2 targetQuestButtonScreenRectMax = targetQuestButtonScreenPosition + targetQuestButtonTransform.rect.max;


                //Convert world screen space into viewport space [0, 1]
                Vector2 targetQuestRectMin = Camera.main.ScreenToViewportPoint(new Vector2(Mathf.Min(targetQuestButtonScreenRectMin.x, targetQuestButtonScreenRectMax.x), Mathf.Min(targetQuestButtonScreenRectMin.y, targetQuestButtonScreenRectMax.y)));
                Vector2 targetQuestRectMax = Camera.main.ScreenToViewportPoint(new Vector2(Mathf.Max(targetQuestButtonScreenRectMin.x, targetQuestButtonScreenRectMax.x), Mathf.Max(targetQuestButtonScreenRectMin.y, targetQuestButtonScreenRectMax.y)));
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                // Uses the same 3D attachment as the castle step, here given the quest button's
                // viewport bounds.
                tutorialButton.AttachTo3D(footerButtonParent, targetQuestRectMin, targetQuestRectMax);
                tutorialButton.Activate();
                tutorialButton.ButtonClickedEvent.AddListener(OnQuestButtonPressed);


                menuSystem.DisableInputs();
            }
            private void OnLeaveSelectQuest()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnQuestButtonPressed);


                MightyMenuSystem.Instance.EnableInputs();
            }
            private void OnQuestButtonPressed()
            {
                int questIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_DungeonSelection.QuestIndex;
                MenuStoryQuest questMenu = MenuStoryQuest.Instance;
                questMenu.QuestSelectionMenu.GetQuestButton(questIndex).onClick.Invoke();
                this.State = (int)TutorialState.StartQuest;
            }

            /// <summary>
            /// Listens on the quest menu's own watcher, not the menu system's, for the briefing
            /// menu, with inputs disabled during the wait.
            /// </summary>
            private void OnEnterWaitQuestBriefingMenuAppearance()
            {
                MenuStoryQuest.Instance.TutorialWatcherComponent.RegisterConsumableCallback(OnQuestBriefingMenuAppeared);
                MightyMenuSystem.Instance.DisableInputs();
            }
            private void OnLeaveWaitQuestBriefingMenuAppearance()
            {
                MightyMenuSystem.Instance.EnableInputs();
            }
            private void OnQuestBriefingMenuAppeared()
            {
                this.State = (int)TutorialState.StartQuest;
            }

            private void OnEnterStartQuest()
            {
                MightyMenuSystem menuSystem = MightyMenuSystem.Instance;


                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                // The play button belongs to the briefing menu of MenuStoryQuest.
                tutorialButton.Attach(MenuStoryQuest.Instance.QuestBriefingMenu.PlayButton.transform);
                tutorialButton.Activate();
                tutorialButton.ButtonClickedEvent.AddListener(OnStartQuestButtonPressed);


                menuSystem.DisableInputs();
            }
            private void OnLeaveStartQuest()
            {
                MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
                tutorialButton.Deactivate();
                tutorialButton.Detach();
                tutorialButton.ButtonClickedEvent.RemoveListener(OnStartQuestButtonPressed);


                MightyMenuSystem.Instance.EnableInputs();
            }
            private void OnStartQuestButtonPressed()
            {
                MenuStoryQuest questMenu = MenuStoryQuest.Instance;
                questMenu.QuestBriefingMenu.PlayButton.onClick.Invoke();
                // The last transition; entering TutorialCompleted records completion.
                this.State = (int)TutorialState.TutorialCompleted;
            }

            private void OnEnterTutorialCompleted()
            {
                // Hands completion to the owning tutorial.
                m_tutorialRef.CompleteTutorial();
            }
        }

        public MightyTutorial_DungeonSelection(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting)
            : base(managerReference, shouldSkipSceneInitilizationWaiting)
        {
        }

        public override bool IsPrimaryTutorial()
        {
            return true;
        }
        /// <summary>
        /// The manager starts this tutorial only when this returns true, that is once the menu
        /// system singleton exists.
        /// </summary>
        public override bool IsTutorialReady()
        {
            return MightyMenuSystem.IsCreated();
        }
        public override int GetTutorialId()
        {
            return (int)TutorialPrimary.DungeonSelection;
        }

        /// <summary>
        /// Builds the nested FSM and passes the skip flag through, which picks its initial state.
        /// </summary>
        protected override FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting)
        {
            return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
        }
    }
}
