using System.Collections.Generic;

namespace DeviceBuckets
{
    /// <summary>
    /// One device bucket: the device families and GPUs it covers and the quality setting they get.
    /// QualitySettingID is a key of the database's quality settings; the GPU list holds keys of its
    /// GPU dictionary.
    /// </summary>
    [System.Serializable]
    public class BucketInfo
    {
        public string BucketName = null;
        public int QualitySettingID = 0;
        public List<string> DeviceFamilyNameList = new List<string>();
        public List<string> GPUNameList = new List<string>();

        /// <summary>
        /// Never null: a bucket without GPUs gives an empty list.
        /// </summary>
        public List<string> GetGPUList()
        {
            if (GPUNameList == null)
            {
                GPUNameList = new List<string>();
            }
            return GPUNameList;
        }
    }
}
