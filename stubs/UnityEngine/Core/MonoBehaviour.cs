// Stand-in for the Unity engine: MonoBehaviour (the base of game scripts: coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        public static void print(object message)
        {
            Debug.Log(message);
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (m_engineDestroyed || m_engineGameObject == null || !m_engineGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            m_coroutines.Add(coroutine);
            PlayerLoop.AddCoroutine(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in m_coroutines.ToArray())
            {
                coroutine.Stop();
            }
        }

        // ---- invokes by method name ----

        // Nothing is invoked by method name here, so there is nothing to cancel.
        public void CancelInvoke()
        {
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A yield instruction that waits while keepWaiting is true (yielded as a nested IEnumerator).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    // A running coroutine: a stack of IEnumerators (nested ones on top) and what the top one waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private object m_waitingFor;
        private float m_resumeTime;
        private int m_lastStepFrame = -1;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            m_done = true;
            m_stack.Clear();
            m_owner.m_coroutines.Remove(this);
        }

        // Whether what the coroutine waits for is over (never in the frame it last ran).
        internal bool IsReady(bool endOfFrame)
        {
            if (m_done || m_lastStepFrame == Time.frameCount && !endOfFrame)
            {
                return false;
            }
            object wait = m_waitingFor;
            if (wait is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            if (wait is WaitForSeconds)
            {
                return Time.time >= m_resumeTime;
            }
            if (wait is Coroutine)
            {
                return ((Coroutine)wait).m_done;
            }
            if (wait is AsyncOperation)
            {
                return ((AsyncOperation)wait).isDone;
            }
            return true;
        }

        // Runs the coroutine up to its next yield.
        internal void Advance()
        {
            m_lastStepFrame = Time.frameCount;
            while (!m_done)
            {
                if (m_stack.Count == 0)
                {
                    Stop();
                    return;
                }
                IEnumerator top = m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (m_done)
                {
                    return;
                }
                if (!moved)
                {
                    m_stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    m_stack.Push((IEnumerator)current);
                    continue;
                }
                m_waitingFor = current;
                if (current is WaitForSeconds)
                {
                    m_resumeTime = Time.time + ((WaitForSeconds)current).m_Seconds;
                }
                return;
            }
        }
    }

    // An operation that completes over frames (scene and resource loads); coroutines can yield it.
    public class AsyncOperation : YieldInstruction
    {
        private bool m_isDone;
        private float m_progress;

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress
        {
            get { return m_progress; }
        }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        internal void SetProgress(float progress)
        {
            m_progress = progress;
        }

        // Marks the operation done and raises completed.
        internal void Complete()
        {
            if (m_isDone)
            {
                return;
            }
            m_progress = 1f;
            m_isDone = true;
            Action<AsyncOperation> handler = completed;
            if (handler != null)
            {
                handler(this);
            }
        }

        // For other stand-ins and tests: an operation that is already done.
        internal static AsyncOperation Done()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
