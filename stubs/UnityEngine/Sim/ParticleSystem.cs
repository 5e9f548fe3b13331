// Stand-in for the Unity engine: ParticleSystem (5.4-era properties; no particles drawn, it is only alive for its duration) and ParticleSystemRenderer.
namespace UnityEngine
{
    /// <summary>
    /// Plays for startDelay then duration seconds of scaled game time, or until Stop when it loops.
    /// No particle is simulated: the system is alive exactly while it plays. Engine defaults: a
    /// 5 s duration, looping, played when its object is switched on.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        private float m_duration = 5.0f;
        private float m_startDelay;
        private bool m_loop = true;
        private bool m_playOnAwake = true;
        private Color m_startColor = Color.white;

        private bool m_playing;
        private float m_delayLeft;
        private float m_time;

        /// <summary>
        /// Length of one cycle in seconds; settable here, as the asset that would set it is not loaded.
        /// </summary>
        public float duration
        {
            get { return m_duration; }
            set { m_duration = Mathf.Max(0.0f, value); }
        }

        public float startDelay
        {
            get { return m_startDelay; }
            set { m_startDelay = Mathf.Max(0.0f, value); }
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

        public Color startColor
        {
            get { return m_startColor; }
            set { m_startColor = value; }
        }

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public bool isStopped
        {
            get { return !m_playing; }
        }

        /// <summary>
        /// Position in the current cycle, in seconds.
        /// </summary>
        public float time
        {
            get { return m_time; }
            set { m_time = Mathf.Clamp(value, 0.0f, m_duration); }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            if (!m_playing && gameObject.activeInHierarchy)
            {
                m_playing = true;
                m_time = 0.0f;
                m_delayLeft = m_startDelay;
            }
            if (withChildren)
            {
                foreach (ParticleSystem child in Children())
                {
                    child.Play(false);
                }
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            m_playing = false;
            m_delayLeft = 0.0f;
            if (withChildren)
            {
                foreach (ParticleSystem child in Children())
                {
                    child.Stop(false);
                }
            }
        }

        /// <summary>
        /// Removes the particles; as none are simulated, only the children are told.
        /// </summary>
        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            if (withChildren)
            {
                foreach (ParticleSystem child in Children())
                {
                    child.Clear(false);
                }
            }
        }

        /// <summary>
        /// Whether this system or one of its children still plays.
        /// </summary>
        public bool IsAlive()
        {
            if (m_playing)
            {
                return true;
            }
            foreach (ParticleSystem child in Children())
            {
                if (child.m_playing)
                {
                    return true;
                }
            }
            return false;
        }

        private ParticleSystem[] Children()
        {
            ParticleSystem[] all = gameObject.GetComponentsInChildren<ParticleSystem>();
            int count = 0;
            for (int i = 0; i < all.Length; i++)
            {
                if (!ReferenceEquals(all[i], this))
                {
                    all[count++] = all[i];
                }
            }
            System.Array.Resize(ref all, count);
            return all;
        }

        private void OnEnable()
        {
            if (m_playOnAwake)
            {
                Play(false);
            }
        }

        private void OnDisable()
        {
            m_playing = false;
            m_time = 0.0f;
        }

        private void Update()
        {
            if (!m_playing)
            {
                return;
            }
            float deltaTime = Time.deltaTime;
            if (m_delayLeft > 0.0f)
            {
                m_delayLeft -= deltaTime;
                if (m_delayLeft > 0.0f)
                {
                    return;
                }
                deltaTime = -m_delayLeft;
                m_delayLeft = 0.0f;
            }
            m_time += deltaTime;
            if (m_time >= m_duration)
            {
                if (m_loop && m_duration > 0.0f)
                {
                    m_time %= m_duration;
                }
                else if (!m_loop)
                {
                    m_time = m_duration;
                    m_playing = false;
                }
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
