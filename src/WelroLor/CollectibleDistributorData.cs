/*
 * Asset wrapper that holds a reference to one CollectibleDistributor.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class CollectibleDistributorData : MightyScriptableObject
    {
        [SerializeField]
        public CollectibleDistributor m_CollectibleDistributor = null;
    }
}
