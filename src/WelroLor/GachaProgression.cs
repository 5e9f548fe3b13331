/*
 * Stores the last opening time per gacha type as DateTime.ToBinary values, in a four-slot array
 * indexed by the type's numeric value. Unset slots read back as DateTime.MinValue.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public class GachaProgression
    {
        private long[] SavedData = new long[4];

        public GachaProgression()
        {
        }

        public DateTime GetLastOpeningTime(GachaType type)
        {
            return DateTime.FromBinary(SavedData[(int)type]);
        }

        public void SaveData(GachaType type, DateTime time)
        {
            SavedData[(int)type] = time.ToBinary();
        }
    }
}
