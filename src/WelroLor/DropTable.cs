using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Base of the drop table assets: draws drops into the lists keyed by (int)DropType.
    /// </summary>
    public abstract class DropTable : ScriptableObject
    {
        /// <summary>
        /// Draws amount times and adds the drops to pickedProbabilities; nested tables are looked up
        /// through the drop manager, whose RNG is used. dropResults, when given, counts the picks.
        /// </summary>
        public abstract void GenerateDrops(Dictionary<int, List<Drop>> pickedProbabilities, uint amount, DropManager dropManager, Dictionary<string, Dictionary<DropDescription, int>> dropResults = null);
    }
}
