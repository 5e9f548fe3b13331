/*
 * Exposes debug actions and settings through one shared instance, grouped by Category attributes.
 * Cheat methods pass an enum value to UseCheatCode, which looks up and fires a matching bundle.
 * Resource dumps write one CSV per asset type under a common timestamped prefix. Touch-zone
 * properties forward to the menu system singleton and guard against its absence. Device-parameter
 * properties forward to their singleton without that guard. The nested attribute classes only
 * store range, step, sort and display-name metadata for properties and methods.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.ComponentModel;

using System.IO;
using System;
using System.Xml.XPath;

using Rendavio;

using Facebook.Unity;

using WelroLor;
using WelroLor.Cheats;

public class SROptions
{
	#region Debug Options

	/// <summary>
	/// Static readonly, so it is built once on first use of the type and returned by Current.
	/// </summary>
	private static readonly SROptions _current = new SROptions();

	#region Cheats
	[Category("Menu")]
	public void UnlockAllLevels()
	{
		UseCheatCode( MightyCheatCode.UnlockAllCastleAllQuestAllDifficulty );
	}

	[Category("Stash")]
	public void AddAllStuffVisualsToStash()
	{
		UseCheatCode( MightyCheatCode.AddAllStuffVisualsToStash );
	}

	[Category("Stash")]
	public void AddLargeQuantityOfSoftCurrency()
	{
		UseCheatCode( MightyCheatCode.AddLargeQuantityOfSoftCurrency );
	}

	[Category("Stash")]
	public void AddLargeQuantityOfHardCurrency()
	{
		UseCheatCode( MightyCheatCode.AddLargeQuantityOfHardCurrency );
	}

	[Category("Stash")]
	public void AddLargeRangeOfMaterials()
	{
		UseCheatCode( MightyCheatCode.AddLargeRangeOfMaterials );
	}


	[Category("Game")]
	public void PlayerOneShotAttack()
	{
		UseCheatCode( MightyCheatCode.PlayerOneShotAttack );
	}

	[Category("Game")]
	public void CompleteFloor()
	{
		UseCheatCode( MightyCheatCode.CompleteFloor );
	}

	[Category("Game")]
	public void CompleteStage()
	{
		UseCheatCode( MightyCheatCode.CompleteStage );
	}

	[Category("Game")]
	public void PlayerInvincible()
	{
		UseCheatCode( MightyCheatCode.PlayerInvincible );
	}

	[Category("Game")]
	public void EnemiesInvincible()
	{
		UseCheatCode( MightyCheatCode.EnemiesInvincible );
	}

	[Category("Game")]
	public void KillFloorEnemies()
	{
		UseCheatCode( MightyCheatCode.KillFloorEnemies );
	}

	/// <summary>
	/// The enum is cast to int and used as a list index, so the enum order must match
	/// CheatCodeBundleList order. A bundle that fails IsValid is skipped without any message.
	/// </summary>
	void UseCheatCode( MightyCheatCode code )
	{
		MightyCheats.CheatCodeBundle bundle = MightyCheats.CheatCodeBundleList[(int)code];
		if( bundle.IsValid() )
		{
			bundle.Activate();
		}
	}

	#endregion

	#region Resource Dump
	/// <summary>
	/// This will dump all loaded Textures, Meshes, AudioClips, AnimationClips and ParticleSystems to CSV files in the persistent path
	/// </summary>
	[Category("Resources")]
	public void DumpResourcesToCSV()
	{
		// Dumps go under the app's persistent data folder, and the Logs subfolder is created on
		// first use.
		string logsFolder = Application.persistentDataPath + "/Logs";
		if( !Directory.Exists(logsFolder) )
		{
			Directory.CreateDirectory(logsFolder);
		}
		DateTime local = DateTime.Now;
		
		// Month, day, hour, minute and second are padded to two digits, giving
		// UnityResources_YYYYMMDD_HHMMSS_, so names sort by time and differ unless two dumps start
		// in the same second.
		string prefix = logsFolder + "/UnityResources_" + local.Year + local.Month.ToString("00") + local.Day.ToString("00") + "_" + local.Hour.ToString("00") + local.Minute.ToString("00") + local.Second.ToString("00") + "_";

		// Each type gets its own file that shares this prefix, e.g. prefix + "Meshs.csv".
		DumpResourceType( prefix, typeof(Texture) );
		DumpResourceType( prefix, typeof(Mesh) );
		DumpResourceType( prefix, typeof(AudioClip) );
		DumpResourceType( prefix, typeof(AnimationClip) );
		DumpResourceType( prefix, typeof(ParticleSystem) );
	}

	void DumpResourceType( string prefix, Type resourceType )
	{
		// The plural is made by appending "s" to the type name, so Mesh becomes "Meshs" and
		// Texture becomes "Textures".
		string fileName = prefix + resourceType.Name + "s" + ".csv";
		// FindObjectsOfTypeAll returns every loaded object of the type, not only objects in the
		// open scene.
		UnityEngine.Object[] res = Resources.FindObjectsOfTypeAll( resourceType );
		List<KeyValuePair<string, int>> entries = new List<KeyValuePair<string, int>>(res.Length);

		for( int i = 0; i < res.Length; ++i )
		{
			// Each entry pairs the object's name with the runtime memory size the Profiler reports
			// for it.
			entries.Add( new KeyValuePair<string, int>( res[i].name, Profiler.GetRuntimeMemorySize(res[i]) ) );
		}

		// Sorts largest first: for l=100 and r=300 the comparison gives 200, which is positive, so
		// r comes before l.
		entries.Sort( (KeyValuePair<string, int> l, KeyValuePair<string, int> r) => { return r.Value - l.Value; } );

		using( StreamWriter sw = File.CreateText(fileName) )
		{
			for( int i = 0; i < entries.Count; ++i )
			{
				// Writes one "name;size;" line per object, separated by semicolons with a trailing
				// separator.
				sw.WriteLine( entries[i].Key + ";" + entries[i].Value + ";" );
			}
		}
	}
	#endregion


	#region Compositing

	/// <summary>
	/// Toggles the enabled flag of the first GameCompositing object found; the search is repeated
	/// on every get and set.
	/// </summary>
	[Category("Render")]
	public bool Compositing
	{
		get
		{
			return UnityEngine.Object.FindObjectOfType<GameCompositing>().enabled;
		}
		set
		{
			UnityEngine.Object.FindObjectOfType<GameCompositing>().enabled = value;
		}
	}
	#endregion

	#region TouchZone

	/// <summary>
	/// These four properties read as 0 and ignore writes while the menu system singleton has not
	/// been created.
	/// </summary>
	[Category("MenuTouchZone")]
	public float TouchZoneMinVelocity
	{
		get
		{
			return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() ? SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.MinVelocity : 0f;
		}
		set
		{
			if( SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() )
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.MinVelocity = value;
		}
	}
	[Category("MenuTouchZone")]
	public float TouchZoneMaxVelocity
	{
		get
		{
			return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() ? SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.MaxVelocity : 0f;
		}
		set
		{
			if( SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() )
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.MaxVelocity = value;
		}
	}
	[Category("MenuTouchZone")]
	public float TouchZoneDamping
	{
		get
		{
			return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() ? SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.ScrollDamping : 0f;
		}
		set
		{
			if( SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() )
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.ScrollDamping = value;
		}
	}
	[Category("MenuTouchZone")]
	public float DragSpeed
	{
		get
		{
			return SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() ? SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.DragSpeed : 0f;
		}
		set
		{
			if( SingletonMonoBehaviour<MightyMenuSystem>.IsCreated() )
				SingletonMonoBehaviour<MightyMenuSystem>.Instance.MenuTouchZone.DragSpeed = value;
		}
	}


	#endregion

	#region PlayerProfile
	/// <summary>
	/// Resets the profile, then reloads build scene 0 so the game restarts with the reset data.
	/// </summary>
	[Category("Menu")]
	public void ResetSave()
	{
		MightyGlobalData.Instance.ResetPlayerProfile();
		SceneManager.LoadScene(0);
	}

	/// <summary>
	/// The order matters: reset the profile, allow tutorials, force-save so the flag is stored,
	/// reinitialise ControlManager, and only then reload scene 0.
	/// </summary>
	[Category("Menu")]
	public void StartTutorial()
	{
		//reset profile to default settings
		MightyGlobalData.Instance.ResetPlayerProfile();

		//start tutorials
		MightyPlayerProfile profile = MightyGlobalData.Instance.PlayerProfile;
		profile.TutorialProgression.m_areTutorialsAllowed = true;

		//force save
		SaveManager.Instance.Save( profile, true );

		//notify Control Manager
		Singleton<ControlManager>.Instance.Initialize();

		SceneManager.LoadScene(0);
	}
	#endregion


	#region Device Params
	/// <summary>
	/// The members _0, _1 and _2 map to the ints 0, 1 and 2 that VBlankCount casts to and from.
	/// </summary>
	public enum VBlankCountSpace
	{
		_0 = 0,
		_1 = 1,
		_2 = 2
	}

	/// <summary>
	/// Unlike the touch-zone properties, the Device Params properties do not check that the
	/// singleton exists first.
	/// </summary>
	[Category("Device Params")]
	public VBlankCountSpace VBlankCount
	{
		get
		{
			return (VBlankCountSpace)SingletonMonoBehaviour<MightyDeviceParams>.Instance.VBlankCount;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.VBlankCount = (int)value;
		}
	}
	[Category("Device Params")]
	public WelroLor.DisplayResolution PreferredResolution
	{
		get
		{
			return SingletonMonoBehaviour<MightyDeviceParams>.Instance.PreferredResolution;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.PreferredResolution = value;
		}
	}
	[Category("Device Params")]
	public bool ChromaticAberration
	{
		get
		{
			return SingletonMonoBehaviour<MightyDeviceParams>.Instance.ChromaticAberration;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.ChromaticAberration = value;
		}
	}
	/// <summary>
	/// MSAA is stored as an int and converted to and from MSAALevel by a plain cast in both
	/// directions.
	/// </summary>
	[Category("Device Params")]
	public WelroLor.MSAALevel MSAA
	{
		get
		{
			return (WelroLor.MSAALevel)SingletonMonoBehaviour<MightyDeviceParams>.Instance.MSAA;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.MSAA = (int)value;
		}
	}
	[Category("Device Params")]
	public bool FullPrecisionRT
	{
		get
		{
			return SingletonMonoBehaviour<MightyDeviceParams>.Instance.FullPrecisionRT;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.FullPrecisionRT = value;
		}
	}
	[Category("Device Params")]
	public bool Weather
	{
		get
		{
			return SingletonMonoBehaviour<MightyDeviceParams>.Instance.Weather;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.Weather = value;
		}
	}
	[Category("Device Params")]
	public bool PointLight
	{
		get
		{
			return SingletonMonoBehaviour<MightyDeviceParams>.Instance.PointLight;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.PointLight = value;
		}
	}
	[Category("Device Params")]
	public bool HeightFog
	{
		get
		{
			return SingletonMonoBehaviour<MightyDeviceParams>.Instance.HeightFog;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.HeightFog = value;
		}
	}
	[Category("Device Params")]
	public bool FBM
	{
		get
		{
			return SingletonMonoBehaviour<MightyDeviceParams>.Instance.FBM;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.FBM = value;
		}
	}
	[Category("Device Params")]
	public bool DistanceFog
	{
		get
		{
			return SingletonMonoBehaviour<MightyDeviceParams>.Instance.DistanceFog;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.DistanceFog = value;
		}
	}
	[Category("Device Params")]
	public bool CharacterPlanarShadows
	{
		get
		{
			return SingletonMonoBehaviour<MightyDeviceParams>.Instance.CharacterPlanarShadows;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.CharacterPlanarShadows = value;
		}
	}
	[Category("Device Params")]
	public bool Clouds
	{
		get
		{
			return SingletonMonoBehaviour<MightyDeviceParams>.Instance.Clouds;
		}
		set
		{
			SingletonMonoBehaviour<MightyDeviceParams>.Instance.Clouds = value;
		}
	}
	#endregion

	public static SROptions Current
	{
		get{ return _current; }
	}
	#endregion

	#region Plumbing

	/// <summary>
	/// Listeners are notified only when OnPropertyChanged is called. None of the setters in this
	/// class call it.
	/// </summary>
	public event SROptionsPropertyChanged PropertyChanged;

	public void OnPropertyChanged(string propertyName)
	{
		if (PropertyChanged != null)
		{
			PropertyChanged(this, propertyName);
		}
	}
	#endregion

	#region Nested type: NumberRange

	/// <summary>
	/// Stores inclusive-looking Min and Max bounds for a property; nothing in this class reads
	/// them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class NumberRangeAttribute : Attribute
	{
		public readonly double Max;
		public readonly double Min;

		public NumberRangeAttribute(double min, double max)
		{
			Min = min;
			Max = max;
		}
	}
	#endregion

	#region Nested type: Increment

	/// <summary>
	/// Holds the step size for a numeric property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class IncrementAttribute : Attribute
	{
		public readonly double Increment;

		public IncrementAttribute(double increment)
		{
			Increment = increment;
		}
	}
	#endregion

	#region Nested type: Sort

	/// <summary>
	/// Holds an ordering priority; it can be placed on both properties and methods.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	public sealed class SortAttribute : Attribute
	{
		public readonly int SortPriority;

		public SortAttribute(int priority)
		{
			SortPriority = priority;
		}
	}
	#endregion

	#region Nested type: DisplayName

	/// <summary>
	/// Inside SROptions this nested type takes precedence over the DisplayNameAttribute imported
	/// from System.ComponentModel.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	public sealed class DisplayNameAttribute : Attribute
	{
		public readonly string Name;

		public DisplayNameAttribute(string name)
		{
			Name = name;
		}
	}


	#endregion
}
