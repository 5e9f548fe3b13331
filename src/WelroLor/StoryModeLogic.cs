/*
 * Runs a story quest as a game-mode state machine. Initialization passes straight to gameplay, and
 * signals can enter and leave a boss intro. The end of a quest slows the game, records progression
 * and unlocks, then plays a successful outro before completing the game. Besides the base signals,
 * the constructor registers StartBossIntro and StopBossIntro, which request BossIntro and Gameplay
 * on the current state.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class StoryModeLogic : WelroLorModeLogic
	{

		protected class StoryPauseState : WelroLorState
		{
			public StoryPauseState( WelroLorModeLogic gameMode, MightyBaseGame game ) : base( gameMode, game )
			{
				m_lockControlsOnEnter = true;
			}
		}

		protected class StoryInitializeGameplayState : WelroLorState
		{
			public StoryInitializeGameplayState( WelroLorModeLogic gameMode, MightyBaseGame game ) : base( gameMode, game )
			{
				m_lockControlsOnEnter = false;
			}

			/// <summary>
			/// Requests Gameplay without calling base.Enter, so the control lock stays as it was
			/// until Gameplay's inherited Enter clears it.
			/// </summary>
			public override void Enter()
			{
				SetNextState( WelroLorStates.Gameplay );
			}
		}

		protected class StoryGameplayState : WelroLorState
		{
			public StoryGameplayState( WelroLorModeLogic gameMode, MightyBaseGame game ) : base( gameMode, game )
			{
				m_lockControlsOnEnter = false;
			}
		}

        protected class StoryPrepareEndGameState : WelroLorState
        {
            private float m_timer;
            private float m_gameSpeed = 0.09f;
            private float m_duration = 2.5f;

            public StoryPrepareEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
            {
                m_lockControlsOnEnter = true;
            }

            /// <summary>
            /// Disables the Android back button, starts slow motion and notifies the player. When
            /// global data exists, it also records the finished quest and applies story unlocks.
            /// base.Enter, which locks controls, runs last.
            /// </summary>
            public override void Enter()
            {
                SingletonMonoBehaviour<MainProcess>.Instance.AndroidBackButton.enabled = false;
                m_timer = 0;
                m_gameSpeed = 0.09f;
                Time.timeScale = m_gameSpeed;
                HumanGamePlayer player = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer;
                player.OnPrepareEndGame();

                if (MightyGlobalData.IsCreated())
                {
                    MightyGlobalData globalData = SingletonMonoBehaviour<MightyGlobalData>.Instance;
                    StoryObjectiveManager objectiveManager = SingletonMonoBehaviour<WelroLorSystem>.Instance.ObjectiveManager;
                    objectiveManager.NotifyEndDungeon();

                    globalData.ProgressionMonitor.NotifyProgression(TrackedProgressionValue.QuestFinished, globalData.CurrentLevelDesc, true);

                    MightyPlayerProfile playerProfile = globalData.PlayerProfile;
                    LevelDescriptor level = globalData.CurrentLevelDesc;
                    // Unlocks apply only to levels with castle data and only on the first
                    // completion of this quest; the quest is marked complete at the end, so a
                    // replay skips the whole block.
                    if (level.CastleData != null && !playerProfile.IsStoryQuestCompleted(level.CastleId, level.CastleDifficulty, level.QuestIndex))
                    {
                        LevelDescriptor nextLevel = globalData.StoryData.GetNextLevel(level);

                        // If the next level is in the same castle, it is unlocked directly.
                        // Otherwise the next castle and its first NORMAL quest are unlocked, but
                        // only when the current quest was played on NORMAL.
                        if (nextLevel.CastleId == level.CastleId)
                        {
                            playerProfile.UnlockStoryQuest(nextLevel.CastleId, nextLevel.CastleDifficulty, nextLevel.QuestIndex);
                        }
                        else if (level.CastleDifficulty == StoryCastleDifficulty.NORMAL)
                        {
                            playerProfile.UnlockStoryCastle(nextLevel.CastleData);
                            playerProfile.UnlockStoryQuest(nextLevel.CastleId, StoryCastleDifficulty.NORMAL, 0);
                        }

                        // Finishing the castle's last quest opens quest 0 at the next difficulty,
                        // unless that would be COUNT. Example: in a castle with 3 quests,
                        // finishing index 2 on NORMAL unlocks index 0 at NORMAL + 1.
                        if (level.QuestIndex == level.CastleData.Quests.Count - 1)
                        {
                            StoryCastleDifficulty nextDifficulty = level.CastleDifficulty + 1;
                            if (nextDifficulty != StoryCastleDifficulty.COUNT)
                            {
                                playerProfile.UnlockStoryQuest(level.CastleId, nextDifficulty, 0);
                            }
                        }

                        playerProfile.CompleteStoryQuest(level.CastleId, level.CastleDifficulty, level.QuestIndex);
                    }
                }

                base.Enter();
            }


            /// <summary>
            /// Scaled delta time makes the speed grow from 0.09 to 1 in proportion to itself, and
            /// m_timer counts game time toward m_duration.
            /// </summary>
            public override void ManualUpdate()
            {
                m_timer += Time.deltaTime;
                m_gameSpeed = Mathf.Min(m_gameSpeed + Time.deltaTime, 1);
                Time.timeScale = m_gameSpeed;
            }

            public override void Exit()
            {
                Time.timeScale = 1;
                base.Exit();
            }

            public override bool GetNextState(ref WelroLorStates nextState)
            {
                nextState = WelroLorStates.EndGame;
                return m_timer >= m_duration;
            }
        }

        protected class StoryEndGameState : WelroLorState
        {
            private float m_timer;
            private float m_duration = 2.5f;

            public StoryEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
            {
                m_lockControlsOnEnter = true;
            }

            public override void Enter()
            {
                m_timer = 0;
                // Story outros are always started as a success.
                m_game.StartOutro(true);
                base.Enter();
            }

            public override void ManualUpdate()
            {
                m_timer += Time.deltaTime;
            }

            public override void Exit()
            {
                base.Exit();
            }

            public override bool GetNextState(ref WelroLorStates nextState)
            {
                nextState = WelroLorStates.Outro;
                return m_timer >= m_duration;
            }
        }

		protected class StoryOutroState : WelroLorState
		{
			public StoryOutroState( WelroLorModeLogic gameMode, MightyBaseGame game ) : base( gameMode, game )
			{
                m_lockControlsOnEnter = true;
			}

            public override void Enter()
            {
                m_game.OnGameComplete();
                base.Enter();
            }
        }

        protected class StoryBossIntroState : WelroLorState
        {
            public StoryBossIntroState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
            {
                m_lockControlsOnEnter = true;
            }

            /// <summary>
            /// Starts the boss camera and music; the matching Exit calls ExitBossIntro on any
            /// transition out, whether through StopBossIntro or another signal.
            /// </summary>
            public override void Enter()
            {
                m_game.StartBossIntroCamera();
                m_game.DungeonAudio.PlayBossMusic();
                base.Enter();
            }

            public override void Exit()
            {
                m_game.ExitBossIntro();
                base.Exit();
            }
        }

		public StoryModeLogic( MightyBaseGame game ) : base( game )
		{
			m_StateMap.Add( WelroLorStates.InitializeGameplay, new StoryInitializeGameplayState( this, game ) );
			m_StateMap.Add( WelroLorStates.Gameplay, new StoryGameplayState( this, game ) );
			m_StateMap.Add( WelroLorStates.Pause, new StoryPauseState( this, game ) );

            m_StateMap.Add(WelroLorStates.BossIntro, new StoryBossIntroState(this, game));

			m_StateMap.Add( WelroLorStates.PrepareEndGame, new StoryPrepareEndGameState( this, game ) );

            m_StateMap.Add(WelroLorStates.EndGame, new StoryEndGameState(this, game));
            m_StateMap.Add(WelroLorStates.Outro, new StoryOutroState(this, game));

            m_signals.Add(GameSignals.StartBossIntro,   new GameSignalFunction(StartBossIntro));
            m_signals.Add(GameSignals.StopBossIntro,    new GameSignalFunction(StopBossIntro));

            var gameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance;
            var currentLevel = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;
            gameSystem.ObjectiveManager.Initialize(currentLevel);
        }


        /// <summary>
        /// The request takes effect the next time the machine polls the current state through
        /// GetNextState.
        /// </summary>
        private void StartBossIntro()
        {
            ((WelroLorState)m_CurrentState).SetNextState(WelroLorStates.BossIntro);
        }

        private void StopBossIntro()
        {
            ((WelroLorState)m_CurrentState).SetNextState(WelroLorStates.Gameplay);
        }
    }
}
