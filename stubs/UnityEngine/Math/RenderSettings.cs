// Stand-in for the Unity engine: RenderSettings, QualitySettings and their enums; values are kept in statics.
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity also defines Trilight = 1 and Custom = 4, which this stub leaves out.
    /// </summary>
    public enum AmbientMode
    {
        Skybox = 0,
        Flat = 3,
    }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    /// <summary>
    /// Unity also defines Exponential = 2, which this stub leaves out.
    /// </summary>
    public enum FogMode
    {
        Linear = 1,
        ExponentialSquared = 3,
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2,
    }

    public enum BlendWeights
    {
        OneBone = 1,
        TwoBones = 2,
        FourBones = 4,
    }

    public enum ShadowProjection
    {
        CloseFit = 0,
        StableFit = 1,
    }

    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3,
    }

    public sealed class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; } = 0f;
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public sealed class QualitySettings
    {
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int antiAliasing { get; set; }
        public static int asyncUploadBufferSize { get; set; } = 4;
        public static int asyncUploadTimeSlice { get; set; } = 2;
        public static bool billboardsFaceCameraPosition { get; set; }
        public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;
        public static float lodBias { get; set; } = 1f;
        public static int masterTextureLimit { get; set; }
        public static int maximumLODLevel { get; set; }
        public static int particleRaycastBudget { get; set; } = 256;
        public static int pixelLightCount { get; set; } = 1;
        public static bool realtimeReflectionProbes { get; set; }
        public static float shadowDistance { get; set; } = 20f;
        public static float shadowNearPlaneOffset { get; set; } = 3f;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static int vSyncCount { get; set; }
    }

    public sealed class StaticBatchingUtility
    {
        // Batching only concerns drawing: nothing to do.
        public static void Combine(GameObject staticBatchRoot)
        {
        }
    }

    // Editor-only drawing: the values are kept, the draws do nothing.
    public sealed class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawIcon(Vector3 center, string name)
        {
        }
    }

    public sealed class Graphics
    {
        // No pixels exist, so a blit has nothing to copy.
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}
