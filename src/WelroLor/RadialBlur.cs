/*
 * Builds a downscaled, separably blurred copy of the image composited by GameCompositing and feeds
 * it to a radial blur material shown on an overlay mesh. Awake sets up the materials and disables
 * the component when the main camera has no GameCompositing. On each render, OnPreRender produces
 * the blurred texture and sets the radial parameters, and OnPostRender releases it, so the texture
 * lives only for that camera's render.
 */
using UnityEngine;

namespace WelroLor
{
[AddComponentMenu("Mighty/PostFx")]
[RequireComponent(typeof(Camera))]
    public class RadialBlur : MonoBehaviour
    {
        public GameObject m_overlay;
        public Shader m_radialBlurShader;
        public Shader m_blurShader;

        // Blur parameters
        [Range(0, 4)]
        public int m_radialBlurDownscale = 1;
        [Range(0.0f, 1.0f)]
        public float m_blurIntensity = 0.6312729f;
        [Range(1f, 10.0f)]
        public float m_blurSize = 1.5f;

        // RadialBlur Parameters
        [Range(0.0f, 1.0f)]
        public float m_radialBlurStart = 0.9f;
        [Range(0.0f, 1.0f)]
        public float m_radialBlurEnd = 1.8f;
        [Range(0.0f, 1.0f)]
        public float m_radialBlurIntensity = 1f;

        // Composition parameters
        private GameCompositing m_gameCompositing;

        // Private RTs
        private RenderTexture m_compositingRT;
        private RenderTexture m_finalBlurRenderTexture;

        // Private materials
        private Material m_radialBlurMaterial;
        private Material m_radialHBlurMaterial;
        private Material m_radialVBlurMaterial;

        // Setup the GameObject
        void Awake()
        {
            enabled = true;

            m_gameCompositing = Camera.main.GetComponent <GameCompositing>();
            if (!m_gameCompositing)
            {
                Debug.LogWarning("RadialBlur cannot find component GameCompositing on MainCamera");
                enabled = false;
                return;
            }

            m_radialVBlurMaterial = new Material(m_blurShader);
            m_radialHBlurMaterial = new Material(m_blurShader);

            m_radialVBlurMaterial.EnableKeyword("Vertical");
            m_radialHBlurMaterial.EnableKeyword("Horizontal");

            m_radialBlurMaterial = new Material(m_radialBlurShader);
            // The overlay's renderer gets this material, so the blurred texture set each frame is
            // what the overlay draws.
            m_overlay.GetComponent<MeshRenderer>().material = m_radialBlurMaterial;
        }

        // Called before all the camera rendering
        void OnPreRender()
        {
            // The compositing texture is fetched lazily and stays null when GameCompositing has
            // radial blur turned off; in that case no blur is produced this frame.
            if (!m_compositingRT)
            {
                m_compositingRT = m_gameCompositing.GetCompositingRenderTexture();
                if (!m_compositingRT)
                {
                    m_finalBlurRenderTexture = null;
                    return;
                }
            }

            // RGB565 is preferred here regardless of device precision settings, with ARGB32 only
            // as a fallback.
            RenderTextureFormat highTextureFormat = RenderTextureFormat.RGB565;

            if (!SystemInfo.SupportsRenderTextureFormat(highTextureFormat))
                highTextureFormat = RenderTextureFormat.ARGB32;

            Vector2 textureSize = new Vector2((float)Screen.width, (float)Screen.height);

            // Each downscale step halves both sides: a value of 2 on a 1920x1080 screen gives
            // 480x270.
            textureSize *= Mathf.Pow(0.5f, (float)m_radialBlurDownscale);

            float bluramount = 1.0f / (1.0f + m_blurIntensity * 2.0f);
            float bluramountIntens = bluramount * m_blurIntensity;

            m_radialHBlurMaterial.SetVector("_Params", new Vector4(m_blurSize, 0.0f, bluramount, bluramountIntens));
            m_radialVBlurMaterial.SetVector("_Params", new Vector4(m_blurSize, 0.0f, bluramount, bluramountIntens));

            RenderTexture vblur = RenderTexture.GetTemporary((int)textureSize.x, (int)textureSize.y, 0, highTextureFormat);
            Graphics.Blit(m_compositingRT, vblur, m_radialVBlurMaterial);
            // Its contents are discarded once read; GameCompositing rewrites it on its next
            // composite.
            m_compositingRT.DiscardContents();

            m_finalBlurRenderTexture = RenderTexture.GetTemporary((int)textureSize.x, (int)textureSize.y, 0, highTextureFormat);
            Graphics.Blit(vblur, m_finalBlurRenderTexture, m_radialHBlurMaterial);

            RenderTexture.ReleaseTemporary(vblur);

            // m_finalBlurRenderTexture stays alive until OnPostRender because the overlay samples
            // it during this render.
            m_radialBlurMaterial.SetTexture("_MainTex", m_finalBlurRenderTexture);
            m_radialBlurMaterial.SetFloat("_RadialBlurStart", m_radialBlurStart);
            m_radialBlurMaterial.SetFloat("_RadialBlurEnd", m_radialBlurEnd);
            m_radialBlurMaterial.SetFloat("_RadialBlurIntensity", m_radialBlurIntensity);
        }

        void OnPostRender()
        {
            // Releases the temporary texture obtained in OnPreRender.
            RenderTexture.ReleaseTemporary(m_finalBlurRenderTexture);
        }
    }
}
