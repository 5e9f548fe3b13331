// Stand-in for the Unity engine: ScriptableObject (data assets) and TextAsset (a text or binary file).
using System;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Instantiator.FillSerializedDefaults(instance, 0);
            instance.RunCreated();
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        // Awake then OnEnable, as the engine does when a ScriptableObject comes to life.
        internal void RunCreated()
        {
            Messages.Call(this, "Awake");
            Messages.Call(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            if (m_engineDestroyed)
            {
                return;
            }
            Messages.Call(this, "OnDisable");
            Messages.Call(this, "OnDestroy");
            m_engineDestroyed = true;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                int start = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
