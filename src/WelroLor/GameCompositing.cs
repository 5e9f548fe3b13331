/*
 * Camera post-processing. The camera renders into an offscreen texture; after rendering, a
 * half-resolution bloom is built from it, and a compositing shader combines the scene with bloom,
 * color grading and optional chromatic aberration onto the screen. OnPreRender must redirect the
 * camera before drawing, and OnPostRender clears that redirect before the final blit so the null
 * destination reaches the screen. When m_radialBlur is on, the composited image is also kept in a
 * persistent texture that GetCompositingRenderTexture hands out; otherwise that getter returns
 * null.
 */
using UnityEngine;


namespace WelroLor
{
    [AddComponentMenu("Mighty/PostFx")]
    [RequireComponent(typeof(Camera))]
    public class GameCompositing : MonoBehaviour {

        public Shader m_compositingShader;

        public Texture m_colorGradingTexture;

        public Shader m_bloomMaskShader;

        public Shader m_bloomBlurShader;

        [Range(0.0f, 1.0f)]
        public float m_bloomBlurIntensity = 0.631272917f;  // 0.6312729
        [Range(1f, 10.0f)]
        public float m_bloomBlurSize = 1.5f;
        [Range(0.0f, 1.0f)]
        public float m_bloomIntensity = 1.0f;

        [Range(0f, 0.01f)]
        public float m_chromaticAberrationIntensity = 0.001f;

        private Material m_bloomHBlurMaterial;
        private Material m_bloomVBlurMaterial;
        private Material m_bloomMaskMaterial;

        private Material m_compositingMaterial;

        private Camera m_camera;
        private RenderTexture m_cameraRT;
        private RenderTexture m_compositingRT;

        public bool m_radialBlur = true;

        /// <summary>
        /// Shader keyword and property names shared by the bloom blur and compositing materials.
        /// </summary>
        private static class CompositingParameters
        {
            public static readonly string BlurHorizontalKeyword = "Horizontal";
            public static readonly string BlurVerticalKeyword = "Vertical";

            public static readonly string ChromaticAberrationKeyword = "CHROMATIC_ABERRATION";

            public static readonly string BlurParameters = "_Params";
            public static readonly string ColorGradingTextureParameter = "_ColorGrading";
            public static readonly string BloomTextureParameter = "_BloomTex";
            public static readonly string BloomIntensityParameter = "_BloomIntensity";
            public static readonly string ChromaticAberrationIntensityParameter = "_ChromaticAberrationIntensity";
        }

        public RenderTexture GetCompositingRenderTexture() {
            return m_compositingRT;
        }

        void Start()
        {
            m_compositingMaterial = new Material(m_compositingShader);
            m_bloomMaskMaterial = new Material(m_bloomMaskShader);

            m_bloomHBlurMaterial = new Material(m_bloomBlurShader);
            m_bloomVBlurMaterial = new Material(m_bloomBlurShader);

            // A device without chromatic aberration support forces the intensity to zero, which
            // takes the keyword-off branch below.
            m_chromaticAberrationIntensity = MightyDeviceParams.Instance.ChromaticAberration ? m_chromaticAberrationIntensity : 0.0f;

            m_bloomVBlurMaterial.EnableKeyword(CompositingParameters.BlurVerticalKeyword);
            m_bloomHBlurMaterial.EnableKeyword(CompositingParameters.BlurHorizontalKeyword);

            m_compositingMaterial.SetFloat(CompositingParameters.BloomIntensityParameter, m_bloomIntensity);

            if (m_chromaticAberrationIntensity > 0)
            {
                m_compositingMaterial.EnableKeyword(CompositingParameters.ChromaticAberrationKeyword);
                m_compositingMaterial.SetVector(
                    CompositingParameters.ChromaticAberrationIntensityParameter,
                    new Vector2(-m_chromaticAberrationIntensity, m_chromaticAberrationIntensity)
                );
            }
            else
                m_compositingMaterial.DisableKeyword(CompositingParameters.ChromaticAberrationKeyword);

            m_camera = GetComponent<Camera>();
            // Full-screen color target with a 24-bit depth buffer and the device's MSAA sample
            // count.
            m_cameraRT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
            m_cameraRT.name = "CameraRT";
            m_cameraRT.antiAliasing = MightyDeviceParams.Instance.MSAA;

            // Created only when radial blur is enabled; otherwise the field stays null.
            if (m_radialBlur)
            {
                m_compositingRT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
                m_compositingRT.name = "CompositingRT";
            }
        }

        void OnPreRender() {
            m_camera.targetTexture = m_cameraRT;
        }

        void OnPostRender() {

            Vector2 textureSize = new Vector2(Screen.width, Screen.height);
            // Bloom runs at half resolution, for example 960x540 on a 1920x1080 screen.
            textureSize *= 0.5f;

            RenderTextureFormat highTextureFormat = RenderTextureFormat.ARGB32;
            // RGB565 saves memory but drops alpha and precision, so it is used only when full
            // precision is not required and the device supports it.
            if (!MightyDeviceParams.Instance.FullPrecisionRT && SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565))
                highTextureFormat = RenderTextureFormat.RGB565;

            // Bloom mask
            RenderTexture bloomMask = RenderTexture.GetTemporary((int)textureSize.x, (int)textureSize.y, 0, highTextureFormat);
            Graphics.Blit(m_cameraRT, bloomMask, m_bloomMaskMaterial);

            // The two values always satisfy bluramount + 2 * bluramountIntens = 1; an intensity of
            // 0.5 gives 0.5 and 0.25.
            float bluramount = 1.0f / (1.0f + m_bloomBlurIntensity * 2.0f);
            float bluramountIntens = bluramount * m_bloomBlurIntensity;

            m_bloomHBlurMaterial.SetVector(CompositingParameters.BlurParameters, new Vector4(m_bloomBlurSize, 0f, bluramount, bluramountIntens));
            m_bloomVBlurMaterial.SetVector(CompositingParameters.BlurParameters, new Vector4(m_bloomBlurSize, 0f, bluramount, bluramountIntens));

            RenderTexture bloomVerticalBlur = RenderTexture.GetTemporary((int)textureSize.x, (int)textureSize.y, 0, highTextureFormat);
            // A vertical pass followed by a horizontal pass gives a separable two-pass blur of the
            // bright mask.
            Graphics.Blit(bloomMask, bloomVerticalBlur, m_bloomVBlurMaterial);

            RenderTexture bloomBlur = RenderTexture.GetTemporary((int)textureSize.x, (int)textureSize.y, 0, highTextureFormat);
            Graphics.Blit(bloomVerticalBlur, bloomBlur, m_bloomHBlurMaterial);

            // Each intermediate is released as soon as the next pass has consumed it; bloomBlur is
            // kept until after the composite reads it.
            RenderTexture.ReleaseTemporary(bloomVerticalBlur);

            RenderTexture.ReleaseTemporary(bloomMask);

            // Clearing the target makes the later null-destination blits draw to the screen rather
            // than back into m_cameraRT.
            m_camera.targetTexture = null;

            m_compositingMaterial.SetTexture(CompositingParameters.ColorGradingTextureParameter, m_colorGradingTexture);
            m_compositingMaterial.SetTexture(CompositingParameters.BloomTextureParameter, bloomBlur);

            if (m_radialBlur)
            {
                // The composite is kept in m_compositingRT so RadialBlur can read it, then copied
                // to the screen unchanged.
                Graphics.Blit(m_cameraRT, m_compositingRT, m_compositingMaterial);
                // Allow the GPU to let go of the buffer, to return it to pool
                m_cameraRT.DiscardContents();
                Graphics.Blit(m_compositingRT, null);
            }
            else
            {
                Graphics.Blit(m_cameraRT, null, m_compositingMaterial);
                // Allow the GPU to let go of the buffer, to return it to pool
                m_cameraRT.DiscardContents();
            }

            RenderTexture.ReleaseTemporary(bloomBlur);
        }
    }
}
