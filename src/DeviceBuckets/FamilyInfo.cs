/*
 * Serializable device family: its device names, category and a quality setting override, where an
 * ID of 0 means none.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DeviceBuckets
{
	[System.Serializable]
	public class FamilyInfo
	{
		public string FamilyName = null;
		public string CategoryName = null;
        public int QualitySettingID = 0;
		public List<string> DeviceNameList = new List<string>();
	}
}
