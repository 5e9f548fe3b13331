// Stand-in for the Unity engine: Object, the base of every engine object (identity, destruction, instantiation, lookup).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextInstanceId = 1;
        // Assets and other objects that are not part of a GameObject, kept weakly so that FindObjectsOfType sees them.
        private static readonly List<WeakReference<Object>> s_looseObjects = new List<WeakReference<Object>>();

        private string m_name = "";
        internal int m_instanceId;
        internal bool m_engineDestroyed;
        internal bool m_engineDestroyPending;
        internal bool m_dontDestroyOnLoad;

        public Object()
        {
            m_instanceId = s_nextInstanceId++;
            if (!(this is GameObject) && !(this is Component))
            {
                lock (s_looseObjects)
                {
                    if (s_looseObjects.Count > 4096)
                    {
                        s_looseObjects.RemoveAll(w => !w.TryGetTarget(out Object o) || o.m_engineDestroyed);
                    }
                    s_looseObjects.Add(new WeakReference<Object>(this));
                }
            }
        }

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value ?? ""; }
        }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return CompareObjects(this, (Object)other);
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_engineDestroyed;
        }

        private static bool CompareObjects(Object x, Object y)
        {
            bool xAlive = IsAlive(x);
            bool yAlive = IsAlive(y);
            if (!xAlive && !yAlive)
            {
                return true;
            }
            if (!xAlive || !yAlive)
            {
                return false;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        // ---- destruction ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            // Unity refuses, with an error, to destroy a loaded asset here unless
            // allowDestroyingAssets is passed; this stub destroys any live object, assets
            // included.
            obj.DestroyNow();
        }

        // Runs the destruction itself (OnDisable, OnDestroy, detaching); overridden by GameObject and Component.
        internal virtual void DestroyNow()
        {
            m_engineDestroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsAlive(target))
            {
                return;
            }
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go != null)
            {
                // Only a root object can be kept, as in the engine.
                GameObject root = go.transform.root.gameObject;
                root.MarkDontDestroyOnLoad();
            }
            else
            {
                target.m_dontDestroyOnLoad = true;
            }
        }

        // ---- lookup ----

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjects(type, false, true);
            return found.Length > 0 ? found[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return FindObjects(type, false, false);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] found = FindObjects(typeof(T), false, false);
            T[] result = new T[found.Length];
            Array.Copy(found, result, found.Length);
            return result;
        }

        // Every live object of a type: active scene objects, or (includeInactive) inactive ones and loose objects too.
        internal static Object[] FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            if (typeof(GameObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (GameObject go in GameObject.AllGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy)
                    {
                        continue;
                    }
                    if (type.IsInstanceOfType(go))
                    {
                        result.Add(go);
                        if (firstOnly) return result.ToArray();
                    }
                    foreach (Component c in go.ComponentList)
                    {
                        if (!IsAlive(c) || !type.IsInstanceOfType(c))
                        {
                            continue;
                        }
                        result.Add(c);
                        if (firstOnly) return result.ToArray();
                    }
                }
            }
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                lock (s_looseObjects)
                {
                    foreach (WeakReference<Object> w in s_looseObjects)
                    {
                        if (w.TryGetTarget(out Object o) && IsAlive(o) && type.IsInstanceOfType(o))
                        {
                            result.Add(o);
                            if (firstOnly) return result.ToArray();
                        }
                    }
                }
            }
            return result.ToArray();
        }

        // A field-by-field copy with its own instance id (Instantiate of an asset).
        internal Object CloneMemberwise()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_instanceId = s_nextInstanceId++;
            copy.m_engineDestroyed = false;
            copy.m_engineDestroyPending = false;
            copy.m_dontDestroyOnLoad = false;
            lock (s_looseObjects)
            {
                s_looseObjects.Add(new WeakReference<Object>(copy));
            }
            return copy;
        }

        // Forgets every loose object (PlayerLoop.Reset).
        internal static void ForgetLooseObjects()
        {
            lock (s_looseObjects)
            {
                s_looseObjects.Clear();
            }
        }

        // ---- instantiation (see Instantiator.cs) ----

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiator.Instantiate(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiator.Instantiate(original, parent, worldPositionStays, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiator.Instantiate(original, null, true, new Pose(position, rotation));
        }

        // Position and rotation handed to Instantiate.
        internal sealed class Pose
        {
            public Vector3 position;
            public Quaternion rotation;

            public Pose(Vector3 position, Quaternion rotation)
            {
                this.position = position;
                this.rotation = rotation;
            }
        }
    }
}
