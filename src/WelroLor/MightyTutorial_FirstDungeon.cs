/*
 * Runs the first-dungeon tutorial as a state machine that the outer class builds through CreateFSM
 * and that reports itself primary and ready once the MightyBaseGame singleton exists. The nested
 * TutorialFSM walks the player through the introduction, moving, attacking, refilling and firing
 * skill 0, descending floors, dodging the boss, and finishing the game. Each step advances in one
 * of three ways: a one-shot callback registered on a watcher component, a skill-progress callback
 * on the human player, or an inactivity timer compared with values in MightyTutorialsData. Enter
 * handlers add watcher components and start UI hints, and the matching Leave handlers destroy or
 * undo them. The OnEnter/OnUpdate/OnLeave methods are never called directly here; their names pair
 * them with the TutorialState members passed to CreateStatesFromEnum.
 */
using Rendavio;

using UnityEngine;



namespace WelroLor
{
	/// <summary>
	/// Holds only the tutorial's identity and readiness check; all per-run logic and state live in
	/// the nested TutorialFSM returned by CreateFSM.
	/// </summary>
	public sealed class MightyTutorial_FirstDungeon : MightyTutorial
	{
		public MightyTutorial_FirstDungeon(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting) : base(managerReference, shouldSkipSceneInitilizationWaiting)
		{
		}


		public override bool IsPrimaryTutorial()
		{
			return true;
		}


		/// <summary>
		/// Ready as soon as the MightyBaseGame singleton exists; every FSM handler casts that
		/// instance to MightyTutorialGame before using it.
		/// </summary>
		public override bool IsTutorialReady()
		{
			return SingletonMonoBehaviour<MightyBaseGame>.IsCreated();
		}


		/// <summary>
		/// The id is the TutorialPrimary enum member cast to int, so it follows that enum's
		/// numbering.
		/// </summary>
		public override int GetTutorialId()
		{
			return (int)TutorialPrimary.FirstDungeon;
		}


		/// <summary>
		/// Builds a fresh FSM that holds a back reference to this tutorial, which it uses to read
		/// tutorial data and to call CompleteTutorial at the end.
		/// </summary>
		protected override FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting)
		{
			return new TutorialFSM(this, shouldSkipSceneInitilizationWaiting);
		}


		/// <summary>
		/// Members are listed in the order the tutorial progresses; FirstMovement and FirstAttack
		/// are hint states that return to ReachFirstEnemy and ReachSecondFloor once the player
		/// acts.
		/// </summary>
		private enum TutorialState : int
		{
			InitializeStageData = 0,
			WaitIntroductionCompletion,
			WaitCameraIntroductionCompletion,
			ReachFirstEnemy,
			FirstMovement,
			ReachSecondFloor,
			FirstAttack,
			RefillSkill,
			ActivateSkill,
			ActivateSkillForced,
			ReachLastFloor,
			WaitBossAttack,
			DodgeBossAttack,
			WaitGameCompletion,
			TutorialCompleted,
		}


		private sealed class TutorialFSM : FlexibleFSM
		{
			/// <summary>
			/// Skill slot watched for refill and activation, and the slot the UI points at, raises
			/// over the overlay and restores.
			/// </summary>
			private const int TutorialSkillIndex = 0;


			public TutorialFSM(MightyTutorial_FirstDungeon tutorialRef, bool shouldSkipSceneInitilizationWaiting) : base()
			{
				m_tutorialRef = tutorialRef;


				// One FSM state is created per TutorialState member, keyed by its int value, which
				// is why State is always set through an int cast of the enum.
				this.CreateStatesFromEnum(typeof(TutorialState));


				// The machine begins at WaitIntroductionCompletion rather than at the enum's first
				// member.
				InitialState = (int)TutorialState.WaitIntroductionCompletion;
			}


			/// <summary>
			/// Adds TimeManager.GameDeltaTime to the referenced field; all three inactivity timers
			/// and the dodge timer advance only through this.
			/// </summary>
			private void UpdateTimer(ref float timer)
			{
				timer += TimeManager.GameDeltaTime;
			}


			private void OnEnterWaitIntroductionCompletion()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				// Waits for the next event from the game's own tutorial watcher, which ends the
				// introduction.
				tutorialGame.TutorialWatcherComponent.RegisterConsumableCallback(OnIntroductionCompleted);
			}


			private void OnIntroductionCompleted()
			{
				State = (int)TutorialState.WaitCameraIntroductionCompletion;
			}


			private void OnEnterWaitCameraIntroductionCompletion()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				// This watcher belongs to TutorialModeLogic and is a different component from the
				// game-level watcher used for the introduction.
				tutorialGame.TutorialModeLogic.TutorialWatcherComponent.RegisterConsumableCallback(OnCameraIntroductionCompleted);
			}


			private void OnCameraIntroductionCompleted()
			{
				State = (int)TutorialState.ReachFirstEnemy;
			}


			private void OnEnterReachFirstEnemy()
			{
				// The enemy is looked up by FirstEnemyId from the tutorial data; the watcher below
				// is attached to its GameObject.
				m_firstEnemy = FindFirstEnemy();

				m_firstEnemyWatcher = m_firstEnemy.gameObject.AddComponent<MightyTutorialCharacterWatcherComponent>();
				// The player counts as having reached the enemy once the enemy enters its
				// HasTarget state.
				m_firstEnemyWatcher.RegisterConsumableCallback(OnFirstEnemyReached, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.HasTarget);


				// Reset on every entry, including each return from FirstMovement, so the idle
				// clock restarts after the hint is answered.
				m_firstMovementLastInputTimer = 0.0f;


				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;

				// A new watcher component is added on every entry; OnLeaveReachFirstEnemy destroys
				// it so repeated visits do not stack components.
				m_playerWatcher = gameEntitiesManager.HumanPlayer.gameObject.AddComponent<MightyTutorialCharacterWatcherComponent>();
				m_playerWatcher.RegisterConsumableCallback(OnMovementDone, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsMoving);
			}


			/// <summary>
			/// Shows the movement hint after too long without moving: with MaximumInactivity at 5,
			/// the switch happens on the first frame the timer passes 5 seconds (strictly greater),
			/// unless OnMovementDone reset it first.
			/// </summary>
			private void OnUpdateReachFirstEnemy()
			{
				UpdateTimer(ref m_firstMovementLastInputTimer);

				MightyTutorialsData tutorialsData = m_tutorialRef.TutorialManager.TutorialsData;
				if (m_firstMovementLastInputTimer > tutorialsData.Primary_FirstDungeon.MaximumInactivity)
				{
					State = (int)TutorialState.FirstMovement;
				}
			}


			private void OnLeaveReachFirstEnemy()
			{
				// Destroying both watchers stops their pending callbacks from firing into a later
				// state and removes the components that this state's Enter added.
				Object.Destroy(m_firstEnemyWatcher);
				m_firstEnemyWatcher = null;

				m_firstEnemy = null;


				Object.Destroy(m_playerWatcher);
				m_playerWatcher = null;
			}


			/// <summary>
			/// Reaching the enemy is the only path forward to ReachSecondFloor; the movement hint
			/// only loops back here.
			/// </summary>
			private void OnFirstEnemyReached()
			{
				State = (int)TutorialState.ReachSecondFloor;
			}


			/// <summary>
			/// Returns whatever GetCharacter gives for the configured FirstEnemyId, with no check
			/// of its own.
			/// </summary>
			private GameCharacter FindFirstEnemy()
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				MightyTutorialsData tutorialsData = m_tutorialRef.TutorialManager.TutorialsData;

				GameCharacter firstEnemyRef = gameEntitiesManager.GetCharacter(tutorialsData.Primary_FirstDungeon.FirstEnemyId);

				return firstEnemyRef;
			}




			/// <summary>
			/// The callback is consumed once it fires, so it re-registers itself to keep resetting
			/// the idle timer on every later movement.
			/// </summary>
			private void OnMovementDone()
			{
				m_firstMovementLastInputTimer = 0.0f;


				m_playerWatcher.RegisterConsumableCallback(OnMovementDone, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsMoving);
			}


			private void OnEnterFirstMovement()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;

				tutorialUIManager.StartMovementTutorialAnimation();

				// Cleared here as well as on the return to ReachFirstEnemy, which clears it again
				// on entry.
				m_firstMovementLastInputTimer = 0.0f;

				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				m_playerWatcher = gameEntitiesManager.HumanPlayer.gameObject.AddComponent<MightyTutorialCharacterWatcherComponent>();
				// Any movement while the hint is showing ends the hint through
				// OnFirstMovementStart.
				m_playerWatcher.RegisterConsumableCallback(OnFirstMovementStart, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsMoving);
			}


			private void OnUpdateFirstMovement()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;
				// Called every frame while the movement hint is active to animate the thumb
				// indicator.
				tutorialUIManager.MoveThumbHandler();
			}


			private void OnLeaveFirstMovement()
			{
				// Stops the hint animation and removes this state's own player watcher, separate
				// from the one ReachFirstEnemy adds.
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;
				tutorialUIManager.StopMovementTutorialAnimation();

				Object.Destroy(m_playerWatcher);
				m_playerWatcher = null;
			}

			private void OnFirstMovementStart()
			{
				// Returning to ReachFirstEnemy re-enters it, so a new enemy watcher and player
				// watcher are created and the timer restarts; the hint can therefore repeat after
				// each idle period.
				State = (int)TutorialState.ReachFirstEnemy;
			}

			private void OnEnterReachSecondFloor()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				// Reaching the next floor is what moves the tutorial on to the skill steps,
				// whether or not the attack hint was ever shown.
				tutorialGame.TutorialWatcherComponent.RegisterConsumableCallback(OnSecondFloorReached);


				m_firstAttackLastInputTimer = 0.0f;


				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				m_playerWatcher = gameEntitiesManager.HumanPlayer.gameObject.AddComponent<MightyTutorialCharacterWatcherComponent>();
				// Each attack resets the idle timer through OnAttackDone, the same pattern used
				// for movement.
				m_playerWatcher.RegisterConsumableCallback(OnAttackDone, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsAttacking);
			}


			/// <summary>
			/// The timer runs everywhere, but it is checked only while the player's current room
			/// has a spawner. For example, with MaximumInactivity at 5, walking 8 seconds through
			/// empty rooms without attacking and then stepping into a spawner room switches to
			/// FirstAttack on that frame.
			/// </summary>
			private void OnUpdateReachSecondFloor()
			{
				UpdateTimer(ref m_firstAttackLastInputTimer);

				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				if (SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel.CurrentFloor.Rooms[gameEntitiesManager.HumanPlayer.CurrentRoomIndex].HasSpawner())
				{
					MightyTutorialsData tutorialsData = m_tutorialRef.TutorialManager.TutorialsData;
					if (m_firstAttackLastInputTimer > tutorialsData.Primary_FirstDungeon.MaximumInactivity)
					{
						State = (int)TutorialState.FirstAttack;
					}
				}
			}


			private void OnLeaveReachSecondFloor()
			{
				Object.Destroy(m_playerWatcher);
				m_playerWatcher = null;
			}


			private void OnSecondFloorReached()
			{
				// Reaching the second floor skips straight to refilling the skill; FirstAttack is
				// never a required step.
				State = (int)TutorialState.RefillSkill;
			}


			private void OnAttackDone()
			{
				m_firstAttackLastInputTimer = 0.0f;
				


				// Re-registered because the consumable callback fires only once per registration.
				m_playerWatcher.RegisterConsumableCallback(OnAttackDone, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsAttacking);
			}


			private void OnEnterFirstAttack()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;
				// Starts the attack hint; OnLeaveFirstAttack ends it with the general
				// StopTutorialAnimation rather than an attack-specific stop.
				tutorialUIManager.StartAttackTutorialAnimation();


				m_firstAttackLastInputTimer = 0.0f;



				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				m_playerWatcher = gameEntitiesManager.HumanPlayer.gameObject.AddComponent<MightyTutorialCharacterWatcherComponent>();
				m_playerWatcher.RegisterConsumableCallback(OnFirstAttackStart, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsAttacking);
			}


			private void OnLeaveFirstAttack()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;
				tutorialUIManager.StopTutorialAnimation();


				Object.Destroy(m_playerWatcher);
				m_playerWatcher = null;
			}


			/// <summary>
			/// Clears the attack timer before returning to ReachSecondFloor, whose Enter clears it
			/// again and registers the floor callback anew.
			/// </summary>
			private void OnFirstAttackStart()
			{
				m_firstAttackLastInputTimer = 0.0f;


				State = (int)TutorialState.ReachSecondFloor;
			}


			private void OnEnterRefillSkill()
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				// Starts listening to skill 0's progress; OnLeaveRefillSkill removes the same
				// delegate so it stops firing in later states.
				gameEntitiesManager.HumanPlayer.RegisterSkillProgressWatcher(TutorialSkillIndex, OnSkillProgressChanged_Refill);
			}


			private void OnLeaveRefillSkill()
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				gameEntitiesManager.HumanPlayer.UnregisterSkillProgressWatcher(TutorialSkillIndex, OnSkillProgressChanged_Refill);
			}


			/// <summary>
			/// Only an exact value of 1.0f counts as full; a progress of 0.999 leaves the tutorial
			/// waiting here.
			/// </summary>
			private void OnSkillProgressChanged_Refill(float skillProgress)
			{
				if (skillProgress == 1.0f)
				{
					OnSkillRefilled();
				}
			}


			private void OnSkillRefilled()
			{
				State = (int)TutorialState.ActivateSkill;
			}




			private void OnEnterActivateSkill()
			{
				// Starts the idle clock for the skill hint; it is not reset by any input, only by
				// re-entering this state.
				m_firstSkillLastInputTimer = 0.0f;


				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;
				tutorialUIManager.SetTapPointerOnSkill(TutorialSkillIndex);


				tutorialUIManager.StartSkillTutorialAnimation();



				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				// Skill progress dropping to exactly 0.0f is read as the skill having been fired.
				gameEntitiesManager.HumanPlayer.RegisterSkillProgressWatcher(TutorialSkillIndex, OnSkillProgressChanged_Activate);
			}


			/// <summary>
			/// With MaximumInactivity at 5, leaving the skill unused for more than 5 seconds of
			/// game time escalates to the forced variant that pauses the game.
			/// </summary>
			private void OnUpdateActivateSkill()
			{
				UpdateTimer(ref m_firstSkillLastInputTimer);

				MightyTutorialsData tutorialsData = m_tutorialRef.TutorialManager.TutorialsData;
				if (m_firstSkillLastInputTimer > tutorialsData.Primary_FirstDungeon.MaximumInactivity)
				{
					State = (int)TutorialState.ActivateSkillForced;
				}
			}


			/// <summary>
			/// Unregistering here matters because the forced state registers its own progress
			/// handler for the same slot, and both would otherwise react to the same drop to 0.
			/// </summary>
			private void OnLeaveActivateSkill()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;
				tutorialUIManager.StopTutorialAnimation();


				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				gameEntitiesManager.HumanPlayer.UnregisterSkillProgressWatcher(TutorialSkillIndex, OnSkillProgressChanged_Activate);
			}


			private void OnSkillProgressChanged_Activate(float skillProgress)
			{
				if (skillProgress == 0.0f)
				{
					OnSkillActivated();
				}
			}


			/// <summary>
			/// Reached from the normal path; the forced path uses OnSkillActivated_Forced, which
			/// also resumes the game.
			/// </summary>
			private void OnSkillActivated()
			{
				State = (int)TutorialState.ReachLastFloor;
			}




			/// <summary>
			/// Forces the player to use the skill: the game is paused, the skill button is raised
			/// over an overlay, and the pause button is disabled so the hint cannot be dismissed
			/// through the pause menu.
			/// </summary>
			private void OnEnterActivateSkillForced()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;

				tutorialGame.PauseGame_Custom();


				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;

				tutorialUIManager.StartSkillForcedTutorialAnimation();

				tutorialUIManager.PositionSkillButtonOverOverlay(TutorialSkillIndex);


				tutorialUIManager.DisablePauseButton();


				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				gameEntitiesManager.HumanPlayer.RegisterSkillProgressWatcher(TutorialSkillIndex, OnSkillProgressChanged_Forced);
			}


			private void OnUpdateActivateSkillForced()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;
				// Runs every frame in this state to keep the tap pointer animating while the game
				// is held paused.
				tutorialUIManager.UpdateTapPointerAnimation();
			}


			/// <summary>
			/// Undoes each step of OnEnterActivateSkillForced except the pause, which only
			/// OnSkillActivated_Forced lifts.
			/// </summary>
			private void OnLeaveActivateSkillForced()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;
				tutorialUIManager.StopTutorialAnimation();

				tutorialUIManager.RestoreSkillButtonPosition(TutorialSkillIndex);


				tutorialUIManager.EnablePauseButton();


				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				gameEntitiesManager.HumanPlayer.UnregisterSkillProgressWatcher(TutorialSkillIndex, OnSkillProgressChanged_Forced);
			}


			private void OnSkillProgressChanged_Forced(float skillProgress)
			{
				if (skillProgress == 0.0f)
				{
					OnSkillActivated_Forced();
				}
			}


			private void OnSkillActivated_Forced()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;

				// The game is resumed before the state changes; this is the only call in this code
				// that undoes PauseGame_Custom.
				tutorialGame.ResumeGame_Custom();


				State = (int)TutorialState.ReachLastFloor;
			}




			private void OnEnterReachLastFloor()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				// Fires on the next floor change; OnNextFloorReached re-registers it until the
				// final floor is reached.
				tutorialGame.TutorialWatcherComponent.RegisterConsumableCallback(OnNextFloorReached);
			}


			/// <summary>
			/// The last floor index is Floors.Count - 1. With 3 floors it is 2: reaching floor 1
			/// re-registers and keeps waiting, and reaching floor 2 moves on to WaitBossAttack.
			/// </summary>
			private void OnNextFloorReached()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				EmptyMightyLevel currentLevel = tutorialGame.CurrentLevel;

				int maximumFloorIndex = currentLevel.Dungeon.Floors.Count - 1;
				int currentFloorIndex = currentLevel.CurrentFloorIndex;
				if (currentFloorIndex == maximumFloorIndex)
				{
					State = (int)TutorialState.WaitBossAttack;
				}
				else
				{
					tutorialGame.TutorialWatcherComponent.RegisterConsumableCallback(OnNextFloorReached);
				}
			}




			private void OnEnterWaitBossAttack()
			{
				// The boss is looked up by BossId and watched until it enters IsPreparingAttack,
				// which triggers the dodge hint.
				m_boss = FindBoss();

				m_bossWatcher = m_boss.gameObject.AddComponent<MightyTutorialCharacterWatcherComponent>();
				m_bossWatcher.RegisterConsumableCallback(OnBossAttackStarted, MightyTutorialCharacterWatcherComponent.TutorialCharacterState.IsPreparingAttack);
			}


			private void OnLeaveWaitBossAttack()
			{
				// Removes the watcher component this state added to the boss and drops the
				// references to it.
				Object.Destroy(m_bossWatcher);
				m_bossWatcher = null;

				m_boss = null;
			}


			private void OnBossAttackStarted()
			{
				State = (int)TutorialState.DodgeBossAttack;
			}


			/// <summary>
			/// Returns whatever GetCharacter gives for the configured BossId, with no check of its
			/// own.
			/// </summary>
			private GameCharacter FindBoss()
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				MightyTutorialsData tutorialsData = m_tutorialRef.TutorialManager.TutorialsData;

				GameCharacter bossRef = gameEntitiesManager.GetCharacter(tutorialsData.Primary_FirstDungeon.BossId);

				return bossRef;
			}




			private void OnEnterDodgeBossAttack()
			{
				// Replaces the field's float.MinValue start value before the first
				// OnUpdateDodgeBossAttack reads it.
				m_dodgeBossAttackTimer = 0.0f;


				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;
				

				// Shows the dodge hint and disables the pause button for as long as it plays;
				// OnLeaveDodgeBossAttack re-enables it.
				tutorialUIManager.StartDodgeTutorialAnimation();


				tutorialUIManager.DisablePauseButton();
			}


			/// <summary>
			/// The hint ends by time alone, not by a detected dodge: with DodgeAnimationDuration at
			/// 2, it moves on on the first frame the timer reaches 2 seconds or more (inclusive,
			/// unlike the strictly greater inactivity checks).
			/// </summary>
			private void OnUpdateDodgeBossAttack()
			{
				UpdateTimer(ref m_dodgeBossAttackTimer);

				if (m_dodgeBossAttackTimer >= m_tutorialRef.TutorialManager.TutorialsData.Primary_FirstDungeon.DodgeAnimationDuration)
				{
					OnBossAttackDodged();
				}
			}


			private void OnLeaveDodgeBossAttack()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				MightyTutorialUIManager tutorialUIManager = tutorialGame.MightyTutorialUIManager;

				tutorialUIManager.StopTutorialAnimation();

				tutorialUIManager.EnablePauseButton();
			}


			private void OnBossAttackDodged()
			{
				State = (int)TutorialState.WaitGameCompletion;
			}



			private void OnEnterWaitGameCompletion()
			{
				MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
				// Uses TutorialModeLogic's watcher, the same one used for the camera introduction,
				// to detect the end of the game.
				tutorialGame.TutorialModeLogic.TutorialWatcherComponent.RegisterConsumableCallback(OnGameCompleted);
			}


			private void OnGameCompleted()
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
			/// Back reference used to read TutorialsData through the manager and to call
			/// CompleteTutorial.
			/// </summary>
			private MightyTutorial_FirstDungeon m_tutorialRef;



			private GameCharacter m_firstEnemy = null;
			private MightyTutorialCharacterWatcherComponent m_firstEnemyWatcher = null;
			/// <summary>
			/// Shared by ReachFirstEnemy, FirstMovement, ReachSecondFloor and FirstAttack; each
			/// Enter assigns a new component and the matching Leave destroys it and sets the field
			/// to null.
			/// </summary>
			private MightyTutorialCharacterWatcherComponent m_playerWatcher = null;
			/// <summary>
			/// The three inactivity timers each reset on entry to their states and are compared
			/// against MaximumInactivity.
			/// </summary>
			private float m_firstMovementLastInputTimer = 0.0f;
			
			private float m_firstAttackLastInputTimer = 0.0f;
			
			private float m_firstSkillLastInputTimer = 0.0f;




			private GameCharacter m_boss = null;
			private MightyTutorialCharacterWatcherComponent m_bossWatcher = null;
			/// <summary>
			/// Starts at float.MinValue and is set to 0 when DodgeBossAttack is entered.
			/// </summary>
			private float m_dodgeBossAttackTimer = float.MinValue;
		}
	}
}
