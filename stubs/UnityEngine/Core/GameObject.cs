// Stand-in for the Unity engine: GameObject (components, activation, layer, tag, scene, lookup by name).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every live GameObject, in creation order.
        private static readonly List<GameObject> s_all = new List<GameObject>();

        private readonly List<Component> m_components = new List<Component>();
        private Transform m_transform;
        private bool m_activeSelf = true;
        private string m_tag = "Untagged";
        internal int m_sceneHandle;
        // A prefab loaded by Resources: outside every scene and never active in the hierarchy (only its copies are).
        internal bool m_isPrefabAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_sceneHandle = SceneManager.GetActiveScene().handle;
            s_all.Add(this);
            m_transform = (Transform)AddComponent(typeof(Transform));
            if (components != null)
            {
                foreach (Type type in components)
                {
                    AddComponent(type);
                }
            }
        }

        // For Instantiate and prefab data: a GameObject whose Transform is of a given type (e.g. RectTransform), inactive until finished.
        internal GameObject(string name, Type transformType, bool activeSelf)
        {
            this.name = name;
            m_activeSelf = activeSelf;
            m_sceneHandle = SceneManager.GetActiveScene().handle;
            s_all.Add(this);
            m_transform = (Transform)AddComponent(transformType ?? typeof(Transform));
        }

        internal static List<GameObject> AllGameObjects()
        {
            return new List<GameObject>(s_all);
        }

        internal List<Component> ComponentList
        {
            get { return m_components; }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// This stub accepts any value; Unity allows only layers 0 to 31 and logs an error for any
        /// other.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_tag; }
            // This stub accepts any tag and turns null or empty into "Untagged"; Unity throws a
            // UnityException for a tag not defined in the Tag Manager.
            set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string tag)
        {
            return m_tag == tag;
        }

        public Scene scene
        {
            get
            {
                Transform root = m_transform != null ? m_transform.root : null;
                GameObject rootObject = root != null ? root.gameObject : this;
                return new Scene(rootObject.m_sceneHandle);
            }
        }

        // ---- activation ----

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || m_engineDestroyed)
                {
                    return false;
                }
                Transform parent = m_transform != null ? m_transform.parent : null;
                return parent == null ? !m_isPrefabAsset : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // On a destroyed object this stub returns silently; Unity throws a
            // MissingReferenceException.
            if (m_engineDestroyed || m_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
            {
                PropagateActivation(isActive);
            }
        }

        // Runs Awake/OnEnable (or OnDisable) over this object and its children whose state follows it.
        internal void PropagateActivation(bool nowActive)
        {
            if (nowActive)
            {
                ActivateTree();
            }
            else
            {
                DeactivateTree();
            }
        }

        private void ActivateTree()
        {
            if (m_engineDestroyed || !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in m_components.ToArray())
            {
                if (!activeInHierarchy)
                {
                    return;
                }
                if (c.m_engineGameObject == this)
                {
                    c.RunActivation();
                }
            }
            foreach (Transform child in m_transform.ChildrenSnapshot())
            {
                if (child.gameObject.m_activeSelf)
                {
                    child.gameObject.ActivateTree();
                }
            }
        }

        private void DeactivateTree()
        {
            if (m_engineDestroyed)
            {
                return;
            }
            foreach (Component c in m_components.ToArray())
            {
                c.RunDeactivation();
                if (c is MonoBehaviour)
                {
                    ((MonoBehaviour)c).StopAllCoroutines();
                }
            }
            foreach (Transform child in m_transform.ChildrenSnapshot())
            {
                if (child.gameObject.m_activeSelf)
                {
                    child.gameObject.DeactivateTree();
                }
            }
        }

        // ---- components ----

        public Component AddComponent(Type componentType)
        {
            // On a destroyed object this stub returns null; Unity throws a
            // MissingReferenceException.
            if (m_engineDestroyed || componentType == null)
            {
                return null;
            }
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a component type that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType) && m_transform != null)
            {
                if (componentType.IsInstanceOfType(m_transform) || !m_transform.GetType().IsAssignableFrom(componentType))
                {
                    return componentType.IsInstanceOfType(m_transform) ? m_transform : null;
                }
                // A RectTransform takes the place of the plain Transform.
                Transform old = m_transform;
                Transform replacement = (Transform)Activator.CreateInstance(componentType, true);
                replacement.m_engineGameObject = this;
                replacement.TakeOver(old);
                m_components[m_components.IndexOf(old)] = replacement;
                m_transform = replacement;
                old.m_engineDestroyed = true;
                PlayerLoop.ForgetComponent(old);
                PlayerLoop.RegisterComponent(replacement);
                if (activeInHierarchy)
                {
                    replacement.RunActivation();
                }
                return replacement;
            }
            // Required components come first, as in the engine.
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new Type[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Instantiator.FillSerializedDefaults(component, 0);
            AttachComponent(component);
            if (activeInHierarchy)
            {
                component.RunActivation();
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Puts a created component on this object without running any message (used by Instantiate).
        internal void AttachComponent(Component component)
        {
            component.m_engineGameObject = this;
            m_components.Add(component);
            if (component is Transform && m_transform == null)
            {
                m_transform = (Transform)component;
            }
            PlayerLoop.RegisterComponent(component);
        }

        internal void RemoveComponent(Component component)
        {
            m_components.Remove(component);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (IsAlive(c) && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (IsAlive(c) && c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            GetComponents<T>(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_components)
            {
                if (IsAlive(c) && c is T)
                {
                    results.Add((T)(object)c);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component found = GetComponentInChildren(typeof(T), includeInactive);
            return found != null ? (T)(object)found : default(T);
        }

        // Searches in a prefab asset follow its objects' own active flags, as the engine's do.
        private bool ActiveForSearch
        {
            get
            {
                if (activeInHierarchy)
                {
                    return true;
                }
                Transform root = m_transform;
                while (root.parent != null)
                {
                    root = root.parent;
                }
                for (Transform t = m_transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.m_activeSelf || t.gameObject.m_engineDestroyed)
                    {
                        return false;
                    }
                }
                return root.gameObject.m_isPrefabAsset;
            }
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !ActiveForSearch)
            {
                return null;
            }
            Component own = GetComponent(type);
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in m_transform.ChildrenSnapshot())
            {
                Component found = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            GetComponentsInChildren<T>(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren<T>(includeInactive, results);
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !ActiveForSearch)
            {
                return;
            }
            foreach (Component c in m_components)
            {
                if (IsAlive(c) && c is T)
                {
                    results.Add((T)(object)c);
                }
            }
            foreach (Transform child in m_transform.ChildrenSnapshot())
            {
                child.gameObject.CollectInChildren<T>(includeInactive, results);
            }
        }

        public T GetComponentInParent<T>()
        {
            Component found = GetComponentInParent(typeof(T));
            return found != null ? (T)(object)found : default(T);
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Component found = t.gameObject.GetComponent(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // ---- messages ----

        // Calls a message (with one argument, or none when arg is null and the method takes none) on every
        // enabled Behaviour of this object.
        internal void InternalSendMessage(string methodName, object arg)
        {
            if (m_engineDestroyed)
            {
                return;
            }
            foreach (Component c in m_components.ToArray())
            {
                if (IsAlive(c) && c.IsEnabledForMessages)
                {
                    Messages.CallWithArgument(c, methodName, arg);
                }
            }
        }

        // ---- lookup ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.IndexOf('/') >= 0)
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash >= 0 ? path.Substring(0, slash) : path;
                foreach (GameObject go in s_all)
                {
                    if (go.m_engineDestroyed || !go.activeInHierarchy || go.m_transform.parent != null || go.name != rootName)
                    {
                        continue;
                    }
                    if (slash < 0)
                    {
                        return go;
                    }
                    Transform found = go.m_transform.Find(path.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
                return null;
            }
            foreach (GameObject go in s_all)
            {
                if (!go.m_engineDestroyed && go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        // ---- destruction ----

        internal void SetActiveSelfSilently(bool value)
        {
            m_activeSelf = value;
        }

        internal void MarkDontDestroyOnLoad()
        {
            m_dontDestroyOnLoad = true;
            m_sceneHandle = SceneManager.DontDestroyOnLoadHandle;
        }

        // Destroys this object and its children: OnDisable (if active), OnDestroy, then they leave the world.
        internal override void DestroyNow()
        {
            if (m_engineDestroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                DeactivateTree();
            }
            if (m_transform.parent != null)
            {
                m_transform.DetachFromParent();
            }
            DestroyTree();
        }

        private void DestroyTree()
        {
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour)
                {
                    ((MonoBehaviour)c).StopAllCoroutines();
                    ((MonoBehaviour)c).CancelInvoke();
                }
                if (c.m_engineAwoken && !c.m_engineDestroyed)
                {
                    Messages.Call(c, "OnDestroy");
                }
            }
            foreach (Transform child in m_transform.ChildrenSnapshot())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component c in m_components)
            {
                c.m_engineDestroyed = true;
                PlayerLoop.ForgetComponent(c);
            }
            m_engineDestroyed = true;
            s_all.Remove(this);
        }

        // Test isolation: forgets every object at once without messages.
        internal static void ForgetAll()
        {
            foreach (GameObject go in s_all)
            {
                go.m_engineDestroyed = true;
                foreach (Component c in go.m_components)
                {
                    c.m_engineDestroyed = true;
                }
            }
            s_all.Clear();
        }
    }
}
