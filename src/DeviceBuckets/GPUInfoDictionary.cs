namespace DeviceBuckets
{
    /// <summary>
    /// Serializable concrete subclass so Unity can store the string-keyed map of GPU entries.
    /// </summary>
    [System.Serializable]
    public class GPUInfoDictionary : SerializableDictionary<string, GPUInfo>
    {
        public GPUInfoDictionary()
        { }
    }
}
