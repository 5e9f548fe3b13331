using System;
using System.Collections.Generic;

namespace WelroLor
{
    [Serializable]
    public class GachaData : MightyScriptableObject
    {
        public MightyDropDefinition[] DropDefinitions;
        public string[] BestGearDrops;
    }

    /// <summary>
    /// A DropManager that generates gacha drops.
    /// </summary>
    public class GachaDropManager : DropManager
    {
        //-------------------------------------------------------------------------
        /// <summary>
        /// Overridden GenerateDrops function. After rolling like a standard DropManager, 
        /// aggregate materials into one drop result.
        /// </summary>
        /// <param name="dropResults"> Passed on to the base DropManager. </param>
        public override void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            // The base roll runs first so the regroup step has the full set of rolled drops to
            // merge materials from.
            base.GenerateDrops(dropResults);
            // Without this step each material roll would stay a separate drop result instead of
            // one aggregated entry.
            RegroupMaterialDrops();
        }
    }
}
