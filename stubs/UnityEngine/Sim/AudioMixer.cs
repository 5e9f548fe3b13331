// Stand-in for the Unity engine: UnityEngine.Audio.AudioMixer and AudioMixerGroup (exposed parameters kept as values; no sound).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>();

        /// <summary>
        /// Sets an exposed parameter; every name is taken as exposed.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            m_parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (name != null && m_parameters.TryGetValue(name, out value))
            {
                return true;
            }
            value = 0.0f;
            return false;
        }
    }

    public class AudioMixerGroup : Object
    {
    }
}
