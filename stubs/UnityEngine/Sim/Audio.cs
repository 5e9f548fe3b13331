// Stand-in for the Unity engine: AudioClip, AudioSource, AudioReverbFilter, AudioRolloffMode (no sound: a source only plays for its clip's length).
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    /// <summary>
    /// A sound asset; art is not loaded, so it is blank with a length and frequency the host or a test sets.
    /// </summary>
    public sealed class AudioClip : Object
    {
        private float m_length;
        private int m_frequency = 44100;

        /// <summary>
        /// The setters are stub-only; in Unity a clip's length and frequency are read-only and come
        /// from the loaded asset.
        /// </summary>
        public float length
        {
            get { return m_length; }
            set { m_length = value; }
        }

        public int frequency
        {
            get { return m_frequency; }
            set { m_frequency = value; }
        }
    }

    /// <summary>
    /// Plays nothing aloud: Play makes it playing for its clip's length (at |pitch|, in unscaled time as
    /// sound ignores timeScale), or until Stop when it loops. It stops when switched off.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_clip;
        private float m_volume = 1.0f;
        private float m_pitch = 1.0f;
        private bool m_loop;
        private bool m_playOnAwake = true;
        private bool m_playing;
        private float m_delay;
        private float m_time;

        public AudioClip clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_pitch; }
            set { m_pitch = value; }
        }

        public bool loop
        {
            get { return m_loop; }
            set { m_loop = value; }
        }

        public bool playOnAwake
        {
            get { return m_playOnAwake; }
            set { m_playOnAwake = value; }
        }

        public bool isPlaying
        {
            get { return m_playing && enabled && gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// Playback position in seconds (0 while waiting out a PlayDelayed delay).
        /// </summary>
        public float time
        {
            get { return m_playing && m_delay <= 0.0f ? m_time : 0.0f; }
        }

        public int timeSamples
        {
            get { return m_clip != null ? (int)(time * m_clip.frequency) : 0; }
        }

        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public int priority { get; set; } = 128;
        public float dopplerLevel { get; set; } = 1.0f;
        public float minDistance { get; set; } = 1.0f;
        public float maxDistance { get; set; } = 500.0f;
        public float panStereo { get; set; }
        public float reverbZoneMix { get; set; } = 1.0f;
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public void Play()
        {
            PlayDelayed(0.0f);
        }

        public void PlayDelayed(float delay)
        {
            // A missing clip or a disabled or inactive source returns silently here, while Unity
            // logs a warning when a disabled source is played.
            if (m_clip == null || !enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            m_playing = true;
            m_time = 0.0f;
            m_delay = Mathf.Max(0.0f, delay);
        }

        public void Stop()
        {
            m_playing = false;
            m_time = 0.0f;
            m_delay = 0.0f;
        }

        private void OnEnable()
        {
            if (m_playOnAwake && !m_playing)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            if (!m_playing)
            {
                return;
            }
            float deltaTime = Time.unscaledDeltaTime;
            if (m_delay > 0.0f)
            {
                m_delay -= deltaTime;
                if (m_delay > 0.0f)
                {
                    return;
                }
                deltaTime = -m_delay;
                m_delay = 0.0f;
            }
            if (m_clip == null)
            {
                Stop();
                return;
            }
            // A negative pitch still moves time forward here, whereas Unity plays the clip
            // backwards.
            m_time += deltaTime * Mathf.Abs(m_pitch);
            float length = m_clip.length;
            if (m_time >= length)
            {
                if (m_loop && length > 0.0f)
                {
                    m_time %= length;
                }
                else if (!m_loop)
                {
                    Stop();
                }
                else
                {
                    m_time = 0.0f;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the reverb settings it is given (no sound is processed).
    /// </summary>
    public sealed class AudioReverbFilter : Behaviour
    {
        public float decayHFRatio { get; set; } = 0.5f;
        public float decayTime { get; set; } = 1.0f;
        public float density { get; set; } = 100.0f;
        public float diffusion { get; set; } = 100.0f;
        public float dryLevel { get; set; }
        public float hfReference { get; set; } = 5000.0f;
        public float lfReference { get; set; } = 250.0f;
        public float reflectionsDelay { get; set; }
        public float reflectionsLevel { get; set; } = -10000.0f;
        public float reverbDelay { get; set; } = 0.04f;
        public float reverbLevel { get; set; }
        public float room { get; set; }
        public float roomHF { get; set; }
        public float roomLF { get; set; }
    }
}
