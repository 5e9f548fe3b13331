/*
 * Picks a quality setting for the running device from a database asset that is loaded once from
 * Resources. GetCurrentQualitySetting first matches the reported device model against known
 * devices and walks from device to family to bucket. If that finds nothing, it matches the
 * graphics vendor and GPU name against known GPUs and the buckets that list them. Each failing
 * step falls back to the bucket the caller named, or to null when there is none. The name of the
 * chosen bucket is passed out alongside the setting.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DeviceBuckets
{
	[System.Serializable]
	public class DeviceBucketDatabase : ScriptableObject
	{
		/// <summary>
		/// Starts a new asset with empty collections and the quality setting counter at 1000; Unity
		/// then overwrites these with serialized values when it loads the asset.
		/// </summary>
		public DeviceBucketDatabase()
		{
			BucketList = new List<BucketInfo>();
			FamilyDico = new FamilyInfoDictionary();
			DeviceDico = new DeviceInfoDictionary();
            GPUDico = new GPUInfoDictionary();
            QualitySettingDico = new QualitySettingsInfoDictionary();
            QualitySettingAutoIncrement = 1000;
		}
		
        /// <summary>
        /// Path relative to a Resources folder and without extension, as Resources.Load expects; it
        /// names the same asset as c_fullPath.
        /// </summary>
        private const string c_resourcePath = "DeviceBuckets/DeviceBucketDatabase";
		private const string c_fullPath = "Assets/Resources/DeviceBuckets/DeviceBucketDatabase.asset";

		public const string MULTI_CATEGORY = "{multiple}";

		[SerializeField] private List<BucketInfo> BucketList = null;
		[SerializeField] private FamilyInfoDictionary FamilyDico = null;
		[SerializeField] private DeviceInfoDictionary DeviceDico = null;
        [SerializeField] private GPUInfoDictionary GPUDico = null;
        [SerializeField] private QualitySettingsInfoDictionary QualitySettingDico = null;
        [SerializeField] private int QualitySettingAutoIncrement = 1000;
		
		/// <summary>
		/// Filled by GetDatabase on first use and shared by every later static lookup.
		/// </summary>
		static DeviceBucketDatabase s_database = null;

        /// <summary>
        /// Returns null and leaves bucketName empty when neither search matches and no default
        /// bucket exists; every other return also sets bucketName.
        /// </summary>
        public static QualitySettingInfo GetCurrentQualitySetting(out string bucketName, string defaultBucketName = "")
		{
			bucketName = string.Empty;

            BucketInfo defaultBucketInfo = null;
			DeviceBucketDatabase database = GetDatabase();
            if (!string.IsNullOrEmpty(defaultBucketName))
            {
                // Matches ignoring case, and the loop does not stop at a match, so if several
                // buckets share the name the last one in the list becomes the default.
                foreach (BucketInfo bucketInfo in database.BucketList)
                {
                    if (string.Compare(bucketInfo.BucketName, defaultBucketName, System.StringComparison.OrdinalIgnoreCase) != 0)
                        continue;
                    defaultBucketInfo = bucketInfo;
                }
            }

			string info = SystemInfo.deviceModel;
			// A model reported as "n/a" skips both searches and goes straight to the default.
			if ("n/a" == info)
            {
                if (defaultBucketInfo != null)
                {
                    bucketName = defaultBucketInfo.BucketName;
                    return database.QualitySettingDico[defaultBucketInfo.QualitySettingID];
                }
				return null;
            }
			
			string manufacturer = string.Empty;
			string modelName = string.Empty;
			// Splits at the first space only, so "Maker Model 5" gives manufacturer "maker" and
			// model "model 5" after lower-casing; a model with no space falls back to the default.
			string[] words = info.Split(new char[] { ' ' }, 2);
			if (words.Length < 2)
            {
                if (defaultBucketInfo != null)
                {
                    bucketName = defaultBucketInfo.BucketName;
                    return database.QualitySettingDico[defaultBucketInfo.QualitySettingID];
                }
				return null;
            }
			manufacturer = words[0].ToLower();
			modelName = words[1].ToLower();
			// A leading space, as in " X", leaves the manufacturer empty and also falls back to
			// the default.
			if (string.IsNullOrEmpty(manufacturer) || string.IsNullOrEmpty(modelName))
            {
                if (defaultBucketInfo != null)
                {
                    bucketName = defaultBucketInfo.BucketName;
                    return database.QualitySettingDico[defaultBucketInfo.QualitySettingID];
                }
				return null;
            }
			
			// 1st - Device Search
			foreach (KeyValuePair<string, DeviceInfo> pair in database.DeviceDico)
            {
				// Only the first device matching both manufacturer and model is tried; if no
				// family or bucket claims it, the break below moves on to the GPU search instead
				// of checking other devices.
				if (pair.Value.Manufacturer.ToLower() == manufacturer && pair.Value.ModelName.ToLower() == modelName)
				{
					foreach (KeyValuePair<string, FamilyInfo> familyPair in database.FamilyDico)
					{
						if ( familyPair.Value.DeviceNameList.Contains(pair.Value.Name) )
						{
							foreach (var bucketInfo in database.BucketList)
							{
								if ( bucketInfo.DeviceFamilyNameList.Contains(familyPair.Value.FamilyName) )
								{
									bucketName = bucketInfo.BucketName;
									// A family's own setting takes precedence over its bucket's
									// when its ID is nonzero and present in the dictionary;
									// otherwise the bucket's setting is returned.
									if (familyPair.Value.QualitySettingID != 0 && database.QualitySettingDico.ContainsKey(familyPair.Value.QualitySettingID))
                                    {
                                        return database.QualitySettingDico[familyPair.Value.QualitySettingID];
                                    }
                                    return database.QualitySettingDico[bucketInfo.QualitySettingID];
                                }
							}
						}
					}
					break;
				}
            }
			
			// 2nd - GPU type Search
			string gpuManufacturer = SystemInfo.graphicsDeviceVendor;
			string gpuName = SystemInfo.graphicsDeviceName;
			// Unlike the device search, a missing GPU vendor or name ends the lookup with the
			// default.
			if ("n/a" == gpuManufacturer || "n/a" == gpuName)
            {
                if (defaultBucketInfo != null)
                {
                    bucketName = defaultBucketInfo.BucketName;
                    return database.QualitySettingDico[defaultBucketInfo.QualitySettingID];
                }
				return null;
            }
			
			// Collects the keys of GPUs whose vendor matches ignoring case; if none match, the
			// default is used.
			List<string> gpuList = new List<string>();
			foreach (KeyValuePair<string, GPUInfo> pair in database.GPUDico)
            {
				if (string.Compare(pair.Value.Vendor, gpuManufacturer, System.StringComparison.OrdinalIgnoreCase) != 0)
					continue;
				
				gpuList.Add(pair.Key);
			}
			if (gpuList.Count == 0)
            {
                if (defaultBucketInfo != null)
                {
                    bucketName = defaultBucketInfo.BucketName;
                    return database.QualitySettingDico[defaultBucketInfo.QualitySettingID];
                }
				return null;
            }
			
			// Qualcomm/Adreno gpu name correction
			if (gpuManufacturer == "Qualcomm")
            {
                // Removes the " (TM)" marker so that a reported name like "Foo (TM) 540" can
                // compare equal to a stored "Foo 540".
                gpuName = gpuName.Replace(" (TM)", string.Empty);
            }
			
			// 1. Exact GPU search
			string gpuNameToCheck = string.Empty;
			// This comparison is case-sensitive and takes the first match in dictionary order.
			foreach (string name in gpuList)
            {
				if (database.GPUDico[name].GPUName == gpuName)
                {
                    gpuNameToCheck = name;
					break;
                }
			}
			
			// If not found, search without space
			if (string.IsNullOrEmpty(gpuNameToCheck))
            {
				// Fallback: strips spaces on both sides and accepts a stored name that contains
				// the reported one, so "GPU 5" matches "GPU 5 Pro" through "GPU5Pro".
				gpuName = gpuName.Replace(" ", string.Empty);
				foreach (string name in gpuList)
                {
					if (database.GPUDico[name].GPUName.Replace(" ", string.Empty).IndexOf(gpuName) < 0)
						continue;
					gpuNameToCheck = name;
					break;
				}
            }

            // Search for bucket
            if (!string.IsNullOrEmpty(gpuNameToCheck))
            {
                // The first bucket whose GPU list holds the matched key wins; a matched GPU that
                // is in no bucket falls through to the default.
                foreach (var bucketInfo in database.BucketList)
                {
                    if (bucketInfo.GetGPUList().Contains(gpuNameToCheck))
                    {
                        bucketName = bucketInfo.BucketName;
                        return database.QualitySettingDico[bucketInfo.QualitySettingID];
                    }
                }
            }
		    
            // Nothing found, so return default
            if (defaultBucketInfo != null)
            {
                bucketName = defaultBucketInfo.BucketName;
                return database.QualitySettingDico[defaultBucketInfo.QualitySettingID];
            }
            return null;
        }

		public static bool IsiPad()
		{
			return false;
		}
		
		/// <summary>
		/// Loads lazily; if Resources.Load finds nothing, the cache stays null and the next call
		/// tries again.
		/// </summary>
		static private DeviceBucketDatabase GetDatabase()
		{
			if (s_database == null)
			{
				s_database = (DeviceBucketDatabase)Resources.Load(c_resourcePath);
			}
			return s_database;
		}

	}
}
