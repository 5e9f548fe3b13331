// Stand-in for the Unity engine: Material, MaterialPropertyBlock and Shader; nothing is drawn, they keep the colours and vectors given to them.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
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

        // Global floats are not read back here, so none is kept.
        public static void SetGlobalFloat(string propertyName, float value)
        {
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

    // Named colour and vector values shared by Material and MaterialPropertyBlock (colours and vectors share a slot);
    // floats and textures are not read back here, so they are not kept.
    internal sealed class ShaderProperties
    {
        internal readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        internal void CopyFrom(ShaderProperties source)
        {
            vectors.Clear();
            foreach (KeyValuePair<string, Vector4> pair in source.vectors)
            {
                vectors[pair.Key] = pair.Value;
            }
        }

        internal Vector4 GetVector(string name)
        {
            Vector4 value;
            return vectors.TryGetValue(name, out value) ? value : new Vector4(0f, 0f, 0f, 0f);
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

        public void SetFloat(string name, float value)
        {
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

        public void SetTexture(string name, Texture value)
        {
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

        public void SetColor(string name, Color value)
        {
            m_properties.vectors[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
        }
    }
}
