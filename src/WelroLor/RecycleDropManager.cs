/*
 * Drop manager for recycling gear. It reads recycle data for the gear's element and rank, and
 * either builds a fixed preview of the possible results or runs the drop tables to produce actual
 * results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class RecycleDropManager : DropManager
    {
        public  RecycleDropManager()
        {

        }

        /// <summary>
        /// After the base generation, material drops are passed through RegroupMaterialDrops.
        /// </summary>
        public override void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            base.GenerateDrops(dropResults);
            RegroupMaterialDrops();
        }

        /// <summary>
        /// A preview with no random draws: the maximum soft currency plus one of each of the first
        /// materialLimit potential materials. An unparsable material ID throws.
        /// </summary>
        public void ComputePotentialRecycleResults(Gear gear , ref GearRecycleResults recycleResults , int materialLimit)
        {
            recycleResults.Clear();

            GearRecycleData recycleData = GearRecycleData.LoadRecycleData(gear.Element, gear.RankLevel);

            recycleResults.AddSoftCurrency(recycleData.SoftCurrencyMax);

            // With a limit of 3 and 5 potential materials, only the first 3 are listed.
            int globalMaterialLimit = Math.Min(materialLimit, recycleData.PotentialMaterials.Length);

            for (int i = 0; i < globalMaterialLimit; ++i)
            {
                string materialId = recycleData.PotentialMaterials[i];

                MaterialType type;
                MaterialElement element;

                if (false == GearMaterial.GetMaterialDataFromID(materialId, out type, out element))
                {
                    throw new System.Exception("invalid material id : " + materialId);
                }

                recycleResults.AddMaterial(type, element, 1);
            }

        }

        /// <summary>
        /// The manager is reset, loaded with this gear's recycle drop definitions and run, in that
        /// order. Every undistributed drop of each type is then copied into the results.
        /// </summary>
        public void ComputeRecycleResults(Gear gear, ref GearRecycleResults recycleResults)
        {
            recycleResults.Clear();

            GearRecycleData recycleData = GearRecycleData.LoadRecycleData(gear.Element, gear.RankLevel);

            UndistributedDrops.Clear();
            Initialize();
            LoadDropTables(recycleData.DropDefinitions);
            GenerateDrops(null);

            for (int dropKindIt = 0; dropKindIt < (int)DropType.Count; ++dropKindIt)
            {
                foreach (Drop drop in UndistributedDrops[dropKindIt])
                {
                    recycleResults.AddDrop(drop);
                }

            }

        }

    }
}
