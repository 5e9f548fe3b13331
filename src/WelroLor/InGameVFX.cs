/*
 * Exposes three GameObject references, set in the Inspector, as read-only properties on a class
 * derived from SingletonMonoBehaviour.
 */
using UnityEngine;
using WelroLor;

namespace WelroLor
{
    public class InGameVFX : Rendavio.SingletonMonoBehaviour<InGameVFX>
    {
        /// <summary>
        /// Each field stays null until it is assigned in the Inspector, and the getters return it
        /// unchanged, so callers must handle null.
        /// </summary>
        [SerializeField]
        [Header("Hero VFX")]
        private GameObject m_heroTeleportIn = null;
        
        [SerializeField]
        private GameObject m_heroTeleportOut = null;
        
        [Header("Environment VFX")]
        [SerializeField]
        private GameObject m_doorClosing = null;
        
        public GameObject HeroTeleportIn
        {
            get { return m_heroTeleportIn; }
        }

        public GameObject HeroTeleportOut
        {
            get { return m_heroTeleportOut; }
        }

        public GameObject DoorClosing
        {
            get { return m_doorClosing; }
        }
    }
}
