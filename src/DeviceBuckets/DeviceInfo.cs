/*
 * Serializable record for one known device, matched by manufacturer and model name.
 */
using UnityEngine;

namespace DeviceBuckets
{
	[System.Serializable]
	public class DeviceInfo
	{
		public string Name = null;
		public string Manufacturer = null;
		public string CodeName = null;
		public string ModelName = null;
		public string VallaraCategory = null;
	}
}
