/*
 * Holds a quest's localization ids, objectives and per-difficulty drop settings. Drop lookups fall
 * back from the requested difficulty to lower ones. Linked assets are stored as GUID strings:
 * OnBeforeSerialize copies the linked preset variation's Guid into its field, and Load turns that
 * field back into PresetVariationInfo through the asset bundle manager.
 */
namespace WelroLor
{
	using System.Collections.Generic;

    public sealed class QuestData : MightyScriptableObject
    {
        public string NameLocalizationId = "Hollow";
        public string DescriptionLocalizationId = "Dungeon I";

        /// <summary>
        /// Not filled by Load here; its GUID is only exposed through DungeonInfoGUID.
        /// </summary>
        [System.NonSerialized]
        public DungeonInfo DungeonInfo; //must be linked manually

        [UnityEngine.SerializeField]
        [LoadOnDemand("DungeonInfo")]
        private string m_dungeonInfoGUID;

        [System.NonSerialized]
        public PresetVariationInfo PresetVariationInfo; //must be linked manually

        [UnityEngine.SerializeField]
        private string m_presetVariationInfoGUID;

        public List<StoryObjective> DungeonObjectives = new List<StoryObjective>(3);

        public QuestDifficultyData[] DifficultiesData = new QuestDifficultyData[3];

		public string DungeonInfoGUID { get { return m_dungeonInfoGUID; } }
		public string PresetVariationInfoGUID { get { return m_presetVariationInfoGUID; } }

		/// <summary>
		/// Walks DifficultiesData from the requested difficulty's index down to 0 and returns the
		/// first non-null, non-empty entry. For example, with index 2 empty and index 1 filled it
		/// returns index 1's array. Returns null when none match; the index must lie within
		/// DifficultiesData. The three getters below use the same fallback.
		/// </summary>
		public MightyDropDefinition[] GetDropDefinitions(StoryCastleDifficulty storyCastleDifficulty)
		{
			for (int i = (int)storyCastleDifficulty; i >= 0; i--)
            {
                var dropDefinitions = DifficultiesData[i].DropDefinitions;
                if (dropDefinitions != null && dropDefinitions.Length > 0)
                {
                    return dropDefinitions;
                }
            }
			return null;
		}

		public string[] GetBestGearDrops(StoryCastleDifficulty storyCastleDifficulty)
		{
			for (int i = (int)storyCastleDifficulty; i >= 0; i--)
			{
				var bestGearDrops = DifficultiesData[i].BestGearDrops;
				if (bestGearDrops != null && bestGearDrops.Length > 0)
				{
					return bestGearDrops;
				}
			}
			return null;
		}

		public string[] GetBestMaterialDrops(StoryCastleDifficulty storyCastleDifficulty)
		{
			for (int i = (int)storyCastleDifficulty; i >= 0; i--)
			{
				var bestMaterialDrops = DifficultiesData[i].BestMaterialDrops;
				if (bestMaterialDrops != null && bestMaterialDrops.Length > 0)
				{
					return bestMaterialDrops;
				}
			}
			return null;
		}

		public List<CollectibleDistributorData> GetCollectibleDistributorsData(StoryCastleDifficulty storyCastleDifficulty)
		{
			for (int i = (int)storyCastleDifficulty; i >= 0; i--)
			{
				var collectibleDistributorsData = DifficultiesData[i].CollectibleDistributors;
				if (collectibleDistributorsData != null && collectibleDistributorsData.Count > 0)
				{
					return collectibleDistributorsData;
				}
			}
			return null;
		}

        //for editor to link at load
        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            // The GUID is overwritten only while a preset is linked, so an unlinked object keeps
            // its stored GUID.
            if(this.PresetVariationInfo != null)
            {
                this.m_presetVariationInfoGUID = this.PresetVariationInfo.Guid;
            }
        }


        public void Load()
        {
            base.Load();
            this.PresetVariationInfo = MightyAssetBundleManager.Instance.GetPresetVariation(this.m_presetVariationInfoGUID);
        }
    }

    [System.Serializable]
    public class QuestDifficultyData
    {
        public int DifficultyLevel;
        public MightyDropDefinition[] DropDefinitions;
        public string[] BestGearDrops; //required since guarranteed drop not yet supported
        public string[] BestMaterialDrops; //required since guarranteed drop not yet supported
        public List<CollectibleDistributorData> CollectibleDistributors = null;
    }
}
