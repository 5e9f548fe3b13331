/*
 * Drop manager for rift sessions. It hands the session's undistributed drops to a DropDistributor
 * and serves drop packs back out of it by source type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public sealed class RiftDropManager : GameDropManager
    {
        [Header("Rift drop settings")]
        [SerializeField]
        private DropDistributor m_dropDistributor;

        public DropDistributor DropDistributor
        {
            get
            {
                return m_dropDistributor;
            }
        }

        /// <summary>
        /// Does not call the base generation. It only prepares the session copy of the
        /// undistributed drops.
        /// </summary>
        public override void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            ResetSessionUndistributedDrops();
        }

        /// <summary>
        /// The distributor is initialized, counts its drop sources and takes this manager's RNG
        /// before it receives the session drops.
        /// </summary>
        public override void DistributeDrops()
        {
            m_dropDistributor.Initialize();
            m_dropDistributor.ComputeDropSourceCount();
            m_dropDistributor.RNG = RNG;
            m_dropDistributor.DistributeDrops(ref m_undistributedDropsSession);
        }

        public override DropsPack RetrieveDropsPack(GameplayElementType sourceType)
        {
            return m_dropDistributor.RetrieveDropsPack(sourceType);
        }

        /// <summary>
        /// After the base reset, the distributor is cleared and filled again from the session
        /// drops.
        /// </summary>
        public override void ResetDrops()
        {
            base.ResetDrops();

            this.DropDistributor.Reset();
            DistributeDrops();
        }
    }
}
