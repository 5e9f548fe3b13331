using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// One instance of T per scene (or for the whole run with m_DontDestroyOnLoad). The instance
    /// registers itself in Awake, but Instance also looks the object up in the scene, so a
    /// subclass that hides Awake, or a caller asking from another object's Awake before this one
    /// has run, still gets it.
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviourExtended where T : MonoBehaviourExtended
    {
        private static T m_instance;

        /// <summary>
        /// Set it in the constructor or before Awake: it is read once, when the instance registers.
        /// </summary>
        protected bool m_DontDestroyOnLoad = false;

        /// <summary>
        /// Null when no live object of type T exists. A destroyed instance reads as null, so the
        /// next access finds the object that replaced it.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = FindObjectOfType<T>();
                }
                return m_instance;
            }
        }

        public static bool IsCreated()
        {
            return Instance != null;
        }

        /// <summary>
        /// The first instance wins: a second live one logs a warning and is not registered.
        /// </summary>
        public virtual void Awake()
        {
            if (m_instance != null && m_instance != this)
            {
                Debug.LogWarning("Another " + typeof(T).Name + " is already registered; " + name + " is ignored.");
                return;
            }

            m_instance = this as T;

            if (m_DontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        public virtual void OnDestroy()
        {
            if (m_instance == this)
            {
                m_instance = null;
            }
        }
    }
}
