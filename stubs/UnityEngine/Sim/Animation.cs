// Stand-in for the Unity engine: the legacy Animation component, AnimationState, AnimationClip and WrapMode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
    }

    /// <summary>
    /// An animation asset; art is not loaded, so it is blank with a length the host or a test sets.
    /// </summary>
    public sealed class AnimationClip : Object
    {
        private float m_length;

        public float length
        {
            get { return m_length; }
            set { m_length = value; }
        }
    }

    /// <summary>
    /// One clip of an Animation component: where it is (time) and how fast it plays.
    /// </summary>
    public sealed class AnimationState
    {
        private readonly AnimationClip m_clip;
        private readonly string m_name;

        internal bool m_enabled;
        internal float m_time;
        internal float m_speed = 1.0f;
        internal WrapMode m_wrapMode;

        internal AnimationState(AnimationClip clip, string name)
        {
            m_clip = clip;
            m_name = name;
        }

        internal string name { get { return m_name; } }

        public float time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public float length
        {
            get { return m_clip != null ? m_clip.length : 0.0f; }
        }

        // Whether the state has played to its end and stops (Once); Loop, PingPong and ClampForever go on.
        internal bool IsFinished()
        {
            if (m_wrapMode == WrapMode.Loop || m_wrapMode == WrapMode.PingPong || m_wrapMode == WrapMode.ClampForever)
            {
                return false;
            }
            return m_speed >= 0.0f ? m_time >= length : m_time <= 0.0f;
        }
    }

    /// <summary>
    /// The legacy animation player: clips by name, each played for its length at its speed in scaled
    /// game time (Loop and PingPong until stopped). Play() plays the first clip added.
    /// </summary>
    public sealed class Animation : Behaviour
    {
        private readonly List<AnimationState> m_states = new List<AnimationState>();
        private bool m_playAutomatically = true;
        private WrapMode m_wrapMode = WrapMode.Default;
        private bool m_startDone;

        public bool playAutomatically
        {
            get { return m_playAutomatically; }
            set { m_playAutomatically = value; }
        }

        public WrapMode wrapMode
        {
            get { return m_wrapMode; }
            set
            {
                m_wrapMode = value;
                foreach (AnimationState state in m_states)
                {
                    state.m_wrapMode = value;
                }
            }
        }

        public AnimationState this[string name]
        {
            get { return Find(name); }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in m_states)
                {
                    if (state.m_enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState existing = Find(newName);
            if (existing != null)
            {
                m_states.Remove(existing);
            }
            AnimationState state = new AnimationState(clip, newName);
            state.m_wrapMode = m_wrapMode;
            m_states.Add(state);
        }

        public bool Play()
        {
            return m_states.Count > 0 && Play(m_states[0].name);
        }

        /// <summary>
        /// Plays that clip from its start and stops the others.
        /// </summary>
        public bool Play(string animation)
        {
            AnimationState target = Find(animation);
            if (target == null || !isActiveAndEnabledHere())
            {
                return false;
            }
            foreach (AnimationState state in m_states)
            {
                if (state != target)
                {
                    state.m_enabled = false;
                    state.m_time = 0.0f;
                }
            }
            if (!target.m_enabled)
            {
                target.m_time = target.m_speed >= 0.0f ? 0.0f : target.length;
            }
            target.m_enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState state in m_states)
            {
                state.m_enabled = false;
                state.m_time = 0.0f;
            }
        }

        private bool isActiveAndEnabledHere()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        private AnimationState Find(string name)
        {
            foreach (AnimationState state in m_states)
            {
                if (state.name == name)
                {
                    return state;
                }
            }
            return null;
        }

        private void OnEnable()
        {
            if (m_playAutomatically && m_startDone)
            {
                Play();
            }
        }

        private void Start()
        {
            m_startDone = true;
            if (m_playAutomatically && !isPlaying)
            {
                Play();
            }
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (AnimationState state in m_states)
            {
                if (!state.m_enabled)
                {
                    continue;
                }
                state.m_time += deltaTime * state.m_speed;
                if (state.IsFinished())
                {
                    state.m_enabled = false;
                    state.m_time = 0.0f;
                }
            }
        }
    }
}
