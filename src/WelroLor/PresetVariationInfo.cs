/*
 * Holds the look of one variation of a preset, such as colors, fog, point light, vignetting and
 * shadow values, and applies it to the running scene. ApplyPresetVariation first runs the base
 * preset's ApplyPreset. It then sets the camera background and grading texture, the per-material
 * colors and the keywords chosen from the device parameters. After that come the global shader
 * values, the vignetting material and RenderSettings, and last it notifies the current level.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;


namespace WelroLor
{

	public class PresetVariationInfo : MightyScriptableObject
	{
		/// <summary>
		/// Names of global shader properties that Shader.SetGlobalColor sets for all shaders at
		/// once.
		/// </summary>
		private static string s_OutlineColorUniform = "_OutlineColor";
		private static string s_shadowColorUniform = "_ShadowColor";

		/// <summary>
		/// Environment shader uniforms set when a preset variation is applied
		/// </summary>
		private static class EnvironmentUniforms
		{
			public const string FirstColor = "_FirstColor";
			public const string SecondColor = "_SecondColor";
			public const string ThirdColor = "_ThirdColor";
			public const string HeightFogColor = "_HeightFogColor";
			public const string HeightFogStart = "_HeightFogStart";
			public const string HeightFogEnd = "_HeightFogEnd";
			public const string HeightFogBrightness = "_HeightFogBrightness";
			public const string HeightFogZoom = "_HeightFogZoom";
			public const string HeightFogSpeed = "_HeightFogSpeed";
			public const string HeightFogGain = "_HeightFogGain";
			public const string GlowColor = "_GlowColor";
		}

		/// <summary>
		/// PointLight shader uniforms set when a preset variation is applied
		/// </summary>
		private static class PointLightUniforms
		{
			public const string Radius = "_PointLightRadius";
			public const string Falloff = "_PointLightFalloff";
		}

		/// <summary>
		/// Properties set on the data manager's single vignetting material rather than globally.
		/// </summary>
		private static class VignettingUniforms
		{
			public const string Color = "_VignettingColor";
			public const string Start = "_VignettingStart";
			public const string End = "_VignettingEnd";
		}

		/// <summary>
		/// Environment keywords toggled on the materials when a preset variation is applied
		/// </summary>
		private static class EnvironmentKeywords
		{
			public const string HeightFog = "HEIGHT_FOG";
			public const string HeightFog_Off = "HEIGHT_FOG_OFF";
			public const string PointLight = "POINT_LIGHT";
			public const string PointLight_Off = "POINT_LIGHT_OFF";
			public const string FBM = "FBM";
		}

		public PresetInfo Preset;

		public Color CameraBackColor;
		public Color CharacterOutlineColor;
		public Color GlobalAmbientColor;
		public Texture2D ColorGradingTexture;
		public Color EnvironmentFirstColor;
		public Color EnvironmentSecondColor;
		public Color EnvironmentThirdColor;
		public Color EnvironmentHeightFogColor;
		public float EnvironmentHeightFogStart;
		public float EnvironmentHeightFogEnd;
		public float EnvironmentHeightFogBrightness;
		public float EnvironmentHeightFogZoom;
		public float EnvironmentHeightFogSpeed;
		public float EnvironmentHeightFogGain;
		public Color EnvironmentGlowColor;
		public Color PointLightColor;
		public float PointLightRadius;
		public float PointLightFalloff;
		public Color DistanceFogColor;
		public float DistanceFogStart;
		public float DistanceFogEnd;
		public Color VignettingColor;
		public float VignettingStart;
		public float VignettingEnd;
		public Color ShadowColor;
		public Color BlobShadowColor;

		public List<CloudVariationData> CloudsData;
		public GameObject WeatherPrefab;

		/// <summary>
		/// Preset must be set, since its ApplyPreset runs first and writes the albedo texture and
		/// light rotation before the variation's own values.
		/// </summary>
		public void ApplyPresetVariation()
		{
			Preset.ApplyPreset();

			MightyDataManager dataManager = SingletonMonoBehaviour<MightyDataManager>.Instance;

			// Set the Camera background
			if (dataManager.MainCamera != null)
			{
				dataManager.MainCamera.backgroundColor = CameraBackColor;

				// The grading texture is replaced only when this variation has one; otherwise the
				// camera's GameCompositing keeps its previous texture.
				GameCompositing postProcess = dataManager.MainCamera.GetComponent<GameCompositing>();
				if (ColorGradingTexture != null)
				{
					postProcess.m_colorGradingTexture = ColorGradingTexture;
				}
			}

			// Set the Materials uniforms
			{
				List<Material> allEnvMaterials = SingletonMonoBehaviour<MightyDataManager>.Instance.GetAllEnvironmentMaterials();

				for (int materialIndex = 0, count = allEnvMaterials.Count; materialIndex < count; materialIndex++)
				{
					Material material = allEnvMaterials[materialIndex];

					if (material != null)
					{
						material.SetColor(EnvironmentUniforms.FirstColor, EnvironmentFirstColor);
						material.SetColor(EnvironmentUniforms.SecondColor, EnvironmentSecondColor);
						material.SetColor(EnvironmentUniforms.ThirdColor, EnvironmentThirdColor);
						material.SetColor(EnvironmentUniforms.GlowColor, EnvironmentGlowColor);

						// Keywords come in on/off pairs, and each branch disables the ones it
						// doesn't want, so one height-fog variant stays active. HeightFog with FBM
						// gives FBM plus the four noise values, and HeightFog alone gives
						// HEIGHT_FOG. No HeightFog gives HEIGHT_FOG_OFF and leaves the fog color,
						// start and end as they were.
						if (SingletonMonoBehaviour<MightyDeviceParams>.Instance.HeightFog)
						{
							material.DisableKeyword(EnvironmentKeywords.HeightFog_Off);

							if (SingletonMonoBehaviour<MightyDeviceParams>.Instance.FBM)
							{
								material.DisableKeyword(EnvironmentKeywords.HeightFog);
								material.EnableKeyword(EnvironmentKeywords.FBM);
								material.SetFloat(EnvironmentUniforms.HeightFogBrightness, EnvironmentHeightFogBrightness);
								material.SetFloat(EnvironmentUniforms.HeightFogSpeed, EnvironmentHeightFogSpeed);
								material.SetFloat(EnvironmentUniforms.HeightFogGain, EnvironmentHeightFogGain);
								material.SetFloat(EnvironmentUniforms.HeightFogZoom, EnvironmentHeightFogZoom);
							}
							else
							{
								material.DisableKeyword(EnvironmentKeywords.FBM);
								material.EnableKeyword(EnvironmentKeywords.HeightFog);
							}

							material.SetColor(EnvironmentUniforms.HeightFogColor, EnvironmentHeightFogColor);
							material.SetFloat(EnvironmentUniforms.HeightFogStart, EnvironmentHeightFogStart);
							material.SetFloat(EnvironmentUniforms.HeightFogEnd, EnvironmentHeightFogEnd);
						}
						else
						{
							material.DisableKeyword(EnvironmentKeywords.HeightFog);
							material.DisableKeyword(EnvironmentKeywords.FBM);
							material.EnableKeyword(EnvironmentKeywords.HeightFog_Off);
						}

						// The point light uses the same pairing: exactly one of POINT_LIGHT and
						// POINT_LIGHT_OFF is left enabled.
						if (SingletonMonoBehaviour<MightyDeviceParams>.Instance.PointLight)
						{
							material.DisableKeyword(EnvironmentKeywords.PointLight_Off);
							material.EnableKeyword(EnvironmentKeywords.PointLight);
						}
						else
						{
							material.DisableKeyword(EnvironmentKeywords.PointLight);
							material.EnableKeyword(EnvironmentKeywords.PointLight_Off);
						}
					}
				}
			}

			// The light color is set only if the manager has a point light, but the radius and
			// falloff globals below are written either way.
			if (dataManager.PointLight != null)
			{
				dataManager.PointLight.color = PointLightColor;
			}

			// Set Uniforms
			Shader.SetGlobalFloat(PointLightUniforms.Radius, PointLightRadius);
			Shader.SetGlobalFloat(PointLightUniforms.Falloff, PointLightFalloff);
			Shader.SetGlobalColor(s_OutlineColorUniform, CharacterOutlineColor);
			Shader.SetGlobalColor(s_shadowColorUniform, ShadowColor);

			dataManager.VignettingMaterial.SetColor(VignettingUniforms.Color, VignettingColor);
			dataManager.VignettingMaterial.SetFloat(VignettingUniforms.Start, VignettingStart);
			dataManager.VignettingMaterial.SetFloat(VignettingUniforms.End, VignettingEnd);

			// The device setting switches distance fog on or off, while its linear color and
			// distances are written regardless. Flat ambient mode makes ambientLight the single
			// ambient color.
			RenderSettings.fog = SingletonMonoBehaviour<MightyDeviceParams>.Instance.DistanceFog;
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fogColor = DistanceFogColor;
			RenderSettings.fogStartDistance = DistanceFogStart;
			RenderSettings.fogEndDistance = DistanceFogEnd;
			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
			RenderSettings.ambientLight = GlobalAmbientColor;
			// The level is told last, after every render setting is in place.
			if (dataManager.CurrentLevel != null)
			{
				dataManager.CurrentLevel.OnPresetVariationApplied(this);
			}
		}
	}

}
