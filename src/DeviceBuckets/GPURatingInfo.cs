/*
 * Serializable rating that groups GPU names under a quality setting ID.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DeviceBuckets
{
	[System.Serializable]
	public class GPURatingInfo
	{
		public string RatingName = null;
        public int QualitySettingID = 0;
		public List<string> GPUList = new List<string>();
	}
}
