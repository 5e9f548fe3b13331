/*
 * Holds per-device graphics settings as a singleton component. On Awake it loads a quality tier
 * from DeviceBucketDatabase, applies Unity's built-in quality settings, and copies the tier's
 * values into its own fields. The screen resolution changes only through the PreferredResolution
 * setter, which records the device resolution once in static fields. Update can also show a
 * smoothed FPS and frame-time readout.
 */
using UnityEngine;
using DeviceBuckets;
using Rendavio;
using UnityEngine.UI;

namespace WelroLor
{
	public class MightyDeviceParams : SingletonMonoBehaviour<MightyDeviceParams> {

		// -----------------------------------------------------------------------
		// Parameters
		// -----------------------------------------------------------------------

		private DisplayResolution m_preferredResolution 	= DisplayResolution.HD_P;
		private bool 			  m_chromaticAberration 	= true;
		private MSAALevel		  m_msaa					= MSAALevel.Four;
		private bool			  m_fullPrecisionRT 		= false;
		private bool			  m_weather				 	= true;
		private bool				  m_pointLight		 		= true;
		private bool				  m_heightFog				= true;
		private bool			  m_fbm					    = true;
		private bool				  m_distanceFog				= true;
		private bool				  m_characterPlanarShadows	= true;
		private bool				  m_clouds				  	= true;

		// -----------------------------------------------------------------------
		// Device Resolution
		// -----------------------------------------------------------------------

		private static Resolution deviceResolution;
		/// <summary>
		/// Static, so the device resolution is captured once for all instances. After that, setting
		/// PreferredResolution again with the same value does nothing.
		/// </summary>
		private static bool deviceResolutionSet = false;
		
		// -----------------------------------------------------------------------
		// Device FPS
		// -----------------------------------------------------------------------

		public Text		DebugFPSCounter;
		private float 	deltaTime = 0.0f;

		// -----------------------------------------------------------------------
		// Properties
		// -----------------------------------------------------------------------

		public int VBlankCount
		{
			get { return QualitySettings.vSyncCount; }
			set { QualitySettings.vSyncCount = value; }
		}

		public DisplayResolution PreferredResolution
		{
			get { return m_preferredResolution; }
			set
			{
				// On the first set, the device resolution is the last entry of Screen.resolutions,
				// or the current resolution if that list is empty. The enum value is used as a
				// pixel height, and the width keeps the device aspect ratio through integer
				// division. A value of 720 on a 2560x1440 device gives 1280x720. A value taller
				// than the device is stored but never applied.
				if( !deviceResolutionSet || value != m_preferredResolution )
				{
					if( !deviceResolutionSet )
					{
						deviceResolutionSet = true;

						var resolutionLevels = Screen.resolutions;
						if( resolutionLevels.Length > 0 )
						{
							deviceResolution = resolutionLevels[resolutionLevels.Length - 1];
						}
						else
						{
							deviceResolution = Screen.currentResolution;
						}
					}

					m_preferredResolution = value;
					if( (int)m_preferredResolution <= deviceResolution.height )
					{
						Screen.SetResolution( ( deviceResolution.width * (int)m_preferredResolution ) / deviceResolution.height
							, (int)m_preferredResolution, Screen.fullScreen );
					}
				}
			}
		}
		public bool ChromaticAberration
		{
			get { return m_chromaticAberration; }
			set { m_chromaticAberration = value; }
		}
		public int MSAA
		{
			get { return (int)m_msaa; }
			// Any int is cast straight to MSAALevel, and the getter returns its underlying number.
			set { m_msaa = (MSAALevel)value; }
		}
		public bool FullPrecisionRT
		{
			get { return m_fullPrecisionRT; }
			set { m_fullPrecisionRT = value; }
		}
		public bool Weather
		{
			get { return m_weather; }
			set { m_weather = value; }
		}
		public bool PointLight
		{
			get { return m_pointLight; }
			set { m_pointLight = value; }
		}
		public bool HeightFog
		{
			get { return m_heightFog; }
			set { m_heightFog = value; }
		}
		public bool FBM
		{
			get { return m_fbm; }
			set { m_fbm = value; }
		}
		public bool DistanceFog
		{
			get { return m_distanceFog; }
			set { m_distanceFog = value; }
		}
		public bool CharacterPlanarShadows
		{
			get { return m_characterPlanarShadows; }
			set { m_characterPlanarShadows = value; }
		}
		public bool Clouds
		{
			get { return m_clouds; }
			set { m_clouds = value; }
		}

		public void SetDeviceParams()
		{
		    string levelName;
		    // The built-in Unity settings are applied first, so the VBlankCount assigned next
		    // overrides any vSyncCount they set.
		    var tierResult = DeviceBucketDatabase.GetCurrentQualitySetting( out levelName, "High-end" );
		    tierResult.ApplyBuiltinUnityQualitySettings();

		    VBlankCount						    = tierResult.VBlankCount;
            // Assigned through the property so the setter can resize the screen. The other values
            // below go straight to fields.
            PreferredResolution 			= tierResult.PreferedResolution;
            m_chromaticAberration			= tierResult.ChromaticAberration;
            m_msaa 							= tierResult.Msaa;
            m_fullPrecisionRT 				= tierResult.FullPrecisionRenderTarget;
            m_weather 						= tierResult.Weather;
            m_pointLight 					= tierResult.PointLight;
            m_distanceFog 					= tierResult.DistanceFog;
            m_heightFog 					= tierResult.HeightFog;
            m_fbm							= tierResult.FBM;
            m_characterPlanarShadows 		= tierResult.CharacterPlanarShadows;
            m_clouds 						= tierResult.Clouds;
        }


        // -----------------------------------------------------------------------
        // Unity Functions
        // -----------------------------------------------------------------------

        void Awake()
		{
			SetDeviceParams();
		}
		
		/// <summary>
		/// Runs only while a counter Text is assigned and active in the hierarchy.
		/// </summary>
		void Update()
		{
			if(DebugFPSCounter != null && DebugFPSCounter.gameObject.activeInHierarchy )
			{
				// An exponential moving average moves 10% toward each new frame time. From 0.020
				// s, a 0.030 s frame gives 0.021 s. Starting from zero, a first 16 ms frame
				// averages 1.6 ms and briefly reads 625 FPS.
				deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
				
				DebugFPSCounter.text = string.Format("FPS = {0} MS = {1:F2}", (int)(1.0f/deltaTime), (deltaTime*1000.0f));
			}
		}

	}
}
