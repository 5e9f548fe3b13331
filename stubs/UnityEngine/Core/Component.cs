// Stand-in for the Unity engine: Component and Behaviour (a part of a GameObject, and one that can be enabled).
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_engineGameObject;
        // Lifecycle state kept by the engine: Awake done, OnEnable currently in force, Start done or queued.
        internal bool m_engineAwoken;
        internal bool m_engineEnabled;
        internal bool m_engineStarted;
        internal bool m_engineStartQueued;

        /// <summary>
        /// After the component is destroyed this still returns its GameObject; Unity throws
        /// MissingReferenceException instead.
        /// </summary>
        public GameObject gameObject
        {
            get { return m_engineGameObject; }
        }

        public Transform transform
        {
            get { return m_engineGameObject != null ? m_engineGameObject.transform : null; }
        }

        public override string name
        {
            get { return m_engineGameObject != null ? m_engineGameObject.name : base.name; }
            set
            {
                if (m_engineGameObject != null)
                {
                    m_engineGameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public bool CompareTag(string tag)
        {
            return m_engineGameObject.CompareTag(tag);
        }

        // Whether messages (Update etc.) reach this component: enabled Behaviours, always for other components.
        internal virtual bool IsEnabledForMessages
        {
            get { return true; }
        }

        public T GetComponent<T>()
        {
            return m_engineGameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_engineGameObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_engineGameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_engineGameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_engineGameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_engineGameObject.GetComponentInParent<T>();
        }

        // Destruction of the component alone: OnDisable, OnDestroy, then it leaves its GameObject.
        internal override void DestroyNow()
        {
            if (m_engineDestroyed)
            {
                return;
            }
            if (m_engineEnabled)
            {
                m_engineEnabled = false;
                Messages.Call(this, "OnDisable");
            }
            if (m_engineAwoken)
            {
                Messages.Call(this, "OnDestroy");
            }
            m_engineDestroyed = true;
            PlayerLoop.ForgetComponent(this);
            if (m_engineGameObject != null)
            {
                m_engineGameObject.RemoveComponent(this);
            }
        }

        // Engine side of activation: Awake once, then OnEnable when enabled, and a Start queued for the next frame.
        internal void RunActivation()
        {
            if (m_engineDestroyed)
            {
                return;
            }
            if (!m_engineAwoken)
            {
                m_engineAwoken = true;
                Messages.Call(this, "Awake");
                if (m_engineDestroyed || !m_engineGameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (!m_engineEnabled && IsEnabledForMessages)
            {
                m_engineEnabled = true;
                Messages.Call(this, "OnEnable");
                if (!m_engineStarted && !m_engineStartQueued)
                {
                    m_engineStartQueued = true;
                    PlayerLoop.QueueStart(this);
                }
            }
        }

        internal void RunDeactivation()
        {
            if (m_engineDestroyed)
            {
                return;
            }
            if (m_engineEnabled)
            {
                m_engineEnabled = false;
                Messages.Call(this, "OnDisable");
            }
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                if (m_engineDestroyed || m_engineGameObject == null || !m_engineGameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    RunActivation();
                }
                else
                {
                    RunDeactivation();
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_enabled && m_engineGameObject != null && m_engineGameObject.activeInHierarchy; }
        }

        internal override bool IsEnabledForMessages
        {
            get { return m_enabled; }
        }
    }
}
