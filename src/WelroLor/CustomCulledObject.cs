using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Makes an object's children (e.g. a spawned particle) subject to a CustomCullingGroup: they
    /// are deactivated while the group culls the object and active again when it comes back.
    /// </summary>
    public class CustomCulledObject : MonoBehaviour
    {
        private CustomCullingGroup m_cullingGroup = null;
        private bool m_isVisible = true;
        private bool m_isRegistered = false;

        public CustomCullingGroup CullingGroup
        {
            set
            {
                if (m_isRegistered)
                {
                    Unregister();
                }
                m_cullingGroup = value;
            }
        }

        /// <summary>
        /// Starts culling; without a culling group the object simply stays visible.
        /// </summary>
        public void Register()
        {
            if (m_cullingGroup == null || m_isRegistered)
            {
                return;
            }

            m_isRegistered = true;
            m_cullingGroup.Register(this);
        }

        /// <summary>
        /// Stops culling and shows the content again.
        /// </summary>
        public void Unregister()
        {
            if (!m_isRegistered)
            {
                return;
            }

            m_isRegistered = false;
            if (m_cullingGroup != null)
            {
                m_cullingGroup.Unregister(this);
            }
            SetVisible(true);
        }

        public void SetVisible(bool visible)
        {
            if (m_isVisible == visible)
            {
                return;
            }

            m_isVisible = visible;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(visible);
            }
        }

        private void OnDestroy()
        {
            // Going away with its children: leave the group without showing them.
            if (m_isRegistered && m_cullingGroup != null)
            {
                m_cullingGroup.Unregister(this);
            }
            m_isRegistered = false;
        }
    }
}
