// Stand-in for the Unity engine: UI Graphic, MaskableGraphic, Image, RawImage and Text (they keep their values; nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_defaultMaterial;

        private Color m_color = new Color(1f, 1f, 1f, 1f);
        private Material m_material;
        private bool m_raycastTarget = true;

        // The material shared by graphics that have none of their own, as in the engine.
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (!IsAlive(s_defaultMaterial))
                {
                    s_defaultMaterial = new Material(Shader.Find("UI/Default"));
                    s_defaultMaterial.name = "Default UI Material";
                }
                return s_defaultMaterial;
            }
        }

        public virtual Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        // Reading it without a material of its own gives the shared default material.
        public virtual Material material
        {
            get { return m_material != null ? m_material : defaultGraphicMaterial; }
            set { m_material = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_raycastTarget; }
            set { m_raycastTarget = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private Sprite m_sprite;
        private float m_fillAmount = 1f;

        public Sprite sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        // Clamped to 0..1 as in the engine.
        public float fillAmount
        {
            get { return m_fillAmount; }
            set { m_fillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_texture;

        public Texture texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        private string m_text = string.Empty;
        private int m_fontSize = 14;

        // Null is kept as an empty string, as in the engine.
        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public int fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }
    }
}
