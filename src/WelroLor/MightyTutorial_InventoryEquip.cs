/*
 * Walks the player through equipping a weapon by moving a shared tutorial highlight button from
 * one menu control to the next. A nested state machine built from the TutorialState enum drives
 * the steps. For each step, an OnEnter method attaches the button to a target control, activates
 * it, subscribes a click handler and disables menu input, and the matching OnLeave method reverses
 * all four. Each click handler forwards the press to the real UI button, then sets State to the
 * next step, so the steps follow enum order. Two states instead wait for a callback from the
 * menu's tutorial watcher, and reaching TutorialCompleted calls CompleteTutorial.
 */
namespace WelroLor
{
	using Rendavio;
	using UnityEngine.Events;

	/// <summary>
	/// Invnetory_Equip tutorial. Prompt will moves as follow:
	/// Hero button --> Equipment button --> Weapon tab button --> select weapon --> Equip weapon.
	/// </summary>
	public sealed class MightyTutorial_InventoryEquip : MightyTutorial
	{
		/// <summary>
		/// TutorialState.
		/// </summary>
		private enum TutorialState
		{
			/// <summary>
			/// Starting state unless the skip flag is set; it leaves only when the menu's tutorial
			/// watcher invokes OnMenuSystemInitialized.
			/// </summary>
			WaitMenuSystemInitialization,
			OpenHeroMenu,
			OpenEquipmentMenu,
			OpenWeaponMenu,
			/// <summary>
			/// This step attaches no tutorial button; it only waits for the watcher callback, with
			/// input disabled so nothing can be pressed before the weapon list exists.
			/// </summary>
			WaitWeaponMenuAppearance,
			SelectWeapon,
			EquipWeapon,
			TutorialCompleted
		}

		public MightyTutorial_InventoryEquip(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting)
		: base(managerReference, shouldSkipSceneInitilizationWaiting)
		{
		}

		/// <summary>
		/// Determines whether this instance is primary tutorial.
		/// </summary>
		/// <returns><c>true</c> if this instance is primary tutorial; otherwise, <c>false</c>.</returns>
		public override bool IsPrimaryTutorial()
		{
			return true;
		}

		/// <summary>
		/// Determines whether this instance is tutorial ready.
		/// </summary>
		/// <returns><c>true</c> if this instance is tutorial ready; otherwise, <c>false</c>.</returns>
		public override bool IsTutorialReady()
		{
			// Every state handler reads MightyMenuSystem.Instance, so the tutorial is ready only
			// once that menu system exists.
			return MightyMenuSystem.IsCreated();
		}

		public override int GetTutorialId()
		{
			// The id is the TutorialPrimary value cast to int.
			return (int)TutorialPrimary.InventoryEquip;
		}

		/// <summary>
		/// TutorialFSM class.
		/// </summary>
		private sealed class TutorialFSM : FlexibleFSM
		{
			/// <summary>
			/// Back-reference used to reach the manager's shared button and tutorial data, and to
			/// call CompleteTutorial at the end.
			/// </summary>
			private MightyTutorial_InventoryEquip m_tutorialRef;

			public TutorialFSM(MightyTutorial_InventoryEquip tutorialRef, bool shouldSkipSceneInitilizationWaiting)
			{
				m_tutorialRef = tutorialRef;
				// States are created before InitialState is set, so the int casts used below match
				// the created states.
				CreateStatesFromEnum(typeof(TutorialState));

				// With the flag set, the menu system is taken as already initialized and the wait
				// state is never entered.
				if (shouldSkipSceneInitilizationWaiting)
				{
					InitialState = (int)TutorialState.OpenHeroMenu;
				}
				else
				{
					InitialState = (int)TutorialState.WaitMenuSystemInitialization;
				}
			}

			private void OnEnterWaitMenuSystemInitialization()
			{
				MightyMenuSystem menuInstance = MightyMenuSystem.Instance;
				// The registered callback moves the machine to OpenHeroMenu.
				menuInstance.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
			}

			private void OnMenuSystemInitialized()
			{
				State = (int)TutorialState.OpenHeroMenu;
			}

			private void OnEnterOpenHeroMenu()
			{
				MightyMenuSystem menuInstance = MightyMenuSystem.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(menuInstance.FooterButtonReferences.HeroButton.transform);
				tutorialButton.Activate();
				// The same button object is reused by every step, so OnLeaveOpenHeroMenu must
				// remove this listener; otherwise later clicks would also run this handler.
				tutorialButton.ButtonClickedEvent.AddListener(OnFooterHeroButtonPressed);

				//disable input, so no other buttons can be pressed
				menuInstance.DisableInputs();
			}

			private void OnLeaveOpenHeroMenu()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// Teardown mirrors OnEnterOpenHeroMenu: hide, unparent, unsubscribe, then
				// re-enable input.
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnFooterHeroButtonPressed);

				MightyMenuSystem.Instance.EnableInputs();
			}

			private void OnFooterHeroButtonPressed()
			{
				// Input is disabled and the highlight sits over the real Hero button, so the press
				// is forwarded by invoking that button's onClick before the state changes.
				MightyMenuSystem.Instance.FooterButtonReferences.HeroButton.onClick.Invoke();
				State = (int)TutorialState.OpenEquipmentMenu;
			}

			private void OnEnterOpenEquipmentMenu()
			{
				MightyMenuSystem heroMenu = MightyMenuSystem.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(heroMenu.HeroPage.EquipButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnEquipmentButtonPressed);

				//disable input, so no other buttons can be pressed
				heroMenu.DisableInputs();
			}

			private void OnLeaveOpenEquipmentMenu()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnEquipmentButtonPressed);

				MightyMenuSystem.Instance.EnableInputs();
			}

			private void OnEquipmentButtonPressed()
			{
				MightyMenuSystem.Instance.HeroPage.EquipButton.onClick.Invoke();
				State = (int)TutorialState.OpenWeaponMenu;
			}

			private void OnEnterOpenWeaponMenu()
			{
				MightyMenuSystem menuInstance = MightyMenuSystem.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// The weapon tab is reached through AnchorChest; its Button component is fetched
				// only when the highlight is clicked.
				tutorialButton.Attach(menuInstance.HeroPage.AnchorChest.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnWeaponMenuButtonPressed);

				//disable input, so no other buttons can be pressed
				menuInstance.DisableInputs();
			}

			private void OnLeaveOpenWeaponMenu()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnWeaponMenuButtonPressed);

				MightyMenuSystem.Instance.EnableInputs();
			}

			private void OnWeaponMenuButtonPressed()
			{
				UnityEngine.UI.Button button = MightyMenuSystem.Instance.HeroPage.AnchorChest.GetComponent<UnityEngine.UI.Button>();
				button.onClick.Invoke();

				State = (int)TutorialState.WaitWeaponMenuAppearance;
			}

			private void OnEnterWaitWeaponMenuAppearance()
			{
				MightyMenuSystem menuInstance = MightyMenuSystem.Instance;
				// Same watcher as the startup wait, used here to learn when the weapon menu has
				// appeared.
				menuInstance.TutorialWatcherComponent.RegisterConsumableCallback(OnWeaponMenuAppeared);

				//disable input, so no other buttons can be pressed
				menuInstance.DisableInputs();
			}

			private void OnLeaveWaitWeaponMenuAppearance()
			{
				// Only input needs restoring, since this state attached no button or listener.
				MightyMenuSystem.Instance.EnableInputs();
			}

			private void OnWeaponMenuAppeared()
			{
				State = (int)TutorialState.SelectWeapon;
			}

			private void OnEnterSelectWeapon()
			{
				MightyMenuSystem equipmentMenu = MightyMenuSystem.Instance;
				// WeaponIndex from the tutorial data picks the card to highlight;
				// OnWeaponButtonPressed reads it again, so both refer to the same card as long as
				// the data is unchanged.
				int weaponSlotIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryEquip.WeaponIndex;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Attach(equipmentMenu.EquipmentPage.GetCardButton(weaponSlotIndex).transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnWeaponButtonPressed);

				//disable input, so no other buttons can be pressed
				equipmentMenu.DisableInputs();
			}

			private void OnLeaveSelectWeapon()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnWeaponButtonPressed);

				MightyMenuSystem.Instance.EnableInputs();
			}

			private void OnWeaponButtonPressed()
			{
				var weaponSlotIndex = m_tutorialRef.TutorialManager.TutorialsData.Primary_InventoryEquip.WeaponIndex;
				var weaponSlot = MightyMenuSystem.Instance.EquipmentPage.GetCardButton(weaponSlotIndex);
				weaponSlot.onClick.Invoke();
				State = (int)TutorialState.EquipWeapon;
			}

			private void OnEnterEquipWeapon()
			{
				MightyMenuSystem menuInstance = MightyMenuSystem.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				// The highlight moves to the Equip button of the contextual menu that opens after
				// a card is selected.
				tutorialButton.Attach(menuInstance.EquipmentPage.ContextualMenuButtonReferences.EquipButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnEquipWeaponButtonPressed);

				//disable input, so no other buttons can be pressed
				menuInstance.DisableInputs();
			}

			private void OnLeaveEquipWeapon()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnEquipWeaponButtonPressed);

				MightyMenuSystem.Instance.EnableInputs();
			}

			private void OnEquipWeaponButtonPressed()
			{
				MightyMenuSystem.Instance.EquipmentPage.ContextualMenuButtonReferences.EquipButton.onClick.Invoke();
				// Clicking the real Equip button first means the weapon is equipped before the
				// tutorial is marked complete.
				State = (int)TutorialState.TutorialCompleted;
			}

			private void OnEnterTutorialCompleted()
			{
				// Completion is handed back to the outer tutorial; this state has no leave step,
				// so nothing is attached at this point.
				m_tutorialRef.CompleteTutorial();
			}
		}

		protected override Rendavio.FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting)
		{
			// Passes this tutorial as the back-reference and forwards the skip flag that picks the
			// initial state.
			return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
		}
	}
}
