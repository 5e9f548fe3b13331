/*
 * Defines the signals game modes react to and the shared state base. Each state stores one pending
 * transition, which the mode's state machine picks up through GetNextState, and applies its
 * control lock on Enter. SetSignal looks the signal up in m_signals and runs the handler, which
 * sets the pending transition on the current state.
 */
using UnityEngine;
using Rendavio;
using System.Collections.Generic;

namespace WelroLor
{
    public enum GameSignals
    {
        PauseGame,
        ResumeGame,
        StartBossIntro,
        StopBossIntro,
        PrepareGame,
        PrepareEndGame
    }

	/// <summary>
	/// Base for game modes: a state machine over WelroLorStates whose transitions are asked for
	/// through signals.
	/// </summary>
	public abstract class WelroLorModeLogic : FSM<WelroLorStates>
	{
        protected abstract class WelroLorState : FSMState<WelroLorStates>
		{
			protected WelroLorModeLogic m_currentMode;
			protected MightyBaseGame m_game;

			private WelroLorStates m_nextState;

			protected bool m_lockControlsOnEnter;

			public WelroLorState(WelroLorModeLogic gameMode, MightyBaseGame game )
			{
				m_currentMode = gameMode;
				m_game = game;
			}

			/// <summary>
			/// A later call made before the machine polls replaces the earlier request.
			/// </summary>
			public void SetNextState( WelroLorStates nextState )
			{
				m_nextState = nextState;
			}


			public override void Enter ()
			{
                ControlManager.Instance.Lock = m_lockControlsOnEnter;
			}


			/// <summary>
			/// Reports a pending request once, then clears it back to None.
			/// </summary>
			public override bool GetNextState( ref WelroLorStates nextState )
			{
				if( WelroLorStates.None != m_nextState )
				{
					nextState = m_nextState;
					m_nextState = WelroLorStates.None;
					return true;
				}
				return false;
			}

        }

        protected MightyBaseGame m_game;
        protected Dictionary<GameSignals, GameSignalFunction> m_signals = new Dictionary<GameSignals, GameSignalFunction>();

		public WelroLorModeLogic( MightyBaseGame game )
		{
			m_game = game;

            m_signals.Add(GameSignals.PauseGame, new GameSignalFunction(PauseGame));
            m_signals.Add(GameSignals.ResumeGame, new GameSignalFunction(ResumeGame));
            m_signals.Add(GameSignals.PrepareGame, new GameSignalFunction(PrepareGame));
            m_signals.Add(GameSignals.PrepareEndGame, new GameSignalFunction(PrepareEndGame));
        }

		/// <summary>
		/// Signals with no handler in this mode are ignored, for example StartBossIntro in a mode
		/// that doesn't register it.
		/// </summary>
		public void SetSignal( GameSignals signal )
		{

            if ( m_signals.ContainsKey (signal))
            {

                m_signals[signal].Invoke();
            }
		}

        /// <summary>
        /// These handlers cast the current state, so every state in a mode's map must derive from
        /// WelroLorState.
        /// </summary>
        private void PrepareGame()
        {
            ((WelroLorState)m_CurrentState).SetNextState(WelroLorStates.InitializeGameplay);
        }

        private void PrepareEndGame()
        {
            ((WelroLorState)m_CurrentState).SetNextState(WelroLorStates.PrepareEndGame);
        }

        private void PauseGame()
		{
            ((WelroLorState)m_CurrentState).SetNextState( WelroLorStates.Pause );
		}

		private void ResumeGame()
		{
            ((WelroLorState)m_CurrentState).SetNextState( WelroLorStates.Gameplay );
        }
	}
}
