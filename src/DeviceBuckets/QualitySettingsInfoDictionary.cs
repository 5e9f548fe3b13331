/*
 * Serializable map from an integer ID to a quality setting, used by the bucket database.
 */
using UnityEngine;

namespace DeviceBuckets
{
    [System.Serializable]
    class QualitySettingsInfoDictionary : SerializableDictionary<int, QualitySettingInfo>
    {
        public QualitySettingsInfoDictionary()
        { }
    }
}
