/*
 * Guides a player who has completed the first normal-difficulty quest of the first castle through
 * equipping a gear drop on the drop-opening screen. The nested TutorialFSM starts by waiting for
 * the menu system, then for MightyDropOpening to finish its start initialization. If that screen's
 * object is inactive, the tutorial completes at once and the manager is asked to start a primary
 * tutorial. Otherwise it waits for the chest to open and the drops to appear, then highlights the
 * first drop card and next the equip button of GearDetailsPopup. Each enter method attaches the
 * shared tutorial button and disables menu inputs, and each leave method undoes this.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public sealed class MightyTutorial_ShortcutEquip : MightyTutorial
	{
		public MightyTutorial_ShortcutEquip (MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting) : base (managerReference, shouldSkipSceneInitilizationWaiting)
		{
		}

		public override bool IsPrimaryTutorial ()
		{
			return true;
		}

		public override bool IsTutorialReady ()
		{
            // Both singletons have to exist before the story data and the profile can be read.
            if (!SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() || !SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
            {
                return false;
            }

            MightyGlobalData globalData = SingletonMonoBehaviour<MightyGlobalData>.Instance;

            string castleId = globalData.StoryData.GetCastle(0).CastleId;

            // Ready only once quest index 0 of castle 0 has been completed on NORMAL difficulty.
            return globalData.PlayerProfile.IsStoryQuestCompleted(castleId, StoryCastleDifficulty.NORMAL, 0);
		}

		public override int GetTutorialId ()
		{
			return (int)TutorialPrimary.ShortcutEquip;
		}

		protected override FlexibleFSM CreateFSM (bool shouldSkipSceneInitilizationWaiting)
		{
			return new TutorialFSM (this, shouldSkipSceneInitilizationWaiting);
		}

		private sealed class TutorialFSM : FlexibleFSM
		{
			/// <summary>
			/// Back-reference to the owning tutorial, used for the shared tutorial button, the
			/// manager reference and CompleteTutorial.
			/// </summary>
			private MightyTutorial_ShortcutEquip m_tutorialRef;


			public TutorialFSM (MightyTutorial_ShortcutEquip tutorialRef, bool shouldSkipSceneInitilizationWaiting)
			{
				m_tutorialRef = tutorialRef;
                CreateStatesFromEnum(typeof(TutorialState));
				
				// Every run begins by waiting for the menu system, whatever the skip flag.
				InitialState = (int)TutorialState.WaitMenuSystemInitialization;
			}

            // WaitMenuSystemInitialization.
            private void OnEnterWaitMenuSystemInitialization ()
            {
                // Waiting for the callback.
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.RegisterConsumableCallback (OnMenuSystemInitialized);
            }

            private void OnMenuSystemInitialized ()
            {
                State = (int)TutorialState.WaitDropOpeningInitialization;
            }

			// WaitDropOpeningInitialization
			private void OnEnterWaitDropOpeningInitialization ()
			{
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;

				// If start initialization is already done, the handler runs at once; otherwise the
				// drop opening's watcher calls it later.
				if (dropOpening.IsStartInitializationDone ())
                {
					OnDropOpeningInitialized ();
                }
                else
                {
					dropOpening.TutorialWatcherComponent.RegisterConsumableCallback (OnDropOpeningInitialized);
				}
			}

			private void OnDropOpeningInitialized ()
			{
                // If the menu is deactivated, we override the status of the tutorial.
                if (!SingletonMonoBehaviour<MightyDropOpening>.Instance.gameObject.activeSelf)
                {
                    // Avoiding the firing of callbacks.
                    State = (int)TutorialState.TutorialCompleted;
                    // State is set to TutorialCompleted first, so this tutorial is already marked
                    // complete when the manager's StartPrimaryTutorial is called with false and
                    // the menu watcher's milestone is reported.
                    m_tutorialRef.m_managerReference.StartPrimaryTutorial(false);

                    SingletonMonoBehaviour<MightyMenuSystem>.Instance.TutorialWatcherComponent.OnTutorialMilestoneReached();
                }
                else
                {
                    // The screen is active, so the flow waits for the chest to be opened.
                    State = (int)TutorialState.OpenChest;
                }
			}

			// OpenChest
			private void OnEnterOpenChest ()
            {
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;

				// Just waiting.
				dropOpening.TutorialWatcherComponent.RegisterConsumableCallback (OnChestOpened);
			}

			private void OnChestOpened ()
			{
				State = (int)TutorialState.WaitGearDropsAppearance;
			}

			// WaitGearDropsAppearance
			private void OnEnterWaitGearDropsAppearance ()
			{
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;

				// Waiting for the callback.
				dropOpening.TutorialWatcherComponent.RegisterConsumableCallback (OnGearDropsAppeared);

				// Disable the inputs from the menu.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs ();
			}

			private void OnLeaveWaitGearDropsAppearance ()
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
			}

			private void OnGearDropsAppeared ()
			{
				State = (int)TutorialState.SelectGearDrop;
			}

			// SelectGearDrop
			private void OnEnterSelectGearDrop ()
			{
				// Initializing tutorial button.
                MightyCard gearCard = FindGearDrop();

				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

				// FindGearDrop is called again in the press handler; both calls read index 0, so
				// they target the same card.
				tutorialButton.Attach (gearCard.transform);
				tutorialButton.Activate ();

				tutorialButton.ButtonClickedEvent.AddListener(OnGearDropButtonPressed);

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs ();
			}

			private void OnLeaveSelectGearDrop ()
			{
				// Deinitializing button.
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

				tutorialButton.Deactivate ();
				tutorialButton.Detach ();

				tutorialButton.ButtonClickedEvent.RemoveListener(OnGearDropButtonPressed);

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
			}

			private void OnGearDropButtonPressed ()
			{
                MightyCard gearCard = FindGearDrop();

                // Forwards the click through the card's Button, then moves to the equip step on
                // GearDetailsPopup.
                gearCard.Button.onClick.Invoke();
				State = (int)TutorialState.EquipGear;
			}

            private MightyCard FindGearDrop()
            {
                MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;

                // Always the first entry of MightyCardButtons; an empty array would throw here.
                return dropOpening.MightyCardButtons[0];
            }

			// EquipGear
			private void OnEnterEquipGear ()
			{
				// Initializing tutorial button.
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

				// The equip button belongs to the GearDetailsPopup singleton, not to the menu
				// system.
				tutorialButton.Attach (SingletonMonoBehaviour<GearDetailsPopup>.Instance.EquipButton.transform);
				tutorialButton.Activate ();

				tutorialButton.ButtonClickedEvent.AddListener(OnEquipButtonPressed);

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs ();
			}

			private void OnLeaveEquipGear ()
			{
				// Deinitializing button.
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

				tutorialButton.Deactivate ();
				tutorialButton.Detach ();

				tutorialButton.ButtonClickedEvent.RemoveListener(OnEquipButtonPressed);

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs ();
			}

			private void OnEquipButtonPressed ()
			{
				SingletonMonoBehaviour<GearDetailsPopup>.Instance.EquipButton.onClick.Invoke ();
				State = (int)TutorialState.TutorialCompleted;
			}

			// TutorialCompleted.
			private void OnEnterTutorialCompleted ()
			{
				// Reached either from the equip step or from OnDropOpeningInitialized when the
				// drop-opening screen is inactive.
				m_tutorialRef.CompleteTutorial ();
			}
		}

		/// <summary>
		/// Values are cast to int for InitialState and State.
		/// </summary>
		private enum TutorialState
		{
			OverrideRewardPack = 0,
			WaitMenuSystemInitialization = 1,
			WaitDropOpeningInitialization = 2,
			OpenChest = 3,
			WaitGearDropsAppearance = 4,
			SelectGearDrop = 5,
			EquipGear = 6,
			TutorialCompleted = 7,
		}
	}
}
