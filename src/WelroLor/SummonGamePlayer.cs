/*
 * GamePlayer driven by a behavior tree instead of input. InitializeBehaviour attaches and starts
 * the tree, ManualUpdate ticks the AI with game delta time, and health changes are forwarded to
 * the AI. Death stops the tree and plays the NPC death, which ends by disabling the renderers;
 * OnRetry restarts the tree and undoes the dying state.
 */
using UnityEngine;
using Rendavio;
using BehaviorDesigner.Runtime;

namespace WelroLor
{
    [RequireComponent(typeof(BehaviorTree))]
    [RequireComponent (typeof (NavMeshAgent))]
    public class SummonGamePlayer : GamePlayer
    {
        private EndFadeDelegate m_endSummonDeath;
		private CharacterAI 	m_AI				= new CharacterAI ();

        /// <summary>
        /// Hides the base visual accessor with the NPC type created in CreateVisualComponent; the
        /// cast fails for any other visual.
        /// </summary>
        public NPCVisualComponent VisualComponent { get { return (NPCVisualComponent)m_characterVisual; } }

        //-----------------------------------------------------------------
        // BEHAVIORS
        //-----------------------------------------------------------------
        #region behaviors
        public override void Initialize(bool backFromPool)
        {
            base.Initialize(backFromPool);

            // Health percentage changes reach the AI through OnCharacterHealthChanged.
            HealthWatcher.Add(OnCharacterHealthChanged);
            // Cached so the same delegate is handed to EnemyDeath.
            m_endSummonDeath 	= this.EndDeath;

            NavMeshAgent agent = GetComponent<NavMeshAgent>();
            // Speed 0 keeps the NavMeshAgent from moving the character itself.
            agent.speed = 0f;
        }

        protected override void CreateVisualComponent()
        {
            m_characterVisual = new NPCVisualComponent(this);
        }
        #endregion //behaviors
        
        //-----------------------------------------------------------------
        // PROTECTED & PRIVATE MEMBERS
        //-----------------------------------------------------------------
        #region protected and private members
        public void InitializeBehaviour(ExternalBehaviorTree behaviour)
        {
            BehaviorTree tree = GetComponent<BehaviorTree>();
            // Adds a tree when the object has none, before the AI is set up on it.
            if (null == tree)
            {
                tree = gameObject.AddComponent<BehaviorTree>();
            }

            m_AI.InitializeBehaviorTree(tree, behaviour, m_commandsReceiver );
            m_AI.StartBehaviorTree();
        }
        #endregion //protected and private members
        
        //-----------------------------------------------------------------
        // ACTIONS & MOTION MANAGEMENT
        //-----------------------------------------------------------------
        #region actions and motion management
        public override void StartDeath(bool playDeathAnimation)
        {
            base.StartDeath(playDeathAnimation);
            m_AI.StopBehaviorTree();
        }

        public override void DeathCompleteFunction()
        {
			// Does not call the base completion; the NPC death ends in EndDeath.
			VisualComponent.EnemyDeath(m_endSummonDeath);
        }

        protected override void EndDeath()
		{
			VisualComponent.DisableRenderers();
		}
        #endregion //actions and motion management
        
        //-----------------------------------------------------------------
        // CONTENTS MANAGEMENT
        //-----------------------------------------------------------------
        #region contents management
        public override void OnRetry()
        {
            base.OnRetry();
            m_AI.StartBehaviorTree();
			VisualComponent.Reset();
			// Undoes what dying turned off: the controller, the targetable registration and the
			// dying flag.
			if (m_isDying)
			{
				m_movementComponent.Controller.enabled = true;
				m_targetComponent.Targetable.RegisterTargetable();
				m_isDying = false;
			}
        }
        #endregion //contents management
        
        //-----------------------------------------------------------------
        // UPDATE MANAGEMENT
        //-----------------------------------------------------------------
        #region update management
        public override void ManualUpdate()
        {
            base.ManualUpdate();

            float dt = TimeManager.GameDeltaTime;
            // The AI is ticked after the base update.
            m_AI.ManualUpdate(dt);
        }
        #endregion //update management

        // Notifications
        private void OnCharacterHealthChanged(float newPercentage)
        {
            m_AI.OnCharacterHealthChanged(newPercentage);
        }
    }
}
