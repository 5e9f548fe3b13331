/*
 * Connects a character to a Behavior Designer tree. It writes the tree's shared variables: the
 * commands receiver, aggro, ranges, cooldowns, health, taunt, a random seed and the action delays.
 * It then lets the owner start, stop and tick the tree by hand. InitializeBehaviorTree must run
 * before any other method, because it sets the tree reference and the delay list that the others
 * use.
 */
using System.Collections.Generic;

using UnityEngine;

using BehaviorDesigner.Runtime;

namespace WelroLor
{
    public class CharacterAI
    {
        /// <summary>
        /// Each name must match a shared variable defined in the tree asset, since lookups are by
        /// string. A name the tree doesn't define is mostly skipped through the null checks below.
        /// </summary>
        private static class SharedVariableNames
        {
            public const string CommandsReceiver    = "commandsReceiver";
            public const string AggroValue          = "aggroValue";
            public const string HeathPercentage     = "healthPercentage";
            public const string Taunted             = "taunted";

            public const string MinMoveDistance = "minMoveDistance";
            public const string DetectRange     = "detectRange";

            public const string AttackRange         = "attackRange";
            public const string LoseTargetRange     = "loseTargetRange";

            public const string AttackCooldown      = "attackCD";
            public const string SkillCooldown       = "skillCD";

            public const string RandomSeed          = "randomSeed";
        }

        /// <summary>
        /// Action delays start at this cap, and ManualUpdate never lets them grow past it.
        /// </summary>
        private const float MAX_ACTION_DELAY = 120.0f;  // 2 minutes

        private BehaviorTree m_bt;
        private float m_aggroValue = 0.0f;

        /// <summary>
        /// Holds the tree's own SharedFloat objects, so raising their values in ManualUpdate
        /// changes what the tree reads.
        /// </summary>
        private List<SharedFloat> m_actionDelays;

        private SharedFloat m_healthPercentageSharedVariable;
        private SharedFloat m_aggroValueSharedVariable;
        private SharedBool m_tauntedSharedVariable;

        /// <summary>
        /// Only the names the tree actually defines end up in m_actionDelays.
        /// </summary>
        private readonly string[] m_actionDelaysNames =
        {
            "attackDelay",
            "skillDelay"
        };

        public CharacterAI()
        {
        }

        /// <summary>
        /// Shared by every instance, so characters initialized within the same whole second still
        /// get different seeds. For example, at 5.7 s the first gets seed 5 and the second gets
        /// seed 6.
        /// </summary>
        static int s_counter = 0;

        /// <summary>
        /// ExternalBehavior is assigned before any GetVariable call, so the lookups run against the
        /// assigned tree.
        /// </summary>
        public void InitializeBehaviorTree(BehaviorTree bt, ExternalBehaviorTree ai, CommandsReceiver commandsReceiver, EnemyData enemyData = null)
        {
            m_bt = bt;

            // Use the node assets
            bt.ExternalBehavior = ai;

            // Set the setting variables
            var sharedVariable = bt.GetVariable(SharedVariableNames.CommandsReceiver);            
            SharedCommandsReceiver commandsReceiverVariable = sharedVariable as SharedCommandsReceiver;
            commandsReceiverVariable.Value = commandsReceiver;

            // Aggro starts from m_aggroValue, which is 0 here.
            m_aggroValueSharedVariable = bt.GetVariable(SharedVariableNames.AggroValue) as SharedFloat;            
            if (m_aggroValueSharedVariable != null)
            {
                m_aggroValueSharedVariable.Value = m_aggroValue;
            }

            if (enemyData)
            {
                SetEnemyData(enemyData);
            }
            else
            {
                // Fallback values for when no enemyData is given. Detect range is 10 and
                // lose-target range is 12, so the second sits 2 units above the first.
                global::Debug.LogWarning("No EnemyData found for this character ! Using default AI parameters.", null);                
                    
                var floatVariable = bt.GetVariable(SharedVariableNames.MinMoveDistance) as SharedFloat;
                if (floatVariable != null) floatVariable.Value = 2.0f;

                floatVariable = bt.GetVariable(SharedVariableNames.DetectRange) as SharedFloat;
                if (floatVariable != null) floatVariable.Value = 10.0f;

                floatVariable = bt.GetVariable(SharedVariableNames.LoseTargetRange) as SharedFloat;
                if (floatVariable != null) floatVariable.Value = 12.0f;


                floatVariable = bt.GetVariable(SharedVariableNames.AttackRange) as SharedFloat;
                if (floatVariable != null) floatVariable.Value = 3.0f;

                floatVariable = bt.GetVariable(SharedVariableNames.AttackCooldown) as SharedFloat;
                if (floatVariable != null) floatVariable.Value = 3.0f;

                floatVariable = bt.GetVariable(SharedVariableNames.AttackCooldown) as SharedFloat;
                if (floatVariable != null) floatVariable.Value = 3.0f;

                floatVariable = bt.GetVariable(SharedVariableNames.SkillCooldown) as SharedFloat;
                if (floatVariable != null) floatVariable.Value = 3.0f;                
            }


            // Health is a fraction, starting at 1.0 for full. OnCharacterHealthChanged must be
            // given values on the same scale.
            m_healthPercentageSharedVariable = bt.GetVariable(SharedVariableNames.HeathPercentage) as SharedFloat;
            if (m_healthPercentageSharedVariable != null)
            {
                m_healthPercentageSharedVariable.Value = 1.0f;
            }

            m_tauntedSharedVariable = bt.GetVariable(SharedVariableNames.Taunted) as SharedBool;           
            if (m_tauntedSharedVariable != null)
            {
                m_tauntedSharedVariable.Value = false;
            }

            var randomIntVaribale = bt.GetVariable(SharedVariableNames.RandomSeed) as SharedInt;
            if (randomIntVaribale != null)
            {
                // The cast truncates the time, so 5.7 s becomes 5 before the counter is added.
                randomIntVaribale.Value = (int)UnityEngine.Time.timeSinceLevelLoad + s_counter;
                ++s_counter;
            }                       

            // The list is rebuilt on each call, so calling this again drops the delays tracked
            // before.
            m_actionDelays = new List<SharedFloat>();
            for (int i = 0; i < m_actionDelaysNames.Length; i++)
            {                
                var v = bt.GetVariable(m_actionDelaysNames[i]);
                if (v != null)
                {
                    var actionDelayVariable = v as SharedFloat;
                    // A delay starts at the cap, 120.
                    actionDelayVariable.Value = MAX_ACTION_DELAY;
                    m_actionDelays.Add(actionDelayVariable);
                }
            }

            //We will launch the behavior tree by our self so that we can restart it manually when we want.            
            bt.StartWhenEnabled = false;
            // With StartWhenEnabled off, the tree runs only once StartBehaviorTree is called.
            // RestartWhenComplete then reruns it each time it finishes.
            bt.RestartWhenComplete = true;            
        }

        /// <summary>
        /// Relies on m_bt being assigned first. Each value is written only when the tree defines
        /// that variable.
        /// </summary>
        private void SetEnemyData(EnemyData enemyData)
        {
            var floatVariable = m_bt.GetVariable(SharedVariableNames.MinMoveDistance) as SharedFloat;
            if (floatVariable != null) floatVariable.Value = enemyData.m_minMoveDistance;

            floatVariable = m_bt.GetVariable(SharedVariableNames.DetectRange) as SharedFloat;
            if (floatVariable != null) floatVariable.Value = enemyData.m_detectRange;

            floatVariable = m_bt.GetVariable(SharedVariableNames.LoseTargetRange) as SharedFloat;
            if (floatVariable != null) floatVariable.Value = enemyData.m_loseTargetRange;

            floatVariable = m_bt.GetVariable(SharedVariableNames.AttackRange) as SharedFloat;
            if (floatVariable != null) floatVariable.Value = enemyData.m_attackRange;

            floatVariable = m_bt.GetVariable(SharedVariableNames.AttackCooldown) as SharedFloat;
            if (floatVariable != null) floatVariable.Value = enemyData.m_attackCooldown;

            floatVariable = m_bt.GetVariable(SharedVariableNames.SkillCooldown) as SharedFloat;            
            if (floatVariable != null) floatVariable.Value = enemyData.m_skillCooldown;

        }

        public void StartBehaviorTree()
        {
            // The behavior is enabled before Start is called.
            m_bt.EnableBehavior();
            m_bt.Start();
        }

        public void StopBehaviorTree()
        {
            m_bt.DisableBehavior();
        }

        /// <summary>
        /// Adds dt to every tracked delay and clamps it at MAX_ACTION_DELAY. For example, 119.5
        /// plus a dt of 1.0 gives 120, not 120.5.
        /// </summary>
        public void ManualUpdate(float dt)
        {            
            for (int i = 0; i < m_actionDelays.Count; i++)
            {
                var t = m_actionDelays[i];
                t.Value = Mathf.Min(MAX_ACTION_DELAY, t.Value + dt);
            }
        }

        public void OnCharacterHealthChanged(float newPercentage)
        {
            // Does nothing when the tree defines no health variable.
            if (m_healthPercentageSharedVariable != null)
            {
                m_healthPercentageSharedVariable.Value = newPercentage;
            }
        }
    }
}
