// Stand-in for the Unity engine: the player loop, the one place that advances a frame (the host and the tests call it).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // One frame (Step): Time advances; pending scene loads finish; pending Starts; FixedUpdate; Physics.InternalStep();
    // Update; coroutines; LateUpdate; WaitForEndOfFrame coroutines; end-of-frame destroys.
    public static class PlayerLoop
    {
        private sealed class PendingDestroy
        {
            public Object target;
            public float time;
        }

        // Components that declare FixedUpdate, Update or LateUpdate, in creation order.
        private static List<Component> s_updatables = new List<Component>();
        private static readonly List<Component> s_startQueue = new List<Component>();
        private static List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();

        // Length of one frame in seconds (unscaled); Time.deltaTime is this times Time.timeScale.
        public static float FrameDuration { get; set; } = 1f / 30f;

        // Set by Application.Quit(): the host stops running frames.
        public static bool QuitRequested { get; internal set; }

        // Exceptions thrown by scripts are logged and the frame goes on, as in the engine; these let a test see them.
        public static int ExceptionCount { get; internal set; }

        public static Exception LastException { get; internal set; }

        // ---- the frame ----

        public static void Step()
        {
            Time.Advance(FrameDuration);
            SceneManager.ProcessPendingLoads();
            RunPendingStarts();

            List<Component> updatables = CompactUpdatables();
            // Unity runs FixedUpdate and the physics step zero or more times a frame to keep pace
            // with Time.fixedDeltaTime; this stub runs each exactly once per frame.
            Time.s_inFixedUpdate = true;
            foreach (Component c in updatables)
            {
                if (CanUpdate(c))
                {
                    Messages.Call(c, "FixedUpdate");
                }
            }
            Time.s_inFixedUpdate = false;
            PhysicsStep();

            foreach (Component c in updatables)
            {
                if (c.m_engineStartQueued && !c.m_engineStarted && Object.IsAlive(c) && c.m_engineEnabled)
                {
                    RunStart(c);
                }
                if (CanUpdate(c))
                {
                    Messages.Call(c, "Update");
                }
            }

            RunCoroutines(false);

            foreach (Component c in updatables)
            {
                if (CanUpdate(c))
                {
                    Messages.Call(c, "LateUpdate");
                }
            }

            RunCoroutines(true);
            RunDestroys();
            Input.EndFrame();
        }

        // Steps frames until that much game time has passed (unscaled time while Time.timeScale is 0); returns the frame count.
        public static int Run(float seconds)
        {
            float startTime = Time.time;
            float startUnscaled = Time.unscaledTime;
            int frames = 0;
            while (Time.time - startTime < seconds - 1e-5f)
            {
                if (Time.timeScale <= 0f && Time.unscaledTime - startUnscaled >= seconds - 1e-5f)
                {
                    break;
                }
                Step();
                frames++;
            }
            return frames;
        }

        // Test isolation: every object and scene state goes away without messages; Time and Input start again.
        public static void Reset()
        {
            GameObject.ForgetAll();
            Object.ForgetLooseObjects();
            s_updatables = new List<Component>();
            s_startQueue.Clear();
            s_coroutines = new List<Coroutine>();
            s_destroys.Clear();
            QuitRequested = false;
            ExceptionCount = 0;
            LastException = null;
            Time.ResetTime();
            Input.ResetInput();
            SceneManager.ResetScenes();
            Resources.ClearCache();
            PlayerPrefs.ReloadFromDisk();
        }

        private static bool CanUpdate(Component c)
        {
            return !c.m_engineDestroyed && c.m_engineStarted && c.m_engineEnabled && c.m_engineGameObject != null && c.m_engineGameObject.activeInHierarchy;
        }

        private static void PhysicsStep()
        {
            try
            {
                Physics.InternalStep();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---- components ----

        internal static void RegisterComponent(Component component)
        {
            Type type = component.GetType();
            if (Messages.Has(component, "Update") || Messages.Has(component, "FixedUpdate") || Messages.Has(component, "LateUpdate"))
            {
                s_updatables.Add(component);
            }
        }

        internal static void ForgetComponent(Component component)
        {
            // Destroyed components are dropped from the update list at the next frame.
        }

        private static List<Component> CompactUpdatables()
        {
            s_updatables.RemoveAll(c => c.m_engineDestroyed);
            return new List<Component>(s_updatables);
        }

        internal static void QueueStart(Component component)
        {
            s_startQueue.Add(component);
        }

        private static void RunPendingStarts()
        {
            while (s_startQueue.Count > 0)
            {
                Component[] queued = s_startQueue.ToArray();
                s_startQueue.Clear();
                foreach (Component c in queued)
                {
                    if (!c.m_engineStarted && Object.IsAlive(c))
                    {
                        if (c.m_engineEnabled && c.m_engineGameObject.activeInHierarchy)
                        {
                            RunStart(c);
                        }
                        else
                        {
                            c.m_engineStartQueued = false;
                        }
                    }
                }
            }
        }

        private static void RunStart(Component c)
        {
            c.m_engineStarted = true;
            c.m_engineStartQueued = false;
            object result = Messages.Call(c, "Start");
            if (result is IEnumerator && c is MonoBehaviour && Object.IsAlive(c))
            {
                ((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
            }
        }

        // ---- coroutines ----

        internal static void AddCoroutine(Coroutine coroutine)
        {
            s_coroutines.Add(coroutine);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            s_coroutines.RemoveAll(c => c.m_done);
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (coroutine.m_done)
                {
                    continue;
                }
                MonoBehaviour owner = coroutine.m_owner;
                if (owner.m_engineDestroyed || !owner.gameObject.activeInHierarchy)
                {
                    coroutine.Stop();
                    continue;
                }
                if (coroutine.IsReady(endOfFrame))
                {
                    coroutine.Advance();
                }
            }
        }

        // ---- destroys ----

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target.m_engineDestroyPending && delay <= 0f)
            {
                return;
            }
            if (delay <= 0f)
            {
                target.m_engineDestroyPending = true;
            }
            s_destroys.Add(new PendingDestroy { target = target, time = Time.time + delay });
        }

        private static void RunDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                List<PendingDestroy> due = s_destroys.FindAll(d => d.time <= Time.time);
                if (due.Count == 0)
                {
                    return;
                }
                s_destroys.RemoveAll(d => d.time <= Time.time);
                foreach (PendingDestroy d in due)
                {
                    if (Object.IsAlive(d.target))
                    {
                        d.target.DestroyNow();
                    }
                }
            }
        }

        // Every live component, for engine-wide messages (OnApplicationQuit, OnApplicationPause).
        internal static void BroadcastToAll(string message, object arg)
        {
            foreach (GameObject go in GameObject.AllGameObjects())
            {
                if (go.activeInHierarchy)
                {
                    go.InternalSendMessage(message, arg);
                }
            }
        }
    }
}
