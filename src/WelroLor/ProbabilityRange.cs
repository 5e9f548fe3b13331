/*
 * A serializable byte range that returns a random value in the range, either uniformly or from
 * per-value weights.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public struct ProbabilityRange
    {
        public byte Min, Max;

        public ProbabilityRange(byte min, byte max)
        {
            Min = min;
            Max = max;
        }

        public byte GetRandomValue(System.Random RNG = null)
        {
            if (null == RNG)
            {
                RNG = DropTools.DefaultRNG;
            }

            // System.Random.Next excludes its upper bound, so Max is never returned. Min 2 with
            // Max 5 gives 2, 3 or 4.
            return (byte)RNG.Next(Min, Max);
        }

        private static Dictionary<byte, float> RawWeightDictionary = new Dictionary<byte, float> ();
        private static List<KeyThresholdPair<byte>> NormalizedWeights = new List<KeyThresholdPair<byte>> ();

        /// <summary>
        /// Unlike the uniform version, this includes Max. The weights are indexed by the value
        /// itself, so rawWeights needs at least Max + 1 elements.
        /// </summary>
        public byte GetRandomValue(float[] rawWeights, System.Random RNG = null)
        {
            RawWeightDictionary.Clear ();
            for (byte i = Min; i <= Max; ++i) {
                RawWeightDictionary.Add (i, rawWeights[i]);
            }

            NormalizedWeights.Clear ();
            DropTools.CreateRandomTable (RawWeightDictionary, ref NormalizedWeights);
            return DropTools.GetFromRandomTable (NormalizedWeights, RNG);
        }
    }
}
