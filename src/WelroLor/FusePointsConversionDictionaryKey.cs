using System;

namespace WelroLor
{
    /// <summary>
    /// Key of FusePointsConversionDictionary: the three levels of a gear. Two keys are equal when
    /// all three levels are.
    /// </summary>
    public struct FusePointsConversionDictionaryKey : IEquatable<FusePointsConversionDictionaryKey>
    {
        public byte AffixLevel;
        public byte RankLevel;
        public byte RankLevelMax;

        public bool Equals(FusePointsConversionDictionaryKey other)
        {
            return AffixLevel == other.AffixLevel && RankLevel == other.RankLevel && RankLevelMax == other.RankLevelMax;
        }

        public override bool Equals(object obj)
        {
            return obj is FusePointsConversionDictionaryKey && Equals((FusePointsConversionDictionaryKey)obj);
        }

        public override int GetHashCode()
        {
            return (AffixLevel << 16) | (RankLevel << 8) | RankLevelMax;
        }
    }
}
