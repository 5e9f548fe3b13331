using System;

namespace WelroLor
{
    /// <summary>
    /// Entry of a cumulative random table (DropTools): Key is picked when a uniform value in [0, 1[
    /// falls below Threshold and above the previous entry's threshold.
    /// </summary>
    [Serializable]
    public class KeyThresholdPair<T>
    {
        public T Key;
        public float Threshold;

        public KeyThresholdPair(T key, float threshold)
        {
            Key = key;
            Threshold = threshold;
        }
    }
}
