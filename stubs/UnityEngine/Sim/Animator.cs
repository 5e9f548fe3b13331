// Stand-in for the Unity engine: Animator (plays a RuntimeAnimatorController's states and calls their StateMachineBehaviours), AnimatorStateInfo, AnimatorClipInfo.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Plays its controller's current state for the state's length at `speed` (scaled game time, each
    /// frame, or by Update(deltaTime)), calls OnStateEnter/OnStateUpdate/OnStateExit on the state's
    /// behaviours and follows transitions on triggers, bools, floats and exit time. Only one layer is
    /// modelled: every layer index reads and drives it. Without a controller it only keeps parameters.
    /// </summary>
    public class Animator : Behaviour
    {
        [SerializeField]
        private RuntimeAnimatorController m_controller;
        private float m_speed = 1.0f;

        private Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private HashSet<int> m_triggers = new HashSet<int>();

        // This animator's copies of the controller's behaviours, per state, in state order.
        private Dictionary<AnimatorControllerState, StateMachineBehaviour[]> m_stateBehaviours;
        private Dictionary<AnimatorControllerState, AnimationClip> m_blankClips;
        private int m_runtimeOwnerId;
        private RuntimeAnimatorController m_runtimeController;

        private AnimatorControllerState m_state;
        private float m_normalizedTime;
        // The state being left during a transition with a duration.
        private AnimatorControllerState m_previousState;
        private float m_previousNormalizedTime;
        private float m_transitionTimeLeft;
        // Play() takes effect at the next evaluation, as in the engine.
        private AnimatorControllerState m_pendingState;
        private float m_pendingNormalizedTime;
        private bool m_stepping;

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_controller; }
            set
            {
                if (ReferenceEquals(m_controller, value))
                {
                    return;
                }
                m_controller = value;
                ResetRuntime();
                ClearParameters();
            }
        }

        // ---- parameters ----

        public static int StringToHash(string name)
        {
            // CRC-32 of the UTF-8 name, as a stable id for the same string.
            byte[] bytes = Encoding.UTF8.GetBytes(name ?? "");
            uint crc = 0xFFFFFFFFu;
            for (int i = 0; i < bytes.Length; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return unchecked((int)~crc);
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            m_triggers.Add(id);
        }

        public void ResetTrigger(string name)
        {
            m_triggers.Remove(StringToHash(name));
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            // Any id is stored, because this stub keeps no list of parameters. Unity warns when
            // the controller has no parameter of that name.
            m_bools[id] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            // A name never set reads as false with no message. Unity warns that the parameter does
            // not exist.
            return m_bools.TryGetValue(StringToHash(name), out value) && value;
        }

        public void SetFloat(string name, float value)
        {
            m_floats[StringToHash(name)] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return m_floats.TryGetValue(StringToHash(name), out value) ? value : 0.0f;
        }

        private void ClearParameters()
        {
            m_floats = new Dictionary<int, float>();
            m_bools = new Dictionary<int, bool>();
            m_triggers = new HashSet<int>();
        }

        // ---- behaviours ----

        /// <summary>
        /// Back to the default state with default parameters; the behaviours are created anew.
        /// </summary>
        public void Rebind()
        {
            ResetRuntime();
            ClearParameters();
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            T[] all = GetBehaviours<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            List<T> result = new List<T>();
            if (!EnsureRuntime())
            {
                return result.ToArray();
            }
            foreach (AnimatorControllerState state in m_controller.states)
            {
                StateMachineBehaviour[] behaviours;
                if (m_stateBehaviours.TryGetValue(state, out behaviours))
                {
                    foreach (StateMachineBehaviour behaviour in behaviours)
                    {
                        T typed = behaviour as T;
                        if (!ReferenceEquals(typed, null))
                        {
                            result.Add(typed);
                        }
                    }
                }
            }
            return result.ToArray();
        }

        // ---- states ----

        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (!EnsureRuntime())
            {
                return;
            }
            AnimatorControllerState state = m_controller.FindState(stateName);
            if (state == null)
            {
                Debug.LogWarning("Animator.Play: state could not be found: " + stateName);
                return;
            }
            m_pendingState = state;
            m_pendingNormalizedTime = float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0.0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!EnsureRuntime())
            {
                return new AnimatorStateInfo();
            }
            if (m_state == null)
            {
                // Not evaluated yet: the default state at its start.
                return MakeInfo(m_controller.GetDefaultState(), 0.0f);
            }
            return MakeInfo(m_state, m_normalizedTime);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (!EnsureRuntime())
            {
                return new AnimatorClipInfo[0];
            }
            AnimatorControllerState state = m_state ?? m_controller.GetDefaultState();
            if (state == null)
            {
                return new AnimatorClipInfo[0];
            }
            AnimationClip clip = state.motion;
            if (clip == null)
            {
                // A state without a motion gets a blank clip named after the state, with the
                // state's length. Unity reports no clip for such a state.
                if (!m_blankClips.TryGetValue(state, out clip))
                {
                    clip = new AnimationClip();
                    clip.name = state.name;
                    m_blankClips[state] = clip;
                }
                clip.length = state.length;
            }
            return new AnimatorClipInfo[] { new AnimatorClipInfo(clip) };
        }

        /// <summary>
        /// Evaluates the animator by deltaTime seconds now (times speed).
        /// </summary>
        public void Update(float deltaTime)
        {
            Step(deltaTime);
        }

        // The engine's own evaluation, once a frame in scaled time.
        private void Update()
        {
            Step(Time.deltaTime);
        }

        private void Awake()
        {
            // A copy made by Instantiate starts over with its own behaviours and parameters.
            if (m_runtimeOwnerId != GetInstanceID())
            {
                ClearParameters();
                ResetRuntime();
                m_runtimeOwnerId = GetInstanceID();
            }
        }

        private void OnDisable()
        {
            // The engine drops the playing state of an animator that is switched off.
            m_state = null;
            m_previousState = null;
            m_pendingState = null;
        }

        private void ResetRuntime()
        {
            m_stateBehaviours = null;
            m_blankClips = null;
            m_runtimeController = null;
            m_state = null;
            m_previousState = null;
            m_pendingState = null;
            m_normalizedTime = 0.0f;
        }

        private bool EnsureRuntime()
        {
            if (m_controller == null)
            {
                return false;
            }
            if (m_stateBehaviours != null && ReferenceEquals(m_runtimeController, m_controller) && m_runtimeOwnerId == GetInstanceID())
            {
                return true;
            }
            if (m_runtimeOwnerId != GetInstanceID())
            {
                ClearParameters();
            }
            ResetRuntime();
            m_runtimeOwnerId = GetInstanceID();
            m_runtimeController = m_controller;
            m_stateBehaviours = new Dictionary<AnimatorControllerState, StateMachineBehaviour[]>();
            m_blankClips = new Dictionary<AnimatorControllerState, AnimationClip>();
            foreach (AnimatorControllerState state in m_controller.states)
            {
                StateMachineBehaviour[] copies = new StateMachineBehaviour[state.behaviours.Count];
                for (int i = 0; i < copies.Length; i++)
                {
                    StateMachineBehaviour template = state.behaviours[i];
                    copies[i] = template != null ? Object.Instantiate(template) : null;
                }
                m_stateBehaviours[state] = copies;
            }
            return true;
        }

        private AnimatorStateInfo MakeInfo(AnimatorControllerState state, float normalizedTime)
        {
            if (state == null)
            {
                return new AnimatorStateInfo();
            }
            float rate = Math.Abs(m_speed * state.speed);
            float length = state.EffectiveLength();
            float scaledLength = rate > 0.0f ? length / rate : length;
            return new AnimatorStateInfo(state.shortNameHash, state.fullPathHash, normalizedTime, scaledLength);
        }

        private void Step(float deltaTime)
        {
            if (m_stepping || !EnsureRuntime())
            {
                return;
            }
            m_stepping = true;
            try
            {
                if (m_pendingState != null)
                {
                    AnimatorControllerState target = m_pendingState;
                    m_pendingState = null;
                    ExitPreviousState();
                    AnimatorControllerState left = m_state;
                    float leftTime = m_normalizedTime;
                    EnterState(target, m_pendingNormalizedTime);
                    CallExit(left, leftTime);
                }
                else if (m_state == null)
                {
                    AnimatorControllerState first = m_controller.GetDefaultState();
                    if (first == null)
                    {
                        return;
                    }
                    EnterState(first, 0.0f);
                }
                if (m_state == null || m_stateBehaviours == null)
                {
                    // A behaviour changed the controller or rebound the animator.
                    return;
                }

                float advance = deltaTime * m_speed;
                m_normalizedTime += Advance(m_state, advance);
                if (m_previousState != null)
                {
                    m_previousNormalizedTime += Advance(m_previousState, advance);
                    m_transitionTimeLeft -= Math.Abs(advance);
                    if (m_transitionTimeLeft <= 0.0f)
                    {
                        ExitPreviousState();
                    }
                    else
                    {
                        CallUpdate(m_previousState, m_previousNormalizedTime);
                    }
                }
                CallUpdate(m_state, m_normalizedTime);
                if (m_state == null || m_stateBehaviours == null)
                {
                    // A behaviour changed the controller or rebound the animator.
                    return;
                }

                AnimatorControllerTransition transition = FindTransition();
                if (transition != null)
                {
                    StartTransition(transition);
                }
            }
            finally
            {
                m_stepping = false;
            }
        }

        private static float Advance(AnimatorControllerState state, float seconds)
        {
            float length = state.EffectiveLength();
            float stateSeconds = seconds * state.speed;
            if (length <= 0.0f)
            {
                // A state without length is over as soon as it is evaluated.
                return stateSeconds != 0.0f ? 1.0f : 0.0f;
            }
            return stateSeconds / length;
        }

        private AnimatorControllerTransition FindTransition()
        {
            foreach (AnimatorControllerTransition transition in m_controller.anyStateTransitions)
            {
                if (!transition.canTransitionToSelf && m_state.Matches(transition.destinationState))
                {
                    continue;
                }
                if (IsSatisfied(transition))
                {
                    return transition;
                }
            }
            foreach (AnimatorControllerTransition transition in m_state.transitions)
            {
                if (IsSatisfied(transition))
                {
                    return transition;
                }
            }
            return null;
        }

        private bool IsSatisfied(AnimatorControllerTransition transition)
        {
            if (!transition.hasExitTime && transition.conditions.Count == 0)
            {
                return false;
            }
            if (transition.hasExitTime && m_normalizedTime < transition.exitTime)
            {
                return false;
            }
            foreach (AnimatorControllerCondition condition in transition.conditions)
            {
                int id = StringToHash(condition.parameter);
                float number;
                m_floats.TryGetValue(id, out number);
                bool flag;
                m_bools.TryGetValue(id, out flag);
                bool holds;
                switch (condition.mode)
                {
                    case AnimatorConditionMode.Trigger: holds = m_triggers.Contains(id); break;
                    case AnimatorConditionMode.If: holds = flag; break;
                    case AnimatorConditionMode.IfNot: holds = !flag; break;
                    case AnimatorConditionMode.Greater: holds = number > condition.threshold; break;
                    case AnimatorConditionMode.Less: holds = number < condition.threshold; break;
                    case AnimatorConditionMode.Equals: holds = number == condition.threshold; break;
                    default: holds = number != condition.threshold; break;
                }
                if (!holds)
                {
                    return false;
                }
            }
            return true;
        }

        private void StartTransition(AnimatorControllerTransition transition)
        {
            AnimatorControllerState target = m_controller.FindState(transition.destinationState);
            if (target == null)
            {
                Debug.LogWarning("Animator: transition to a missing state: " + transition.destinationState);
                return;
            }
            // A transition uses up the triggers it tested.
            foreach (AnimatorControllerCondition condition in transition.conditions)
            {
                if (condition.mode == AnimatorConditionMode.Trigger)
                {
                    m_triggers.Remove(StringToHash(condition.parameter));
                }
            }
            ExitPreviousState();
            AnimatorControllerState left = m_state;
            float leftTime = m_normalizedTime;
            // As in the engine, the next state's OnStateEnter comes before the old state's OnStateExit.
            EnterState(target, transition.offset);
            if (transition.duration > 0.0f)
            {
                m_previousState = left;
                m_previousNormalizedTime = leftTime;
                m_transitionTimeLeft = transition.duration;
            }
            else
            {
                CallExit(left, leftTime);
            }
        }

        private void EnterState(AnimatorControllerState state, float normalizedTime)
        {
            m_state = state;
            m_normalizedTime = normalizedTime;
            StateMachineBehaviour[] behaviours = BehavioursOf(state);
            for (int i = 0; i < behaviours.Length; i++)
            {
                if (behaviours[i] != null && ReferenceEquals(m_state, state))
                {
                    Invoke(behaviours[i], 0, state, m_normalizedTime);
                }
            }
        }

        private void ExitPreviousState()
        {
            if (m_previousState == null)
            {
                return;
            }
            AnimatorControllerState previous = m_previousState;
            m_previousState = null;
            CallExit(previous, m_previousNormalizedTime);
        }

        private void CallUpdate(AnimatorControllerState state, float normalizedTime)
        {
            StateMachineBehaviour[] behaviours = BehavioursOf(state);
            for (int i = 0; i < behaviours.Length; i++)
            {
                if (behaviours[i] != null)
                {
                    Invoke(behaviours[i], 1, state, normalizedTime);
                }
            }
        }

        private void CallExit(AnimatorControllerState state, float normalizedTime)
        {
            if (state == null)
            {
                return;
            }
            StateMachineBehaviour[] behaviours = BehavioursOf(state);
            for (int i = 0; i < behaviours.Length; i++)
            {
                if (behaviours[i] != null)
                {
                    Invoke(behaviours[i], 2, state, normalizedTime);
                }
            }
        }

        // An exception in a behaviour is logged and the evaluation goes on, as in the engine.
        private void Invoke(StateMachineBehaviour behaviour, int callback, AnimatorControllerState state, float normalizedTime)
        {
            AnimatorStateInfo info = MakeInfo(state, normalizedTime);
            try
            {
                switch (callback)
                {
                    case 0: behaviour.OnStateEnter(this, info, 0); break;
                    case 1: behaviour.OnStateUpdate(this, info, 0); break;
                    default: behaviour.OnStateExit(this, info, 0); break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private StateMachineBehaviour[] BehavioursOf(AnimatorControllerState state)
        {
            StateMachineBehaviour[] behaviours;
            if (state != null && m_stateBehaviours != null && m_stateBehaviours.TryGetValue(state, out behaviours))
            {
                return behaviours;
            }
            return new StateMachineBehaviour[0];
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly int m_shortNameHash;
        private readonly int m_fullPathHash;
        private readonly float m_normalizedTime;
        private readonly float m_length;

        internal AnimatorStateInfo(int shortNameHash, int fullPathHash, float normalizedTime, float length)
        {
            m_shortNameHash = shortNameHash;
            m_fullPathHash = fullPathHash;
            m_normalizedTime = normalizedTime;
            m_length = length;
        }

        /// <summary>
        /// Time in the state: the integer part is the number of loops played, the fraction the progress of the current one.
        /// </summary>
        public float normalizedTime { get { return m_normalizedTime; } }

        /// <summary>
        /// Duration of the state in seconds at the current speed.
        /// </summary>
        public float length { get { return m_length; } }

        public bool IsName(string name)
        {
            if (m_shortNameHash == 0 && m_fullPathHash == 0)
            {
                return false;
            }
            int hash = Animator.StringToHash(name);
            return hash == m_shortNameHash || hash == m_fullPathHash;
        }
    }

    public struct AnimatorClipInfo
    {
        private readonly AnimationClip m_clip;

        internal AnimatorClipInfo(AnimationClip clip)
        {
            m_clip = clip;
        }

        public AnimationClip clip { get { return m_clip; } }
    }
}
