// Stand-in for the Unity engine: Resources (assets read from files under <AppContext.BaseDirectory>/Resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    // Files for a Resources path "a/b" (the folder can be moved with $UNITY_RESOURCES_PATH; names match case-insensitively):
    // - "a/b.json": a ScriptableObject, JSON of its serialized fields (JsonUtility's rules); its type is the one asked
    //   for (Load<T>), or the top-level "$type" (full type name), which the non-generic Load(path) needs;
    // - "a/b.prefab.json": a GameObject: {"name", "active", "layer", "tag", "position", "eulerAngles", "scale",
    //   "components": [{"$type": "Full.Type.Name", ...serialized fields}], "children": [...same...]};
    // - "a/b.txt" / ".csv" / ".bytes" / ".xml" (or ".json" when a TextAsset is asked for): a TextAsset;
    // - any other "a/b.<ext>": a blank placeholder of the asked art type (Sprite, Texture, AudioClip ...).
    // In a data file a field that refers to an asset holds that asset's Resources path; when no file exists for an art
    // type (not a ScriptableObject, GameObject, component or TextAsset) it gets a blank placeholder. A missing path gives
    // null. A path loads once: later loads give the same object.
    public sealed class Resources
    {
        public const string RootVariable = "UNITY_RESOURCES_PATH";

        private static readonly string[] s_textExtensions = { ".txt", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml" };
        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConditionalWeakTable<Object, string> s_paths = new ConditionalWeakTable<Object, string>();
        private static readonly Dictionary<string, Type> s_typesByName = new Dictionary<string, Type>();

        private static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable(RootVariable);
                return string.IsNullOrEmpty(root) ? Path.Combine(AppContext.BaseDirectory, "Resources") : root;
            }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = LoadAsset(path, systemTypeInstance, false);
            return AsRequested(asset, systemTypeInstance);
        }

        // Every live object of the type, inactive ones and assets included.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Object.FindObjects(type, true, false);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded in this stub, and the operation is already done; Unity frees
            // unreferenced assets asynchronously.
            return AsyncOperation.Done();
        }

        // ---- engine side ----

        // The Resources path an asset was loaded from, or null.
        internal static string PathOf(Object asset)
        {
            return !ReferenceEquals(asset, null) && s_paths.TryGetValue(asset, out string path) ? path : null;
        }

        // A reference written in a data file: the asset at that path, or a blank placeholder for art.
        internal static Object LoadReference(string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            return AsRequested(LoadAsset(path, type, true), type);
        }

        internal static void ClearCache()
        {
            s_cache.Clear();
        }

        private static Object AsRequested(Object asset, Type type)
        {
            if (asset == null)
            {
                return null;
            }
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            if (asset is GameObject && typeof(Component).IsAssignableFrom(type))
            {
                return ((GameObject)asset).GetComponent(type);
            }
            return null;
        }

        private static Object LoadAsset(string path, Type type, bool placeholderForArt)
        {
            if (path == null)
            {
                return null;
            }
            string key = path.Replace('\\', '/').Trim('/');
            if (s_cache.TryGetValue(key, out Object cached) && Object.IsAlive(cached) && (type.IsInstanceOfType(cached) || cached is GameObject && typeof(Component).IsAssignableFrom(type)))
            {
                return cached;
            }
            Object asset = null;
            try
            {
                asset = ReadAsset(key, type, placeholderForArt);
            }
            catch (Exception e)
            {
                Debug.LogError("Resources.Load(\"" + path + "\"): " + e.Message);
            }
            return asset;
        }

        private static Object ReadAsset(string key, Type type, bool placeholderForArt)
        {
            string basePath = Path.Combine(Root, key.Replace('/', Path.DirectorySeparatorChar));
            string file;
            if (typeof(TextAsset).IsAssignableFrom(type))
            {
                file = FindFile(basePath, s_textExtensions) ?? FindFile(basePath, ".json");
                return file != null ? Remember(key, new TextAsset(File.ReadAllBytes(file)), file) : null;
            }
            if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && (file = FindFile(basePath, ".json")) != null)
            {
                return ReadScriptableObject(key, type, file);
            }
            if ((type == typeof(Object) || typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)) && (file = FindFile(basePath, ".prefab.json")) != null)
            {
                return ReadPrefab(key, file);
            }
            if (type == typeof(Object) && (file = FindFile(basePath, s_textExtensions)) != null)
            {
                return Remember(key, new TextAsset(File.ReadAllBytes(file)), file);
            }
            if (IsArtType(type) && (placeholderForArt || FindAnyFile(basePath) != null))
            {
                Object placeholder = (Object)Activator.CreateInstance(type, true);
                return Remember(key, placeholder, null);
            }
            return null;
        }

        private static Object Remember(string key, Object asset, string file)
        {
            int slash = key.LastIndexOf('/');
            asset.name = slash >= 0 ? key.Substring(slash + 1) : key;
            s_cache[key] = asset;
            s_paths.AddOrUpdate(asset, key);
            return asset;
        }

        private static bool IsArtType(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && !type.IsAbstract
                && !typeof(ScriptableObject).IsAssignableFrom(type) && !typeof(GameObject).IsAssignableFrom(type)
                && !typeof(Component).IsAssignableFrom(type) && !typeof(TextAsset).IsAssignableFrom(type);
        }

        private static ScriptableObject ReadScriptableObject(string key, Type requested, string file)
        {
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                JsonElement root = document.RootElement;
                Type type = requested;
                if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("$type", out JsonElement typeName))
                {
                    Type named = FindType(typeName.GetString());
                    if (named != null && requested.IsAssignableFrom(named))
                    {
                        type = named;
                    }
                }
                if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
                {
                    Debug.LogError("Resources: " + file + " needs a \"$type\" naming a ScriptableObject type that is a " + requested.Name + ".");
                    return null;
                }
                ScriptableObject asset = (ScriptableObject)Activator.CreateInstance(type, true);
                Remember(key, asset, file);
                JsonUtility.PopulateObject(asset, root, 0);
                Instantiator.FillSerializedDefaults(asset, 0);
                asset.RunCreated();
                return asset;
            }
        }

        private static GameObject ReadPrefab(string key, string file)
        {
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                GameObject prefab = BuildPrefabObject(document.RootElement, null);
                Remember(key, prefab, file);
                prefab.name = document.RootElement.TryGetProperty("name", out JsonElement name) ? name.GetString() : prefab.name;
                return prefab;
            }
        }

        private static GameObject BuildPrefabObject(JsonElement e, Transform parent)
        {
            string name = e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject";
            bool active = !e.TryGetProperty("active", out JsonElement a) || a.ValueKind != JsonValueKind.False;
            GameObject go = new GameObject(name, null, parent == null ? false : active);
            if (parent == null)
            {
                go.m_isPrefabAsset = true;
                go.m_sceneHandle = SceneManagement.SceneManager.PrefabHandle;
                go.SetActiveSelfSilently(active);
            }
            else
            {
                go.transform.SetParent(parent, false);
            }
            if (e.TryGetProperty("layer", out JsonElement layer) && layer.ValueKind == JsonValueKind.Number)
            {
                go.layer = layer.GetInt32();
            }
            if (e.TryGetProperty("tag", out JsonElement tag))
            {
                go.tag = tag.GetString();
            }
            if (e.TryGetProperty("position", out JsonElement position))
            {
                go.transform.localPosition = (Vector3)JsonUtility.ReadValue(position, typeof(Vector3), null, 1);
            }
            if (e.TryGetProperty("eulerAngles", out JsonElement euler))
            {
                go.transform.localEulerAngles = (Vector3)JsonUtility.ReadValue(euler, typeof(Vector3), null, 1);
            }
            if (e.TryGetProperty("scale", out JsonElement scale))
            {
                go.transform.localScale = (Vector3)JsonUtility.ReadValue(scale, typeof(Vector3), null, 1);
            }
            if (e.TryGetProperty("components", out JsonElement components) && components.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement c in components.EnumerateArray())
                {
                    Type type = c.TryGetProperty("$type", out JsonElement t) ? FindType(t.GetString()) : null;
                    if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                    {
                        Debug.LogError("Resources: prefab '" + name + "' names an unknown component type.");
                        continue;
                    }
                    Component component = typeof(Transform).IsAssignableFrom(type) ? go.AddComponent(type) : (Component)Activator.CreateInstance(type, true);
                    if (component == null)
                    {
                        continue;
                    }
                    if (!(component is Transform))
                    {
                        go.AttachComponent(component);
                    }
                    JsonUtility.PopulateObject(component, c, 0);
                    Instantiator.FillSerializedDefaults(component, 0);
                }
            }
            if (e.TryGetProperty("children", out JsonElement children) && children.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    BuildPrefabObject(child, go.transform);
                }
            }
            return go;
        }

        internal static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }
            lock (s_typesByName)
            {
                if (s_typesByName.TryGetValue(fullName, out Type known))
                {
                    return known;
                }
            }
            Type found = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                found = assembly.GetType(fullName, false);
                if (found != null)
                {
                    break;
                }
            }
            lock (s_typesByName)
            {
                s_typesByName[fullName] = found;
            }
            return found;
        }

        // "<basePath><extension>", matching the file name without regard to case.
        private static string FindFile(string basePath, params string[] extensions)
        {
            foreach (string extension in extensions)
            {
                string candidate = basePath + extension;
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            string directory = Path.GetDirectoryName(basePath);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            string stem = Path.GetFileName(basePath);
            foreach (string extension in extensions)
            {
                foreach (string candidate in Directory.EnumerateFiles(directory))
                {
                    if (string.Equals(Path.GetFileName(candidate), stem + extension, StringComparison.OrdinalIgnoreCase))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        private static string FindAnyFile(string basePath)
        {
            string directory = Path.GetDirectoryName(basePath);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            string stem = Path.GetFileName(basePath);
            foreach (string candidate in Directory.EnumerateFiles(directory))
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(candidate), stem, StringComparison.OrdinalIgnoreCase))
                {
                    return candidate;
                }
            }
            return null;
        }
    }
}
