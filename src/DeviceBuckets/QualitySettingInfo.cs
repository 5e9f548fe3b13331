/*
 * Holds one set of rendering options identified by an integer ID. It combines game-specific
 * toggles and a preferred resolution with values tagged BuiltInUnity that mirror Unity's
 * QualitySettings. ApplyBuiltinUnityQualitySettings pushes the tagged values to the engine and
 * converts the antialiasing index and the shadow resolution number on the way.
 */
using UnityEngine;

namespace DeviceBuckets
{
    [System.Serializable]
    public class QualitySettingInfo
    {
        /// <summary>
        /// Serialized with the asset, set only through the constructor and read-only through ID.
        /// </summary>
        [SerializeField]
        private int uniqueID;
    
        public QualitySettingInfo(int id) { uniqueID = id; }
        
        public int ID { get { return uniqueID; } }

        /// <NEW SETTINGS>
        public WelroLor.DisplayResolution PreferedResolution = WelroLor.DisplayResolution.HD_P;
        /// </NEW SETTINGS>

        /// <SETTABLE SETTINGS
        public int VBlankCount = 1;
        public bool ChromaticAberration = true;
        /// <summary>
        /// A game-side level, separate from the built-in antiAliasing index below.
        /// </summary>
        public WelroLor.MSAALevel Msaa = WelroLor.MSAALevel.Four;
        public bool FullPrecisionRenderTarget = true;
        public bool Weather = true;
        public bool PointLight = true;
        public bool HeightFog = true;
        public bool FBM = true;
        public bool DistanceFog = true;
        public bool CharacterPlanarShadows = true;
        public bool Clouds = true;
        /// </SETTABLE SETTINGS
        /// <BUILT-IN SETTINGS>
        [BuiltInUnity(true)]
        public int PixelLightCount = 3;
        [BuiltInUnity(true)]
        public int masterTextureLimit = 0;
        [BuiltInUnity(true)]
        public AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.ForceEnable;
        /// <summary>
        /// An index into the table in ApplyBuiltinUnityQualitySettings, not a sample count: 0 to 3
        /// give 0, 2, 4 or 8 samples, so the default of 1 means 2x.
        /// </summary>
        [BuiltInUnity(true)]
        public int antiAliasing = 1;
        [BuiltInUnity(true)]
        public bool realtimeReflectionProbes = true;
        [BuiltInUnity(true)]
        public bool billboardsFaceCameraPosition = true;
        [BuiltInUnity(true)]
        public int shadows = 2;
        /// <summary>
        /// Cast to Unity's ShadowResolution enum when applied, where 0 is Low and the default of 2
        /// is High.
        /// </summary>
        [BuiltInUnity(true)]
        public int shadowResolution = 2;
        [BuiltInUnity(true)]
        public ShadowProjection shadowProjection = ShadowProjection.StableFit;
        [BuiltInUnity(true)]
        public float shadowDistance = 70;
        [BuiltInUnity(true)]
        public float shadowNearPlaneOffset = 2.0f;
        [BuiltInUnity(true)]
        public float shadowCascade2Split;
        [BuiltInUnity(true)]
        public Vector3 shadowCascade4Split;
        [BuiltInUnity(true)]
        public int shadowCascades = 1;
        [BuiltInUnity(true)]
        public BlendWeights blendWeights = BlendWeights.FourBones;
        [BuiltInUnity(true)]
        public int vSyncCount = 1;
        [BuiltInUnity(true)]
        public float lodBias = 1.5f;
        [BuiltInUnity(true)]
        public int maximumLODLevel = 0;
        [BuiltInUnity(true)]
        public int particleRaycastBudget = 1024;
        [BuiltInUnity(true)]
        public int asyncUploadTimeSlice = 2;
        [BuiltInUnity(true)]
        public int asyncUploadBufferSize = 4;
        /// </BUILT-IN SETTINGS

        public void ApplyBuiltinUnityQualitySettings()
        {
            // Writes straight to the engine's global QualitySettings, so the values affect the
            // whole application and persist until something else overwrites them.
            QualitySettings.pixelLightCount = PixelLightCount;
            QualitySettings.masterTextureLimit = masterTextureLimit;
            QualitySettings.anisotropicFiltering = anisotropicFiltering;
            int[] antiAliasingValue = new int[] { 0, 2, 4, 8 };
            // Any antiAliasing value outside 0 to 3 throws IndexOutOfRangeException here, before
            // the remaining settings are written.
            QualitySettings.antiAliasing = antiAliasingValue[antiAliasing];
            QualitySettings.realtimeReflectionProbes = realtimeReflectionProbes;
            QualitySettings.billboardsFaceCameraPosition = billboardsFaceCameraPosition;
            QualitySettings.particleRaycastBudget = particleRaycastBudget;
            // Shadows
            QualitySettings.shadowResolution = (ShadowResolution)shadowResolution;
            QualitySettings.shadowProjection = shadowProjection;
            QualitySettings.shadowDistance = shadowDistance;
            QualitySettings.shadowNearPlaneOffset = shadowNearPlaneOffset;
            // Blend Weights
            QualitySettings.blendWeights = blendWeights;
            QualitySettings.vSyncCount = vSyncCount;
            QualitySettings.lodBias = lodBias;
            QualitySettings.maximumLODLevel = maximumLODLevel;
            QualitySettings.asyncUploadTimeSlice = asyncUploadTimeSlice;
            QualitySettings.asyncUploadBufferSize = asyncUploadBufferSize;
        }
    }
}
