using System;
using System.Collections.Generic;

namespace WelroLor
{
    /// <summary>
    /// Drop helpers: weighted random tables and the splitting of a currency amount into drops.
    /// </summary>
    public static class DropTools
    {
        private static Random s_defaultRNG = null;

        /// <summary>
        /// RNG used when a caller has none of its own.
        /// </summary>
        public static Random DefaultRNG
        {
            get
            {
                if (s_defaultRNG == null)
                {
                    s_defaultRNG = new Random();
                }
                return s_defaultRNG;
            }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Turns weights into a cumulative table with thresholds in ]0, 1], the last being 1.
        /// Entries with a weight of 0 or less are left out; no positive weight gives an empty table.
        /// Example: {A: 1, B: 3} gives [A: 0.25, B: 1].
        /// </summary>
        public static void CreateRandomTable<T>(Dictionary<T, float> weights, ref List<KeyThresholdPair<T>> normalizedWeights)
        {
            if (normalizedWeights == null)
            {
                normalizedWeights = new List<KeyThresholdPair<T>>();
            }
            normalizedWeights.Clear();

            float total = 0.0f;
            foreach (KeyValuePair<T, float> weight in weights)
            {
                if (weight.Value > 0.0f)
                {
                    total += weight.Value;
                }
            }

            if (total <= 0.0f)
            {
                return;
            }

            float cumulated = 0.0f;
            foreach (KeyValuePair<T, float> weight in weights)
            {
                if (weight.Value <= 0.0f)
                {
                    continue;
                }

                cumulated += weight.Value;
                normalizedWeights.Add(new KeyThresholdPair<T>(weight.Key, cumulated / total));
            }

            // Rounding must not leave a gap below 1.
            normalizedWeights[normalizedWeights.Count - 1].Threshold = 1.0f;
        }

        /// <summary>
        /// Draws a key from a table made by CreateRandomTable (default(T) for an empty table). A
        /// null rng uses DefaultRNG.
        /// </summary>
        public static T GetFromRandomTable<T>(List<KeyThresholdPair<T>> normalizedWeights, Random rng)
        {
            if (normalizedWeights == null || normalizedWeights.Count == 0)
            {
                return default(T);
            }

            if (rng == null)
            {
                rng = DefaultRNG;
            }

            double pick = rng.NextDouble();
            for (int i = 0; i < normalizedWeights.Count; ++i)
            {
                if (pick < normalizedWeights[i].Threshold)
                {
                    return normalizedWeights[i].Key;
                }
            }

            return normalizedWeights[normalizedWeights.Count - 1].Key;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Splits a soft currency amount into coin drops appended to drops: rarePercentage percent
        /// of the amount in Rare piles of rareSize coins, uncommonPercentage percent in Uncommon
        /// piles of uncommonSize, the rest in Common piles of commonSize (the last Common pile takes
        /// the remainder). The total is kept exactly; the piles are shuffled with rng.
        /// Example: 1000 coins, sizes 5/20/40, 21% and 11%: 5 Rare piles of 40, 5 Uncommon of 20,
        /// 140 Common of 5.
        /// </summary>
        public static void GenerateDroppedCurrencyList(ref List<Drop> drops, uint amount, int commonSize, int uncommonSize, int rareSize, uint rarePercentage, uint uncommonPercentage, Random rng)
        {
            if (drops == null)
            {
                drops = new List<Drop>();
            }

            if (amount == 0)
            {
                return;
            }

            if (rng == null)
            {
                rng = DefaultRNG;
            }

            List<Drop> piles = new List<Drop>();
            uint remaining = amount;

            remaining -= AddPiles(piles, (uint)((ulong)amount * Math.Min(rarePercentage, 100u) / 100u), rareSize, DropRarity.Rare);
            uint uncommonBudget = Math.Min(remaining, (uint)((ulong)amount * Math.Min(uncommonPercentage, 100u) / 100u));
            remaining -= AddPiles(piles, uncommonBudget, uncommonSize, DropRarity.Uncommon);

            if (remaining > 0)
            {
                uint pileSize = (uint)Math.Max(1, commonSize);
                uint commonCount = Math.Max(1u, remaining / pileSize);
                for (uint i = 0; i < commonCount; ++i)
                {
                    uint quantity = (i == commonCount - 1) ? remaining - pileSize * (commonCount - 1) : pileSize;
                    piles.Add(new CurrencyDrop(quantity, MightyCurrencyType.Soft, DropRarity.Common));
                }
            }

            // Fisher-Yates, so the rare piles are not all handed out first.
            for (int i = piles.Count - 1; i > 0; --i)
            {
                int j = rng.Next(0, i + 1);
                Drop swap = piles[i];
                piles[i] = piles[j];
                piles[j] = swap;
            }

            drops.AddRange(piles);
        }

        /// <summary>
        /// Splits amount into count parts appended to amounts, each part at least 1 when the amount
        /// allows, the shares varying by up to variation percent around the mean; the parts add up
        /// to amount exactly. Example: 100 in 4 parts with 20% variation gives parts from about 20
        /// to 30, e.g. 27, 22, 25, 26.
        /// </summary>
        public static void GenerateDroppedCurrencyList(ref List<uint> amounts, uint amount, int count, float variation, Random rng)
        {
            if (amounts == null)
            {
                amounts = new List<uint>(Math.Max(0, count));
            }

            if (count <= 0)
            {
                return;
            }

            if (rng == null)
            {
                rng = DefaultRNG;
            }

            uint minimum = amount >= (uint)count ? 1u : 0u;
            uint remaining = amount - minimum * (uint)count;
            float mean = (float)remaining / count;
            float spread = Math.Max(0.0f, variation) / 100.0f;

            for (int i = 0; i < count; ++i)
            {
                uint extra;
                if (i == count - 1)
                {
                    extra = remaining;
                }
                else
                {
                    float factor = 1.0f + spread * (float)(rng.NextDouble() * 2.0 - 1.0);
                    extra = (uint)Math.Max(0.0, Math.Round(mean * factor));
                    extra = Math.Min(extra, remaining);
                }

                remaining -= extra;
                amounts.Add(minimum + extra);
            }
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Adds budget / size piles of size coins; returns the coins used.
        /// </summary>
        private static uint AddPiles(List<Drop> piles, uint budget, int size, DropRarity rarity)
        {
            if (size <= 0)
            {
                return 0;
            }

            uint pileSize = (uint)size;
            uint count = budget / pileSize;
            for (uint i = 0; i < count; ++i)
            {
                piles.Add(new CurrencyDrop(pileSize, MightyCurrencyType.Soft, rarity));
            }
            return count * pileSize;
        }
    }
}
