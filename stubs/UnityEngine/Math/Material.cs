// Stand-in for the Unity engine: Material, MaterialPropertyBlock and Shader; nothing is drawn, they keep their values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, float> s_globalFloats = new Dictionary<string, float>();
        static readonly Dictionary<string, Color> s_globalColors = new Dictionary<string, Color>();

        public Shader()
        {
        }

        internal Shader(string name)
        {
            this.name = name;
        }

        // No shader sources exist here: every name finds a placeholder shader of that name.
        public static Shader Find(string name)
        {
            return new Shader(name);
        }

        public static void SetGlobalFloat(string propertyName, float value)
        {
            s_globalFloats[propertyName] = value;
        }

        public static float GetGlobalFloat(string propertyName)
        {
            float value;
            return s_globalFloats.TryGetValue(propertyName, out value) ? value : 0f;
        }

        public static void SetGlobalColor(string propertyName, Color color)
        {
            s_globalColors[propertyName] = color;
        }

        public static Color GetGlobalColor(string propertyName)
        {
            Color value;
            return s_globalColors.TryGetValue(propertyName, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }
    }

    // Named property values shared by Material and MaterialPropertyBlock (colours and vectors share a slot).
    internal sealed class ShaderProperties
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        internal void CopyFrom(ShaderProperties source)
        {
            Clear();
            foreach (KeyValuePair<string, float> pair in source.floats)
            {
                floats[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, Vector4> pair in source.vectors)
            {
                vectors[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, Texture> pair in source.textures)
            {
                textures[pair.Key] = pair.Value;
            }
        }

        internal void Clear()
        {
            floats.Clear();
            vectors.Clear();
            textures.Clear();
        }

        internal bool Has(string name)
        {
            return floats.ContainsKey(name) || vectors.ContainsKey(name) || textures.ContainsKey(name);
        }

        internal float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        internal Vector4 GetVector(string name)
        {
            Vector4 value;
            return vectors.TryGetValue(name, out value) ? value : new Vector4(0f, 0f, 0f, 0f);
        }

        internal Texture GetTexture(string name)
        {
            Texture value;
            return textures.TryGetValue(name, out value) ? value : null;
        }
    }

    public class Material : Object
    {
        internal readonly ShaderProperties m_properties = new ShaderProperties();
        readonly HashSet<string> m_keywords = new HashSet<string>();
        // The renderer that made this material as its own instance (Renderer.material), if any.
        internal Renderer m_instanceOwner;

        // A material asset read from a data file (Resources), with no shader.
        private Material() : this((Shader)null)
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_properties.CopyFrom(source.m_properties);
            m_keywords.UnionWith(source.m_keywords);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        // Without shader sources, a property exists once a value has been given to it.
        public bool HasProperty(string propertyName)
        {
            return m_properties.Has(propertyName);
        }

        public void SetFloat(string name, float value)
        {
            m_properties.floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return m_properties.GetFloat(name);
        }

        public void SetColor(string name, Color color)
        {
            m_properties.vectors[name] = color;
        }

        public Color GetColor(string name)
        {
            return m_properties.GetVector(name);
        }

        public void SetVector(string name, Vector4 vector)
        {
            m_properties.vectors[name] = vector;
        }

        public Vector4 GetVector(string name)
        {
            return m_properties.GetVector(name);
        }

        public void SetTexture(string name, Texture value)
        {
            m_properties.textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return m_properties.GetTexture(name);
        }

        public void EnableKeyword(string keyword)
        {
            m_keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_keywords.Contains(keyword);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderProperties m_properties = new ShaderProperties();

        public bool isEmpty
        {
            get { return m_properties.floats.Count == 0 && m_properties.vectors.Count == 0 && m_properties.textures.Count == 0; }
        }

        public void Clear()
        {
            m_properties.Clear();
        }

        public void SetFloat(string name, float value)
        {
            m_properties.floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return m_properties.GetFloat(name);
        }

        public void SetColor(string name, Color value)
        {
            m_properties.vectors[name] = value;
        }

        public Color GetColor(string name)
        {
            return m_properties.GetVector(name);
        }

        public void SetVector(string name, Vector4 value)
        {
            m_properties.vectors[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            return m_properties.GetVector(name);
        }

        public void SetTexture(string name, Texture value)
        {
            m_properties.textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return m_properties.GetTexture(name);
        }
    }
}
