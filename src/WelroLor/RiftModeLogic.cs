/*
 * Runs a timed rift round as a game-mode state machine. Initialization resets the rift system's
 * timer and defeated-enemy count, and gameplay advances the timer each frame. Reaching full
 * completion or the end of the timer starts a slow-motion wind-down, then an outro whose result
 * depends on completion, then game completion. States reach the rift system through the
 * WelroLorSystem singleton fetched in RiftGameState.Enter, so subclasses call base.Enter before
 * touching it. Pause, end and outro states lock controls on entry, while initialization and
 * gameplay unlock them.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class RiftModeLogic : WelroLorModeLogic
    {
        /// <summary>
        /// Fetches the rift system on every Enter; the as cast yields null when the singleton isn't
        /// a MightyRiftGameSystem.
        /// </summary>
        protected class RiftGameState : WelroLorState
        {
            protected MightyRiftGameSystem m_riftGameSystem;

            public RiftGameState(WelroLorModeLogic gameMode, MightyBaseGame game)
                : base(gameMode, game)
            {
            }

            public override void Enter()
            {
                m_riftGameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance as MightyRiftGameSystem;
                base.Enter();
            }
        }

        protected class RiftPauseState : RiftGameState
        {
            public RiftPauseState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
            {
                m_lockControlsOnEnter = true;
            }
        }

        protected class RiftInitializeGameplayState : RiftGameState
        {
            public RiftInitializeGameplayState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
            {
                m_lockControlsOnEnter = false;
            }

            /// <summary>
            /// base.Enter runs first so m_riftGameSystem is set before the resets; the state then
            /// asks to move straight to Gameplay.
            /// </summary>
            public override void Enter()
            {
                base.Enter();
                m_riftGameSystem.ResetTimer();
                m_riftGameSystem.ResetDefeatedEnemyCount();
                SetNextState(WelroLorStates.Gameplay);
            }
        }

        protected class RiftGameplayState : RiftGameState
        {
            public RiftGameplayState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
            {
                m_lockControlsOnEnter = false;
            }

            public override void Enter()
            {
                base.Enter();
            }

            /// <summary>
            /// Time.deltaTime follows Time.timeScale, so the timer advances in game time.
            /// Completion is checked first, but both branches lead to PrepareEndGame, and only
            /// values of exactly 1.0 trigger it.
            /// </summary>
            public override void ManualUpdate()
            {
                m_riftGameSystem.UpdateTimer(Time.deltaTime);

                if (m_riftGameSystem.CompletionProgress == 1.0f)
                {
                    SetNextState(WelroLorStates.PrepareEndGame);
                }
                else if (m_riftGameSystem.TimerProgress == 1.0f)
                {
                    SetNextState(WelroLorStates.PrepareEndGame);
                }
            }
        }

        protected class RiftPrepareEndGameState : RiftGameState
        {
            private float m_timer;
            private float m_gameSpeed = 0.09f;
            private float m_duration = 2.5f;

            public RiftPrepareEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
            {
                m_lockControlsOnEnter = true;
            }

            /// <summary>
            /// Drops the game to 9% speed and removes the human player from targeting. Both fields
            /// are reset here because the same state instance is reused each time the state is
            /// entered.
            /// </summary>
            public override void Enter()
            {
                m_timer = 0;
                m_gameSpeed = 0.09f;
                Time.timeScale = m_gameSpeed;
                base.Enter();

                SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer.TargetComponent.Targetable.UnregisterTargetable();
            }


            /// <summary>
            /// Time.deltaTime is already scaled, so the speed grows in proportion to itself;
            /// starting at 0.09 it reaches 1 after roughly 2.4 real seconds. m_timer also counts
            /// scaled time, so the 2.5 s before EndGame last longer than 2.5 real seconds.
            /// </summary>
            public override void ManualUpdate()
            {
                m_timer += Time.deltaTime;
                m_gameSpeed = Mathf.Min(m_gameSpeed + Time.deltaTime ,1);
                Time.timeScale = m_gameSpeed;
            }

            /// <summary>
            /// Restores normal speed even if the ramp hadn't reached 1.
            /// </summary>
            public override void Exit()
            {
                Time.timeScale = 1;
                base.Exit();
            }

            /// <summary>
            /// The target is written on every call, but it is only reported as a transition once
            /// m_timer reaches m_duration.
            /// </summary>
            public override bool GetNextState(ref WelroLorStates nextState)
            {
                nextState = WelroLorStates.EndGame;
                return m_timer >= m_duration;
            }
        }

        protected class RiftEndGameState : RiftGameState
        {
            private float m_timer;
            private float m_duration = 2.5f;

            public RiftEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
            {
                m_lockControlsOnEnter = true;
            }

            public override void Enter()
            {
                base.Enter();
                m_timer = 0;
                // The outro is told the round succeeded only when completion is exactly 1.0; a
                // round ended by the timer alone passes false.
                m_game.StartOutro(m_riftGameSystem.CompletionProgress == 1.0f);
            }

            public override void ManualUpdate()
            {
                m_timer += Time.deltaTime;
            }

            public override bool GetNextState(ref WelroLorStates nextState)
            {
                nextState = WelroLorStates.Outro;
                return m_timer >= m_duration;
            }
        }

        protected class RiftOutroState : RiftGameState
        {
            public RiftOutroState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
            {
                m_lockControlsOnEnter = true;
            }

            public override void Enter()
            {
                m_game.OnGameComplete();
                base.Enter();
            }
        }

        /// <summary>
        /// Unlike the story mode, no BossIntro state or boss signals are registered here.
        /// </summary>
        public RiftModeLogic(MightyBaseGame game) : base(game)
        {
            m_StateMap.Add(WelroLorStates.InitializeGameplay, new RiftInitializeGameplayState(this, game));
            m_StateMap.Add(WelroLorStates.Gameplay, new RiftGameplayState(this, game));
            m_StateMap.Add(WelroLorStates.Pause, new RiftPauseState(this, game));

            m_StateMap.Add(WelroLorStates.PrepareEndGame, new RiftPrepareEndGameState(this, game));

            m_StateMap.Add(WelroLorStates.EndGame, new RiftEndGameState(this, game));
            m_StateMap.Add(WelroLorStates.Outro, new RiftOutroState(this, game));

            // As in the story mode, the objectives are set up here; they count the deaths the
            // revive screen reads.
            SingletonMonoBehaviour<WelroLorSystem>.Instance.ObjectiveManager.Initialize(SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel);
        }
    }
}
