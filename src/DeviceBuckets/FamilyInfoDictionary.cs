namespace DeviceBuckets
{
    /// <summary>
    /// Serializable concrete subclass so Unity can store the string-keyed map of family entries.
    /// </summary>
    [System.Serializable]
    public class FamilyInfoDictionary : SerializableDictionary<string, FamilyInfo>
    {
        public FamilyInfoDictionary()
        { }
    }
}
