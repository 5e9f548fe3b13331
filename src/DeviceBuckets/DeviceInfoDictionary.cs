namespace DeviceBuckets
{
    /// <summary>
    /// Serializable concrete subclass so Unity can store the string-keyed map of device entries.
    /// </summary>
    [System.Serializable]
    public class DeviceInfoDictionary : SerializableDictionary<string, DeviceInfo>
    {
        public DeviceInfoDictionary()
        { }
    }
}
