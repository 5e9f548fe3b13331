/*
 * A box trigger sized from GameEventTriggerInfo. When the player's collider enters, it starts
 * every registered game event in order and then deactivates its GameObject, so it fires once until
 * reactivated.
 */
using System;
using MightyAttributes;
using UnityEngine;
using Rendavio;
using System.Collections.Generic;

namespace WelroLor
{
    [RequireComponent(typeof(BoxCollider))]
    public sealed class GameEventTrigger : MonoBehaviourExtended
    {
        public RoomGameEventTriggerInfo GameEventTriggerInfo;
        [HideInEditorMode, ReadOnly] public Vector3 ColliderSize { get { return m_collider.size; } }

        private BoxCollider                m_collider;
        private List<IGameEvent> m_gameEvents = new List<IGameEvent>();

        /* Initialization */
        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Public so the collider can be fetched before Awake; ColliderSize and Refresh both depend
        /// on it.
        /// </summary>
        public void Initialize()
        {
            m_collider = GetComponent<BoxCollider>();
        }

        /* Game events */
        public void AddGameEvent(IGameEvent gameEvent)
        {
            m_gameEvents.Add(gameEvent);
        }

        public void ClearGameEvents()
        {
            m_gameEvents.Clear();
        }

        /* Methods */
        public void Refresh()
        {
            // Copies the configured size onto the collider; call it again after
            // GameEventTriggerInfo changes.
            m_collider.size  = GameEventTriggerInfo.Size;
        }

        private void OnTriggerEnter(Collider collider)
        {
            if (WelroLorEntitiesManager.Instance.IsPlayersCollider(collider) && m_gameEvents != null)
            {
                // The count is read once, so events added while others are starting are not
                // started this time.
                for (int i = m_gameEvents.Count, j = 0; j < i; ++j)
                {
                    m_gameEvents[j].StartGameEvent();
                }

                gameObject.SetActive(false);
            }
        }
    }
}
