/*
 * A tutorial game mode built as a state machine on WelroLorModeLogic. The constructor registers
 * tutorial versions of each state and two handlers for the boss-intro signals, then sets up the
 * objective manager for the current level. InitializeGameplay prepares the player and moves
 * straight on to Gameplay. The boss signals switch between BossIntro and Gameplay. The end
 * sequence runs PrepareEndGame (slow motion easing back to normal), then EndGame (victory outro),
 * then Outro (rewards cleared, game completed). The file also defines CommandsReceiver, which
 * turns input and AI commands into GameCharacter calls, and a Behavior Designer shared-variable
 * wrapper for it.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor 
{
  public class TutorialModeLogic : WelroLorModeLogic
  {

     public TutorialModeLogic(MightyBaseGame game) : base(game)
     {
      
       m_StateMap.Add(WelroLorStates.InitializeGameplay, new TutorialInitializeGameplayState(this, game));
       m_StateMap.Add(WelroLorStates.Gameplay, new TutorialGameplayState(this, game));
       m_StateMap.Add(WelroLorStates.Pause, new TutorialPauseState(this, game));
              
       m_StateMap.Add(WelroLorStates.BossIntro, new TutorialBossIntroState(this, game));
       m_StateMap.Add(WelroLorStates.PrepareEndGame, new TutorialPrepareEndGameState(this, game));
       m_StateMap.Add(WelroLorStates.EndGame, new TutorialEndGameState(this, game));
       m_StateMap.Add(WelroLorStates.Outro, new TutorialOutroState(this, game));

       // Each boss signal forces a transition through the current state's SetNextState.
       m_signals.Add(GameSignals.StartBossIntro, StartBossIntro);
       m_signals.Add(GameSignals.StopBossIntro, StopBossIntro);

       WelroLorSystem gameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance; 
       EmptyMightyLevel currentLevel = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;
       
       // Runs once when the mode is built, before any state is entered.
       gameSystem.ObjectiveManager.Initialize(currentLevel);
       
     }
    //--- States

      #region Statistics Watcher
        MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();
        /// <summary>
        /// One watcher per mode instance. The states reach it by casting m_currentMode back to
        /// TutorialModeLogic.
        /// </summary>
        public MightyTutorialWatcherComponent TutorialWatcherComponent { get { return m_tutorialWatcherComponent; }}
      #endregion

      #region Bosses
       /// <summary>
       /// The cast requires the current state to be a WelroLorState. Every state registered in this
       /// constructor is one.
       /// </summary>
       void StartBossIntro()
       {
         ((WelroLorState)m_CurrentState).SetNextState(WelroLorStates.BossIntro);
       }

       void StopBossIntro()
       {
         ((WelroLorState)m_CurrentState).SetNextState(WelroLorStates.Gameplay);
       }
      #endregion
      #region Game States
        protected class TutorialPauseState : WelroLorState
        {

          public TutorialPauseState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode,game)
          {
            // Pause and the end sequence lock controls on entry; the initialize and gameplay
            // states leave them unlocked.
            m_lockControlsOnEnter = true;
          }
        }
        protected class TutorialInitializeGameplayState : WelroLorState
        {

          public TutorialInitializeGameplayState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode,game)
          {
            m_lockControlsOnEnter = false;
          }

          public override void Enter()
          {
            //Player Placeholder
            MightyActionTrackingMarkers marker;
            marker.SourceType = MightyActionTrackingSourceType.Player;
            marker.IsSkill = false;
           
            HumanGamePlayer humanPlayer = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer;
            // Applies the first dungeon's cooldown-reset affliction to the player, using the
            // player's current stats, a fresh report, and a marker naming the player as a
            // non-skill source.
            humanPlayer.AfflictionComponent.Afflict(SingletonMonoBehaviour<MightyTutorialManager>.Instance.TutorialsData.Primary_FirstDungeon.CooldownResetAffliction, humanPlayer.CurrentStats,new ActionFormReport(), marker, humanPlayer.CharacterId);

            // The as-cast gives null when the game is not a MightyTutorialGame, and the next line
            // would then throw.
            MightyTutorialGame tutorialGame = SingletonMonoBehaviour<MightyBaseGame>.Instance as MightyTutorialGame;
            tutorialGame.RefreshSkillButtons();

            TutorialModeLogic tutorialMode = m_currentMode as TutorialModeLogic;
            tutorialMode.TutorialWatcherComponent.OnTutorialMilestoneReached();
            
            // All the work happens in Enter. The state then asks to move to Gameplay straight
            // away.
            SetNextState(WelroLorStates.Gameplay);
          }
        }

        protected class TutorialGameplayState : WelroLorState
        {

          public TutorialGameplayState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode,game)
          {
            m_lockControlsOnEnter = false;
          }
        }

        protected class TutorialPrepareEndGameState : WelroLorState
        {
          float m_timer = 0.0f;
          /// <summary>
          /// Starts at 0.09, adds Time.deltaTime each frame, and is capped at 1. Because deltaTime
          /// is scaled by timeScale, the ramp starts slowly: at 60 real fps and a scale of 0.09,
          /// each frame adds about 0.0015.
          /// </summary>
          float m_gameSpeed = 0.09f;
          float m_duration = 2.5f;

          public TutorialPrepareEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode,game)
          {
            m_lockControlsOnEnter = true;
          }

          public override void Enter()
          {
            // Resets both values, so every entry starts again from slow motion.
            m_timer = 0.0f;
            m_gameSpeed = 0.09f;
            Time.timeScale = m_gameSpeed;

            HumanGamePlayer humanPlayer = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer;
            humanPlayer.OnPrepareEndGame();
            // The end-of-dungeon objective notice is sent only when the MightyGlobalData singleton
            // exists.
            if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
            {
              StoryObjectiveManager storyObjectiveManager = SingletonMonoBehaviour<WelroLorSystem>.Instance.ObjectiveManager;
              storyObjectiveManager.NotifyEndDungeon();
            }

            base.Enter();
          }

          public override void ManualUpdate()
          {
            m_timer += Time.deltaTime;
            m_gameSpeed = Mathf.Min(m_gameSpeed + Time.deltaTime, 1.0f);
            Time.timeScale = m_gameSpeed;
          }

          public override void Exit()
          {
            // Restores normal speed on leaving, whatever value the ramp had reached.
            Time.timeScale = 1.0f;   
            base.Exit();
          }

          public override bool GetNextState(ref WelroLorStates nextState)
          {
            nextState = WelroLorStates.EndGame;
            // m_timer counts scaled time, so the 2.5 seconds pass slowly while time is slowed.
            return (m_timer >= m_duration);
          }
        }

        protected class TutorialEndGameState : WelroLorState
        {
          float m_timer = 0.0f;
          float m_duration = 2.5f;

          public TutorialEndGameState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
          {
            m_lockControlsOnEnter = true;
          }

          public override void Enter()
          {
            m_timer = 0.0f;

            // Asks the game for the victory outro; the Outro state follows once m_duration has
            // passed.
            m_game.StartOutro(true); 

            base.Enter();
          }

          public override void ManualUpdate()
          {
            // The previous state's Exit reset timeScale to 1, so this timer runs at normal speed.
            m_timer += Time.deltaTime;
          }

          public override void Exit()
          {
            base.Exit();
          }

          public override bool GetNextState(ref WelroLorStates nextState)
          {
            nextState = WelroLorStates.Outro;
            return (m_timer >= m_duration);
          }
        }

        protected class TutorialOutroState : WelroLorState
        {
          public TutorialOutroState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode, game)
          {
            m_lockControlsOnEnter = true;
          }

          public override void Enter()
          {
            // The rewards are cleared and the milestone is reported only when global data exists;
            // OnGameComplete runs either way.
            if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
            {
              MightyGlobalData globalData = SingletonMonoBehaviour<MightyGlobalData>.Instance;
              WelroLorSystem welroLorSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance;
              welroLorSystem.RewardPack.Clear();

              TutorialModeLogic tutorialMode = m_currentMode as TutorialModeLogic;
              tutorialMode.TutorialWatcherComponent.OnTutorialMilestoneReached();
            }

            m_game.OnGameComplete();
            base.Enter();
          }
        }

        protected class TutorialBossIntroState : WelroLorState
        {
          public TutorialBossIntroState(WelroLorModeLogic gameMode, MightyBaseGame game) : base(gameMode,game)
          {
            m_lockControlsOnEnter = true;
          }

          public override void Enter()
          {
            // Exit calls ExitBossIntro, whichever state comes next.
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

      #endregion
    }
    /// <summary>
    /// Wraps CommandsReceiver as a Behavior Designer shared variable. The implicit conversion lets
    /// a plain CommandsReceiver be assigned where the shared variable is expected.
    /// </summary>
    [System.Serializable]
    public class SharedCommandsReceiver : BehaviorDesigner.Runtime.SharedVariable<CommandsReceiver>
    {
      public static implicit operator SharedCommandsReceiver(CommandsReceiver value) 
      {
        return new SharedCommandsReceiver { Value = value };
      }
    }

    /// <summary>
    /// Forwards commands to a single GameCharacter. One ActionParams value is reused across calls
    /// and passed by ref, so fields an earlier command set stay in place unless overwritten. For
    /// example, the m_skillIndex set by NotifySkill is still present when NotifyAttack runs.
    /// </summary>
    public class CommandsReceiver
    {
      private GameCharacter m_character;
      private ActionParams m_actionParams;

      public CommandsReceiver(GameCharacter character)
      {
        m_character = character;
      }
        
      public void ManualUpdate()
      {
        UpdateMovement();
        UpdateActions();
      }

      void UpdateActions()
      {
      }

      void UpdateMovement()
      {
      }

      public void NotifyMove(Vector3 direction, float speed)
      {
        // A speed of zero or less is ignored: the character neither moves nor stops.
        if (speed > 0.0f)
        {
          m_character.MoveAction(direction, speed);
        }
      }

      public void NotifyTurnToTarget(Targetable target)
      {
        m_character.MovementComponent.TurnToTarget(target);
      }

      /// <summary>
      /// A hold is handled exactly like an attack.
      /// </summary>
      public void NotifyHold()
      {
        NotifyAttack();
      }

      public void NotifyStopMovement()
      {
        m_character.MovementComponent.StopMovement();
      }

      public void NotifySwipe(Vector3 worldDirection)
      {
        // Passes the shared params by ref, with whatever fields earlier commands left in them.
        m_character.StartRoll(ref m_actionParams, worldDirection);
      }

      public void NotifyAttack()
      {
        m_actionParams.m_actionType = ActionType.Attack;
        m_actionParams.m_alwaysCast = false;
        m_character.StartAction(ref m_actionParams);
      }

      public void NotifyDeath(bool playDeathAnimation)
      {
        m_character.StartDeath(playDeathAnimation);
      }

      public void NotifyRevive()
      {
        m_character.StartRevive(ref m_actionParams);
      }

      public void NotifySetTarget(Targetable target)
      {
        m_character.TargetComponent.SetAITarget(target);
      }

      public bool NotifySkill(int skillIndex, bool alwaysCast = false)
      {
        bool retVal = false;
        m_actionParams.m_actionType = ActionType.Skill;
        m_actionParams.m_skillIndex = skillIndex;
        m_actionParams.m_alwaysCast = alwaysCast;

        // Returns whether StartSkill reported the skill as started.
        retVal = m_character.StartSkill(ref m_actionParams);
        return retVal;
      }

      public void NotifyCharge(int skillIndex, float loopDuration, float speedMultiplier)
      {
        m_character.StartCharge(skillIndex, loopDuration, speedMultiplier);
      }

      public void NotifyPrepareAction(PrepareActionType actionType, int skillIndex, float prechargeDuration, float loopDuration, bool hasPrechargeAnimation)
      {
        m_character.StartPrepareAction(actionType, skillIndex, prechargeDuration, loopDuration, hasPrechargeAnimation);
      }

      public void NotifyTeleport(int skillIndex, Vector3 teleportPosition)
      {
        // Sets all four fields a teleport uses before the action starts.
        m_actionParams.m_actionType = ActionType.Teleport;
        m_actionParams.m_skillIndex = skillIndex;
        m_actionParams.m_teleportPosition = teleportPosition;
        m_actionParams.m_alwaysCast = false;

        m_character.StartAction(ref m_actionParams);
      }
    }
}
