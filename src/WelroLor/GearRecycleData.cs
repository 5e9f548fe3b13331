/*
 * Holds the recycling outcome for one gear element and rank level: drop definitions, a soft
 * currency range and the materials that may be produced. LoadRecycleData builds the asset name
 * from the element and rank and loads it from Resources, throwing if the asset is missing.
 */
using Rendavio;
using System;
using UnityEngine;

namespace WelroLor
{
	public class GearRecycleData : MightyScriptableObject
	{
        public MightyDropDefinition[] DropDefinitions;

        public uint SoftCurrencyMin;
		public uint SoftCurrencyMax;

        public string[] PotentialMaterials;

        private static string s_resourcesRelativePath = "Data/GearRecycleData/";
        /// <summary>
        /// The project asset folder that matches the Resources-relative path used when loading.
        /// </summary>
        public static string DataPath = "Assets/Resources/" + s_resourcesRelativePath;

        public static string CreateName(string gearElementName, int rankLevel)
        {
            // For example, an element named E at rank 3 gives GearRecycleData_E_3.
            return string.Format("GearRecycleData_{0}_{1}", gearElementName, rankLevel);
        }

        public static GearRecycleData LoadRecycleData(GearElement element, int rankLevel)
        {
            string dataName = CreateName(element.ToString(), rankLevel);
            string dataPath = s_resourcesRelativePath + dataName;
            // Resources.Load takes a path relative to a Resources folder, so it uses the relative
            // path rather than DataPath.
            GearRecycleData recycleData = Resources.Load<GearRecycleData>(dataPath);

            if (null != recycleData)
            {
                return recycleData;
            }

            throw new Exception("No GearRecycleData found for Element " + element + " and Rank Level " + rankLevel);
        }
	}
}
