/*
 * Runs the rewards tutorial that follows the first dungeon. If the player profile holds no reward
 * pack, the first state resets the player's progress and builds a pack from the first dungeon's
 * quest. The FSM then waits for the menu system and the drop-opening screen to initialize, then
 * for the chest to open and the footer to appear, and finally completes. Each transition comes
 * from a one-shot callback registered on a watcher component or from a tutorial button. States
 * that disable menu inputs on entry re-enable them on leave.
 */
using Rendavio;


namespace WelroLor
{
	public sealed class MightyTutorial_FirstDungeonRewards : MightyTutorial
	{
		public MightyTutorial_FirstDungeonRewards(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting) : base(managerReference, shouldSkipSceneInitilizationWaiting)
		{
		}


		public override bool IsPrimaryTutorial()
		{
			return true;
		}


		/// <summary>
		/// Ready once the MightyMenuSystem singleton exists, since most states read it or its
		/// watcher.
		/// </summary>
		public override bool IsTutorialReady()
		{
			return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated();
		}


		public override int GetTutorialId()
		{
			return (int)TutorialPrimary.FirstDungeonRewards;
		}


		protected override FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting)
		{
			return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
		}


		private enum TutorialState : int
		{
			OverrideRewardPack = 0,
			WaitMenuSystemInitialization,
			WaitDropOpeningInitialization,
			WaitGearDropsAppearance,
			SkipGearDrops,
			WaitLevelUpAppearance,
			SkipLevelUp,
			OpenChest,
			WaitFooterAppearance,
			TutorialCompleted,
		}


		private sealed class TutorialFSM : FlexibleFSM
		{
			public TutorialFSM(MightyTutorial_FirstDungeonRewards tutorialRef, bool shouldSkipSceneInitilizationWaiting) : base()
			{
				m_tutorialRef = tutorialRef;


				this.CreateStatesFromEnum(typeof(TutorialState));


				// Unlike the dungeon tutorial, this one starts at the enum's first member.
				InitialState = (int)TutorialState.OverrideRewardPack;
			}


			/// <summary>
			/// A pack is built only when the collection is empty, so an existing pending pack is
			/// kept as is and never duplicated. The state then advances at once.
			/// </summary>
			private void OnEnterOverrideRewardPack()
			{
				RewardPackCollection rewardPacks = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.RewardPacks;
				int rewardPackCount = rewardPacks.Count;
				if (rewardPackCount == 0)
				{
					rewardPacks.Add(CreateRewardPack());
				}


				State = (int)TutorialState.WaitMenuSystemInitialization;
			}


			/// <summary>
			/// Resets experience and resources, removes unequipped stashed gear and clears the
			/// charge and spell skill slots before building the pack, so the pack is granted
			/// against a reset profile.
			/// </summary>
			private RewardPack CreateRewardPack()
			{
				MightyTutorialManager tutorialManager = m_tutorialRef.TutorialManager;
				MightyTutorialsData tutorialsData = tutorialManager.TutorialsData;

				CastleData casteData = tutorialsData.Primary_FirstDungeon.Castle;
				// QuestIndex from the data is cast to int to index the castle's quest list.
				QuestData questData = casteData.Quests[(int)tutorialsData.Primary_FirstDungeon.QuestIndex];


				MightyPlayerProfile playerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
				playerProfile.Experience.Reset();
				playerProfile.Resources.Reset();

				// Walks every gear slot from the first through the last, so the enum order must keep
				// those slots contiguous.
				for (int i = (int)GearSlot.Helmet; i <= (int)GearSlot.OffHand; ++i)
				{
					System.Collections.Generic.List<Gear> gears = playerProfile.Stash.GetStashedGears((GearSlot)i);
					int gearCount = gears.Count;
					for (int j = 0; j < gearCount; ++j)
					{
						Gear gear = gears[j];

						if (!playerProfile.Stash.IsStuffEquipped(gear))
						{
							playerProfile.Stash.RemoveStuffFromStash(gear);
						}
					}
				}

				playerProfile.EquippedSkills[(int)Entity.SkillIndex.CHARGE_SKILL] = null;
				playerProfile.EquippedSkills[(int)Entity.SkillIndex.SPELL_SKILL] = null;


				RewardPack rewardPack = new RewardPack();
				// The pack is tagged with the RewardSourceGUID configured for the first dungeon.
				rewardPack.Initialize(tutorialsData.Primary_FirstDungeon.RewardSourceGUID);


				MightyDropDefinition[] dropDefinitions = questData.GetDropDefinitions(StoryCastleDifficulty.NORMAL);
				System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<DropDescription, int>> dropTables = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<DropDescription, int>>();
				for (int i = 0; i < dropDefinitions.Length; ++i)
				{
					// The dictionary is reused and filled by reference, so it is cleared before
					// each definition so that only that definition's tables are walked.
					dropTables.Clear();

					MightyDropTable.RecursiveGetDropsFromId(dropDefinitions[i].DropTableName, ref dropTables);

					foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.Dictionary<DropDescription, int>> dropTable in dropTables)
					{
						foreach (System.Collections.Generic.KeyValuePair<DropDescription, int> dropDescriptionPair in dropTable.Value)
						{
							DropDescription dropDescription = dropDescriptionPair.Key;

							// Only entries marked TutorialNotFinished are taken, at their listed
							// amounts; any id for which Drop.GetDrop returns null is skipped.
							if (dropDescription.ConditionalRule == DropTableConditionalRule.TutorialNotFinished)
							{
								Drop dropReference = Drop.GetDrop(dropDescription.ID, dropDescription.Amount);
								if (dropReference != null)
								{
									rewardPack.GatherDrop(dropReference);
								}
							}
						}
					}
				}

				System.Collections.Generic.List<StoryObjective> dungeonObjectives = questData.DungeonObjectives;
				int objectiveCount = dungeonObjectives.Count;
				for (int i = 0; i < objectiveCount; ++i)
				{
					StoryObjective dungeonObjective = dungeonObjectives[i];
					System.Collections.Generic.List<Drop> objectiveRewards = dungeonObjective.ObjectiveDrops;
					int rewardCount = objectiveRewards.Count;

					// rewards specified at design-time
					if (rewardCount > 0)
					{
						for (int j = 0; j < rewardCount; ++j)
						{
							rewardPack.GatherDrop(objectiveRewards[j]);
						}
					}
					// procedural rewards for objective
					else
					{
						// Objectives with no design-time drops get their procedural reward from
						// GetObjectiveReward, keyed by the quest name, with 1 as the second
						// argument.
						System.Collections.Generic.List<SerializedDrop> rewardDrops = dungeonObjective.GetObjectiveReward(questData.name, 1);
						rewardCount = rewardDrops.Count;
						for (int j = 0; j < rewardCount; ++j)
						{
							SerializedDrop drop = rewardDrops[j];

							Drop dropRef = Drop.GetDrop(drop.ID, drop.Amount);
							if (dropRef != null)
							{
								rewardPack.GatherDrop(dropRef);
							}
						}
					}
				}

				return rewardPack;
			}



			private void OnEnterWaitMenuSystemInitialization()
			{
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				// Waits for the menu system's watcher to report that initialization has finished.
				menuSystem.TutorialWatcherComponent.RegisterConsumableCallback(OnMenuSystemInitialized);
			}


			private void OnMenuSystemInitialized()
			{
				State = (int)TutorialState.WaitDropOpeningInitialization;
			}



			/// <summary>
			/// If the drop-opening screen has already finished initializing, it is started here and
			/// the FSM advances at once. Otherwise the FSM waits for its watcher callback, and this
			/// handler does not call TryStartDropOpening.
			/// </summary>
			private void OnEnterWaitDropOpeningInitialization()
			{
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
				if (dropOpening.IsStartInitializationDone())
				{
					dropOpening.TryStartDropOpening();
					OnDropOpeningInitialized();
				}
				else
				{
					dropOpening.TutorialWatcherComponent.RegisterConsumableCallback(OnDropOpeningInitialized);
				}
			}


			private void OnDropOpeningInitialized()
			{
				// Moves straight to OpenChest, leaving out the gear-drop and level-up states.
				State = (int)TutorialState.OpenChest;
			}



			private void OnEnterWaitLevelUpAppearance()
			{
				LevelUpPopup levelUpPopup = SingletonMonoBehaviour<MightyMenuSystem>.Instance.LevelUpPopup;
				levelUpPopup.TutorialWatcherComponent.RegisterConsumableCallback(OnLevelUpAppeared);


				// Menu inputs stay disabled until OnLeaveWaitLevelUpAppearance re-enables them.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
			}


			private void OnLeaveWaitLevelUpAppearance()
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}


			private void OnLevelUpAppeared()
			{
				State = (int)TutorialState.SkipLevelUp;
			}


			/// <summary>
			/// Puts the tutorial button over the level-up popup's Next button and blocks other menu
			/// input, so that button is the only way forward.
			/// </summary>
			private void OnEnterSkipLevelUp()
			{
				MightyMenuSystem menuSystem = SingletonMonoBehaviour<MightyMenuSystem>.Instance;
				LevelUpPopup levelUpPopup = menuSystem.LevelUpPopup;
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;

				tutorialButton.Attach(levelUpPopup.NextButton.transform);
				tutorialButton.Activate();
				tutorialButton.ButtonClickedEvent.AddListener(OnLevelUpSkipped);

				menuSystem.DisableInputs();
			}


			/// <summary>
			/// Reverses every step of OnEnterSkipLevelUp, including removing the listener so a
			/// later click does not call OnLevelUpSkipped again.
			/// </summary>
			private void OnLeaveSkipLevelUp()
			{
				MightyTutorialButton tutorialButton = m_tutorialRef.TutorialManager.TutorialButton;
				tutorialButton.Deactivate();
				tutorialButton.Detach();
				tutorialButton.ButtonClickedEvent.RemoveListener(OnLevelUpSkipped);

				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}

			private void OnLevelUpSkipped()
			{
				// Fires the real Next button's click handlers so the popup advances as if it had
				// been pressed, then moves on to the chest.
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.LevelUpPopup.NextButton.onClick.Invoke();
				State = (int)TutorialState.OpenChest;
			}


			private void OnEnterOpenChest()
			{
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
				// Waits for the drop-opening watcher to report that the chest has opened.
				dropOpening.TutorialWatcherComponent.RegisterConsumableCallback(OnChestOpened);
			}


			private void OnChestOpened()
			{
				State = (int)TutorialState.WaitFooterAppearance;
			}


			private void OnEnterWaitFooterAppearance()
			{
				MightyDropOpening dropOpening = SingletonMonoBehaviour<MightyDropOpening>.Instance;
				// Uses the same drop-opening watcher as the chest step, with menu inputs disabled
				// until the footer appears.
				dropOpening.TutorialWatcherComponent.RegisterConsumableCallback(OnFooterAppeared);


				SingletonMonoBehaviour<MightyMenuSystem>.Instance.DisableInputs();
			}


			private void OnLeaveWaitFooterAppearance()
			{
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.EnableInputs();
			}


			private void OnFooterAppeared()
			{
				State = (int)TutorialState.TutorialCompleted;
			}


			private void OnEnterTutorialCompleted()
			{
				// Entering the final state hands control back to the tutorial, which marks it
				// complete.
				m_tutorialRef.CompleteTutorial();
			}



			/// <summary>
			/// Back reference used to reach the manager's data and tutorial button, and to call
			/// CompleteTutorial.
			/// </summary>
			private MightyTutorial_FirstDungeonRewards m_tutorialRef;
		}
	}
}
