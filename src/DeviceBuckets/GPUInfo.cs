/*
 * Serializable GPU entry, matched by vendor and GPU name.
 */
using UnityEngine;

namespace DeviceBuckets
{
	[System.Serializable]
	public class GPUInfo
	{
		public string FullName = null;
		public string Vendor = null;
		public string GPUName = null;
	}
}
