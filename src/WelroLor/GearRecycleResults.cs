/*
 * Collects the soft currency and per-type, per-element material counts produced by recycling gear,
 * then pays them into a MightyResourcesPack. Drops come in through AddDrop, which sends material
 * drops to a two-dimensional counter indexed by MaterialType and MaterialElement, and
 * soft-currency drops to a single total. RewardResourcesPack later adds both into a player's pack,
 * and Clear resets the object for reuse. The array sizes come from the last value of each enum, so
 * both enums must run contiguously from zero.
 */
using System;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Accumulates the soft currency and materials gained by recycling gears
    /// </summary>
    public class GearRecycleResults
    {
        private uint m_softCurrency = 0;
        /// <summary>
        /// Each instance clones the shared all-zero template, so counts added here never touch the
        /// template or other instances.
        /// </summary>
        private uint[,] m_materials = (uint[,])s_emptyMaterialsArray.Clone();

        /// <summary>
        /// These two counts must stay declared above s_emptyMaterialsArray: static initializers run
        /// in text order, and the array would otherwise be sized from zeros.
        /// </summary>
        private static int MaterialTypeCount = (int)MaterialType.E_2 + 1;
        private static int MaterialElementCount = (int)MaterialElement.Nature + 1;

        private static uint[,] s_emptyMaterialsArray = new uint[MaterialTypeCount, MaterialElementCount];

        public uint SoftCurrency
        {
            get
            {
                return m_softCurrency;
            }
        }

        public void Clear()
        {
            m_softCurrency = 0;
            // Clones again instead of reusing the template, so the template itself stays all zero.
            m_materials = (uint[,])s_emptyMaterialsArray.Clone();
        }

        public void AddSoftCurrency(uint count)
        {
            m_softCurrency += count;
        }

        public void AddMaterial(MaterialType type, MaterialElement element, uint count)
        {
            m_materials[(int)type, (int)element] += count;
        }

        /// <summary>
        /// The stored uint is widened to ulong on return.
        /// </summary>
        public ulong GetMaterialCount(MaterialType type, MaterialElement element)
        {
            return m_materials[(int)type, (int)element];
        }

        public void RewardResourcesPack(MightyResourcesPack resources)
        {
            // A zero total adds no currency entry at all.
            if (0 < SoftCurrency)
            {
                resources.AddCurrency(MightyCurrencyType.Soft, SoftCurrency);
            }
            
            // Walks every index from zero to the count minus one on both axes, matching the
            // array's dimensions, and adds each cell into the pack's own material grid.
            for (MaterialType materialType = 0; materialType < (MaterialType)MaterialTypeCount; ++materialType)
            {
                for (MaterialElement materialElement = 0; materialElement < (MaterialElement)MaterialElementCount; ++materialElement)
                {
                    resources.Materials[(int)materialType, (int)materialElement] += m_materials[(int)materialType, (int)materialElement];
                }
            }
        }

        /// <summary>
        /// Reward from a drop of any dropType found in the DropTables
        /// </summary>
        public void AddDrop(Drop drop)
        {
            // Example: a Material drop of 3 adds 3 to its type and element cell, and a Soft coins
            // drop of 50 adds 50 to the total. Any other currency or drop type throws and adds
            // nothing.
            DropType dropType = drop.GetDropType();
            switch (dropType)
            {
                case DropType.Material:
                    {
                        MaterialDrop materialDrop = drop as MaterialDrop;
                        AddMaterial(materialDrop.MaterialType, materialDrop.MaterialElement, materialDrop.Quantity);
                    }
                    break;

                case DropType.Coins:
                    {
                        CurrencyDrop currencyDrop = drop as CurrencyDrop;
                        if (currencyDrop.CurrencyType != MightyCurrencyType.Soft)
                        {
                            throw new Exception("CurrencyType " + currencyDrop.CurrencyType + " is not a valid CurrencyType for GearRecycleResults");
                        }

                        AddSoftCurrency(currencyDrop.Quantity);
                    }
                    break;

                default:
                    throw new Exception("DropType " + dropType + " is not a valid dropType for GearRecycleResults");
            }
        }

        /// <summary>
        /// Stops at the first non-zero cell. Soft currency is not counted, so a result holding only
        /// currency returns false.
        /// </summary>
        public bool ContainsAnyMaterial()
        {
            for (MaterialType materialType = 0; materialType < (MaterialType)MaterialTypeCount; ++materialType)
            {
                for (MaterialElement materialElement = 0; materialElement < (MaterialElement)MaterialElementCount; ++materialElement)
                {
                    if (0 < m_materials[(int)materialType, (int)materialElement])
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
