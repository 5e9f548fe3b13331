/*
 * A collectible that, when picked up by a GameCharacter, runs a MightyAction on that character and
 * advances it every frame. Awake builds the action from the serialized data, Collect starts it,
 * and ManualUpdate adds game delta time to m_ActionTime and feeds the normalized time to the
 * action. The collectible registers with the CollectibleManager when taken from the pool and
 * unregisters on a non-populating return, which is how the manager's ManualUpdate reaches it.
 * IsCollectVFXPlaying stays true while the action's effect is still running.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// An collectible which triggers an specified action when we it collected.
    /// </summary>
    public sealed class EffectiveCollectible : Collectible
    {
        //---------------------------------------------------------------------

        // The action triggered by this collectible
        [SerializeField]
        private MightyActionData m_ActionData;

        /// <summary>
        /// Stays null when no action data is set; Collect then starts nothing, and ManualUpdate
        /// never gets past the started check.
        /// </summary>
        private MightyAction m_Action;
        bool m_IsActionStarted;
        float m_ActionTime;
        /// <summary>
        /// The character is kept by id and looked up each frame, so a character that has
        /// disappeared is detected.
        /// </summary>
        ushort m_CharacterId;

        /// <summary>
        /// Passed to the FSM only in Awake, so later changes to this field do not reach it through
        /// this code.
        /// </summary>
        public float m_AutoCollectThresholdTimer = 0f;

        //---------------------------------------------------------------------

        protected override void Awake()
        {
            base.Awake();

            FSM.SetAutoCollectThresholdTimer(m_AutoCollectThresholdTimer);

            if (null != m_ActionData)
                m_Action = new MightyAction(m_ActionData);
        }

        //---------------------------------------------------------------------

        public override void Reset(Vector3 position, Vector3 destination)
        {
            // Clears the action state so a reused pooled instance starts again from time zero.
            m_IsActionStarted = false;
            m_ActionTime = 0;

            base.Reset(position, destination);
        }

        //---------------------------------------------------------------------

        public override void OnBackFromPool()
        {
            base.OnBackFromPool();

            Rendavio.SingletonMonoBehaviour<WelroLorSystem>.Instance.CollectibleManager.RegisterCollectible(this);
        }

        //---------------------------------------------------------------------

        public override void OnReturnToPool(bool populating)
        {
            // Registration happens only in OnBackFromPool, and only a non-populating return
            // unregisters.
            if (!populating)
            {
                Rendavio.SingletonMonoBehaviour<WelroLorSystem>.Instance.CollectibleManager.UnregisterCollectible(this);
            }

            // Don't update this collectible anymore
            m_IsActionStarted = false;

            m_CharacterId = 0;

            base.OnReturnToPool(populating);
        }

        //---------------------------------------------------------------------

        public override void Collect()
        {
            base.Collect();

            // If the collector has no GameCharacter component, GetComponent yields null and no
            // action starts.
            GameCharacter iCollector = FSM.CollectorTransform.gameObject.GetComponent<GameCharacter>();
            if (null != iCollector && m_Action != null)
            {
                // ONLY HANDLING MOST COMMON CASE: GAMECHARACTER
                // We can imagine that a collector is not the game character, but we would have to do some generic
                StartAction(iCollector);
            }
        }

        public override bool IsCollectVFXPlaying()
        {
            if (base.IsCollectVFXPlaying())
            {
                return true;
            }

            // Example: with AnimationCustomDuration 2 and a non-null effect VFX, this is true at
            // m_ActionTime 1.5 and false once the clamped time reaches 2.
            return m_Action != null && m_Action.ActionEffect.m_effectVfx != null && m_ActionTime < m_Action.AnimationCustomDuration;
        }

        //---------------------------------------------------------------------

        void StartAction(GameCharacter character)
        {
            m_CharacterId = character.GetCharacterId();
            m_Action.Initialize(character, null);
            // The out flag is required by the call but is not read afterwards.
            bool iDontSendHitStateMsg = false;
            m_Action.StartAction(character, out iDontSendHitStateMsg, false);
            m_IsActionStarted = true;
        }

        //---------------------------------------------------------------------

        public override void ManualUpdate()
        {
            base.ManualUpdate();

            if (!m_IsActionStarted)
            {
                return;
            }

            GameCharacter iCharacter = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(m_CharacterId);
            if (null == iCharacter)
            {
                // Jumping the time to the full duration makes IsCollectVFXPlaying return false and
                // stops further updates.
                m_ActionTime = m_Action.AnimationCustomDuration;
                m_IsActionStarted = false;
            }
            else
            {
                // The time is clamped to the duration. For example, with a duration of 1.0, a
                // current time of 0.95 and a delta of 0.1, the time becomes 1.0, so the normalized
                // value never goes above 1.
                m_ActionTime = Mathf.Min(m_Action.AnimationCustomDuration, m_ActionTime + Rendavio.TimeManager.GameDeltaTime);

                m_Action.OnNormalizedTimeUpdate(m_ActionTime / m_Action.AnimationCustomDuration, iCharacter);
            }
        }
    }
}
