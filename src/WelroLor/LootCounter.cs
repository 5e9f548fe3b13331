/*
 * Counts gathered loot drops on the HUD, optionally previewing each one as a card that flies to
 * the counter. Gathered drops are queued. A small state machine, ticked by ManualUpdate, waits for
 * a queued drop, shows its card preview for the preview's show duration while sliding it toward
 * the counter, then bumps the counter, emits particles, dequeues the drop and returns to waiting.
 * Without a card preview the show step is skipped. Initialize, run from Start and Reset, zeroes
 * the count, clears the queue and restarts in the waiting state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Legacy in-game HUD class.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Animator))]
    public class LootCounter : MonoBehaviourExtended
    {
        /*********************************************
        * Member
        */

        private Animator m_Animator;
        private RectTransform m_RectTransform;
        private Text m_Label;

        public LootCounter_CardPreview m_CardPreview;
        public RectTransform m_LootCounterAlternativeTransform;

        [SerializeField] private GameObject m_LootEffects;

        private GUIParticleSystem m_LootParticleSystem;

        /// <summary>
        /// Drops already counted; the label shows it as "x" followed by the number.
        /// </summary>
        private int m_LootCount;

        /// <summary>
        /// NONE has no state registered in LootCounterFSM; only WAIT, SHOW and INCREMENT are
        /// mapped.
        /// </summary>
        private enum LootCounterStateIndex
        {
            NONE,
            WAIT,
            SHOW,
            INCREMENT
        }
        private FSM<LootCounterStateIndex> m_LootCounterFSM;

        struct LootIndex
        {
            public DropType m_DropType;
            public int m_DropIndex;

            public LootIndex(DropType dropType, int dropIndex)
            {
                m_DropType = dropType;
                m_DropIndex = dropIndex;
            }
        }
        /// <summary>
        /// First-in, first-out list of drops waiting to be shown; the head is the drop being
        /// previewed, and only Increment removes it.
        /// </summary>
        private Queue<LootIndex> m_LootIndexQueue = new Queue<LootIndex>();


        /*********************************************
        * Methods
        */

        #region AnimatorTriggers
        static string s_Animator_OnBump = "OnBump";
        #endregion

        #region MonoBehaviour
        /// <summary>
        /// Called right before the game starts. Use for local references.
        /// </summary>
        private void Awake()
        {
            m_Animator = GetComponent<Animator>();
            m_RectTransform = GetComponent<RectTransform>();
            m_Label = GetComponentInChildren<Text>();

            // The particle system is added on demand when the effects object lacks one; without
            // m_LootEffects it stays null.
            if (m_LootEffects != null)
            {
                m_LootParticleSystem = m_LootEffects.GetComponent<GUIParticleSystem>();
                if (m_LootParticleSystem == null)
                {
                    m_LootParticleSystem = m_LootEffects.AddComponent<GUIParticleSystem>();
                }
            }

            // Created in Awake so that Start's call to Initialize can start it.
            m_LootCounterFSM = new LootCounterFSM(this);
        }

        private void Start()
        {
            Initialize();
        }
        #endregion

        public void Initialize()
        {
            m_LootCount = 0;
            SetCounterText(m_LootCount);

            m_LootIndexQueue.Clear();

            m_LootCounterFSM.Start(LootCounterStateIndex.WAIT);
        }

        public void Reset()
        {
            Initialize();
        }
        
        public void OnGearDropGathered(int gearDropIndex)
        {
            PushLootCard(DropType.Gear, gearDropIndex);
        }

        public void OnMaterialDropGathered(int materialDropIndex)
        {
            PushLootCard(DropType.Material, materialDropIndex);
        }

        /// <summary>
        /// Only queues the drop; it is shown on a later ManualUpdate, once WAIT sees a non-empty
        /// queue.
        /// </summary>
        public void PushLootCard(DropType dropType, int dropIndex)
        {
            m_LootIndexQueue.Enqueue(new LootIndex(dropType, dropIndex));
        }

        public void PullLootCard()
        {
            m_LootIndexQueue.Dequeue();
        }

        public bool HasLootCardToShow()
        {
            return m_LootIndexQueue.Count > 0;
        }

        /// <summary>
        /// Puts the state machine into SHOW or INCREMENT at once instead of waiting for WAIT to
        /// pick the drop up; with an empty queue it returns false and changes nothing.
        /// </summary>
        public bool TryShowLootCard()
        {
            if (!HasLootCardToShow())
                return false;

            if (m_CardPreview != null)
            {
                m_LootCounterFSM.Start(LootCounterStateIndex.SHOW);
            }
            else
            {
                m_LootCounterFSM.Start(LootCounterStateIndex.INCREMENT);
            }

            return true;
        }

        private float ShowCardPreview()
        {
            float time = 0.0f;
            // Peeks rather than dequeues, so the same drop stays at the head until Increment
            // removes it; the drop index selects from the matching reward-pack list. Any other
            // drop type gives a zero duration, so SHOW ends on its first check.
            switch(m_LootIndexQueue.Peek().m_DropType)
            {
                case DropType.Gear:
                    time = m_CardPreview.Show( SingletonMonoBehaviour<WelroLorSystem>.Instance.RewardPack.GearDrops[m_LootIndexQueue.Peek().m_DropIndex]);
                    break;
                case DropType.Material:
                    time = m_CardPreview.Show( SingletonMonoBehaviour<WelroLorSystem>.Instance.RewardPack.MaterialDrops[m_LootIndexQueue.Peek().m_DropIndex] );
                    break;
            }
            return time;
        }

        public void HideCardPreview()
        {
            m_CardPreview.Hide();
        }

        public void TranslateCardPreview()
        {
            // Moves toward the alternative transform when one is set, else this counter's own RectTransform.
            if (m_LootCounterAlternativeTransform != null)
            {
                m_CardPreview.Translate( m_LootCounterAlternativeTransform );
            }
            else
            {
                m_CardPreview.Translate(m_RectTransform);
            }
        }

        public void Increment()
        {
            m_Animator.SetTrigger(s_Animator_OnBump);
            EmitParticles();
            PullLootCard();
            // Pre-increment shows the new total: from 2 the label becomes "x3".
            SetCounterText(++m_LootCount);
        }

        private void SetCounterText(int lootCount)
        {
            m_Label.text = "x" + lootCount;
        }

        #region FxMethods
        public void EmitParticles()
        {
            m_LootParticleSystem.PlayParticles();
        }

        public void ShowEffects()
        {
            m_LootParticleSystem.ShowParticles();
            m_CardPreview.ShowEffects();
        }

        public void HideEffects()
        {
            m_LootParticleSystem.HideParticles();
            m_CardPreview.HideEffects();
        }
        #endregion

        public override void ManualUpdate()
        {
            // Paused GUI time (dt of 0) or an inactive counter freezes both the state machine and
            // the card preview.
            float dt = TimeManager.GUIDeltaTime;
            if (dt == 0.0f || !gameObject.activeInHierarchy)
                return;

            m_LootCounterFSM.ManualUpdate();
            if (m_CardPreview != null)
                m_CardPreview.ManualUpdate();
        }

        #region LootCounterFSM
        private abstract class LootCounterState : FSMState<LootCounterStateIndex>
        {
            protected LootCounter lootCounterRef;

            public LootCounterState(LootCounter lootCounter)
            {
                lootCounterRef = lootCounter;
            }
        }

        private class WaitState : LootCounterState
        {
            public WaitState(LootCounter lootCounter)
                : base(lootCounter)
            {
                lootCounterRef = lootCounter;
            }

            /// <summary>
            /// While the queue is empty, returning false keeps the machine in WAIT.
            /// </summary>
            public override bool GetNextState(ref LootCounterStateIndex nextState)
            {
                // WAIT goes to SHOW, or straight to INCREMENT when there is no card preview.
                if( lootCounterRef.HasLootCardToShow() )
                {
                    nextState = lootCounterRef.m_CardPreview != null ? LootCounterStateIndex.SHOW : LootCounterStateIndex.INCREMENT;
                    return true;
                }

                return false;
            }
        }

        private class ShowState : LootCounterState
        {
            private float stateDuration;
            private float stateTimer;

            public ShowState(LootCounter lootCounter)
                : base(lootCounter)
            {
                lootCounterRef = lootCounter;
            }

            public override void Enter()
            {
                stateTimer = 0.0f;
                // The duration is the length of the preview's show clip, measured once at startup,
                // so this state lasts as long as that animation.
                stateDuration = lootCounterRef.ShowCardPreview();
            }

            public override void ManualUpdate()
            {
                // Accumulates GUI time and moves the card each tick according to the preview's
                // current progress.
                stateTimer += TimeManager.GUIDeltaTime;
                lootCounterRef.TranslateCardPreview();
            }

            public override bool GetNextState(ref LootCounterStateIndex nextState)
            {
                // For example, a 0.5 s clip with 0.125 s ticks reaches 0.5 after four ticks and
                // moves on to INCREMENT.
                if( stateTimer >= stateDuration )
                {
                    nextState = LootCounterStateIndex.INCREMENT;
                    return true;
                }
                return false;
            }
        }

        private class IncrementState : LootCounterState
        {
            public IncrementState(LootCounter lootCounter)
                : base(lootCounter)
            {
                lootCounterRef = lootCounter;
            }

            public override void Enter()
            {
                // The count goes up once, on entry; GetNextState then returns WAIT at once, so
                // INCREMENT lasts a single step.
                lootCounterRef.Increment();
            }

            public override bool GetNextState(ref LootCounterStateIndex nextState)
            {
                nextState = LootCounterStateIndex.WAIT;
                return true; 
            }
        }

        /// <summary>
        /// Each state gets the owning counter so it can read the queue and call the counter's
        /// helpers.
        /// </summary>
        private class LootCounterFSM : FSM<LootCounterStateIndex>
        {
            public LootCounterFSM(LootCounter lootCounter)
            {
                m_StateMap.Add(LootCounterStateIndex.WAIT, new WaitState(lootCounter));
                m_StateMap.Add(LootCounterStateIndex.SHOW, new ShowState(lootCounter));
                m_StateMap.Add(LootCounterStateIndex.INCREMENT, new IncrementState(lootCounter));
            }
        }
        #endregion
    }
}
