// Stand-in for the Unity engine: RuntimeAnimatorController, here a plain state list that a host or test builds in code.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The controller asset an Animator plays. The engine builds it in the editor; here the host or a
    /// test builds it in code: states (name, length, loop, behaviours), transitions between them on
    /// parameters or on the state's end, and transitions from any state. The first state added is the
    /// default state unless defaultState names another.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        private readonly List<AnimatorControllerState> m_states = new List<AnimatorControllerState>();
        private readonly List<AnimatorControllerTransition> m_anyStateTransitions = new List<AnimatorControllerTransition>();

        /// <summary>
        /// Name of the state entered first; null or empty means the first state added.
        /// </summary>
        public string defaultState;

        public List<AnimatorControllerState> states { get { return m_states; } }

        public List<AnimatorControllerTransition> anyStateTransitions { get { return m_anyStateTransitions; } }

        public AnimatorControllerState AddState(string name, float length, bool loop = false)
        {
            AnimatorControllerState state = new AnimatorControllerState(name, length, loop);
            m_states.Add(state);
            return state;
        }

        /// <summary>
        /// A transition taken from whatever state plays (checked before the state's own ones).
        /// </summary>
        public AnimatorControllerTransition AddAnyStateTransition(string destinationState)
        {
            AnimatorControllerTransition transition = new AnimatorControllerTransition(destinationState);
            m_anyStateTransitions.Add(transition);
            return transition;
        }

        public AnimatorControllerState FindState(string name)
        {
            for (int i = 0; i < m_states.Count; i++)
            {
                if (m_states[i].Matches(name))
                {
                    return m_states[i];
                }
            }
            return null;
        }

        internal AnimatorControllerState GetDefaultState()
        {
            if (!string.IsNullOrEmpty(defaultState))
            {
                AnimatorControllerState state = FindState(defaultState);
                if (state != null)
                {
                    return state;
                }
            }
            return m_states.Count > 0 ? m_states[0] : null;
        }
    }

    /// <summary>
    /// One state of a controller: its clip's length in seconds, whether it loops, its own speed, the
    /// StateMachineBehaviours attached to it (templates: each Animator plays its own copies) and its
    /// outgoing transitions, checked in the order added.
    /// </summary>
    public sealed class AnimatorControllerState
    {
        public const string BaseLayerName = "Base Layer";

        private readonly string m_name;
        private readonly List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();
        private readonly List<AnimatorControllerTransition> m_transitions = new List<AnimatorControllerTransition>();

        public float length;
        public bool loop;
        public float speed = 1.0f;
        /// <summary>
        /// The clip the state plays (GetCurrentAnimatorClipInfo); a blank clip of the state's length when not set.
        /// </summary>
        public AnimationClip motion;

        public AnimatorControllerState(string name, float length, bool loop)
        {
            m_name = name;
            this.length = length;
            this.loop = loop;
        }

        public string name { get { return m_name; } }

        public int shortNameHash { get { return Animator.StringToHash(m_name); } }

        public int fullPathHash { get { return Animator.StringToHash(BaseLayerName + "." + m_name); } }

        public List<StateMachineBehaviour> behaviours { get { return m_behaviours; } }

        public List<AnimatorControllerTransition> transitions { get { return m_transitions; } }

        public AnimatorControllerState AddBehaviour(StateMachineBehaviour behaviour)
        {
            m_behaviours.Add(behaviour);
            return this;
        }

        public AnimatorControllerTransition AddTransition(string destinationState)
        {
            AnimatorControllerTransition transition = new AnimatorControllerTransition(destinationState);
            m_transitions.Add(transition);
            return transition;
        }

        /// <summary>
        /// A transition taken when the state has played to its end (exit time 1) with no other condition.
        /// </summary>
        public AnimatorControllerTransition AddExitTransition(string destinationState)
        {
            return AddTransition(destinationState).AtExitTime(1.0f);
        }

        internal bool Matches(string name)
        {
            return name == m_name || name == BaseLayerName + "." + m_name;
        }

        internal float EffectiveLength()
        {
            if (motion != null)
            {
                return motion.length;
            }
            return length;
        }
    }

    public enum AnimatorConditionMode
    {
        Trigger,
        If,
        IfNot,
        Greater,
        Less,
        Equals,
    }

    public sealed class AnimatorControllerCondition
    {
        public AnimatorConditionMode mode;
        public string parameter;
        public float threshold;
    }

    /// <summary>
    /// A transition to destinationState. It is taken when all its conditions hold and, when it has an
    /// exit time, once the state's normalized time reaches it. A transition with neither conditions
    /// nor exit time is never taken. Duration (seconds) is how long the old state keeps updating
    /// before its OnStateExit; 0 exits it at once.
    /// </summary>
    public sealed class AnimatorControllerTransition
    {
        private readonly string m_destination;
        private readonly List<AnimatorControllerCondition> m_conditions = new List<AnimatorControllerCondition>();

        public bool hasExitTime;
        public float exitTime = 1.0f;
        public float duration;
        /// <summary>
        /// Normalized time the destination state starts at.
        /// </summary>
        public float offset;
        /// <summary>
        /// For a transition from any state: may it restart the state already playing (engine default true).
        /// </summary>
        public bool canTransitionToSelf = true;

        public AnimatorControllerTransition(string destinationState)
        {
            m_destination = destinationState;
        }

        public string destinationState { get { return m_destination; } }

        public List<AnimatorControllerCondition> conditions { get { return m_conditions; } }

        public AnimatorControllerTransition When(AnimatorConditionMode mode, string parameter, float threshold = 0.0f)
        {
            AnimatorControllerCondition condition = new AnimatorControllerCondition();
            condition.mode = mode;
            condition.parameter = parameter;
            condition.threshold = threshold;
            m_conditions.Add(condition);
            return this;
        }

        public AnimatorControllerTransition WhenTrigger(string trigger)
        {
            return When(AnimatorConditionMode.Trigger, trigger);
        }

        public AnimatorControllerTransition WhenBool(string parameter, bool value)
        {
            return When(value ? AnimatorConditionMode.If : AnimatorConditionMode.IfNot, parameter);
        }

        public AnimatorControllerTransition AtExitTime(float normalizedExitTime)
        {
            hasExitTime = true;
            exitTime = normalizedExitTime;
            return this;
        }
    }
}
