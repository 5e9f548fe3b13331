/*
 * Collectible that carries a Drop. It enables a spin animation for gear and material, stays
 * registered with the DropManager while out of the pool, and on collection plays a sound and
 * reports the drop to WelroLorSystem before clearing it.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public sealed class CollectibleDrop : Collectible
    {
        //PUBLIC MEMBERS
        public Drop m_drop;

        //PRIVATE MEMBERS
        private AudioComponent m_AudioComponent;

        private Animation m_turnAnimation;

        [SerializeField]
        private SoundData m_CollectSFX;

        private MeshFilter m_meshFilter;

        #region PUBLIC MEMBERS - behaviour
        #region CONTENTS MGMT
        /// <summary>
        /// The auto-collect timer is set before the base Reset starts Dropping, so Idle reads it on
        /// entry.
        /// </summary>
        public void Reset(Drop drop, Vector3 position, Vector3 destination, float autoCollectTimer)
        {
            m_drop = drop;
            var dropType = drop.GetDropType();
            // Only gear and material spin; m_turnAnimation must exist, because it is used without
            // a check.
            if (dropType == DropType.Gear || dropType == DropType.Material)
                m_turnAnimation.enabled = true;
            else
                m_turnAnimation.enabled = false;
            
            FSM.SetAutoCollectThresholdTimer(autoCollectTimer);
            
            Reset(position, destination);
        }
        #endregion //CONTENT MGMT

        #region BEHAVIORS
        public override void OnBackFromPool()
        {
            base.OnBackFromPool();
            WelroLorSystem.Instance.DropManager.RegisterCollectibleDrop(this);
        }

        public override void OnReturnToPool(bool populating)
        {
            // Unregistering is skipped while populating is true.
            if (false == populating)
                WelroLorSystem.Instance.DropManager.UnregisterCollectibleDrop(this);
            base.OnReturnToPool(populating);
        }

        public void PlayCollectSFX()
        {
            if (m_AudioComponent == null)
                return;
            m_AudioComponent.Play(m_CollectSFX);
        }

        public override bool IsCollectSFXPlaying()
        {
            // m_AudioComponent is created in Awake only when m_CollectSFX is set, so this check
            // also guards the component.
            if (m_CollectSFX == null)
                return false;

            return m_AudioComponent.IsPlaying(m_CollectSFX);
        }

        public override void Collect()
        {
            base.Collect();

            PlayCollectSFX();

            // The drop is reported first, then cleared, so each Reset must supply a new drop.
            WelroLorSystem.Instance.OnDropCollected(m_drop);
            m_drop = null;
        }
        #endregion //BEHAVIORS

        #endregion //PUBLIC MEMBERS - behavior

        #region PROTECTED & PRIVATE MEMEBERS
        protected override void Awake()
        {
            base.Awake();

            // Taken from the mesh object; Reset relies on it being present.
            m_turnAnimation = m_mesh.GetComponent<Animation>();

            if (m_CollectSFX != null)
                m_AudioComponent = new AudioComponent(transform);
        }
        #endregion //PROTECTED & PRIVATE MEMEBERS
    }
}
