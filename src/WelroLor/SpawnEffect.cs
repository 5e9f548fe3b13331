/*
 * Serializable list of characters to spawn that builds a SpawnEffectLogic; each entry has a
 * prefab, a position relative to the spawning target and a cap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    [System.Serializable]
    public class SpawnData
    {
        public GameObject m_poolableCharacterPrefab;
        public Vector3 m_localPosition = Vector3.zero;
        /// <summary>
        /// 0 or less means no cap on living spawns.
        /// </summary>
        public int m_limit = 0;
    }

    [System.Serializable]
    public class SpawnEffect : ActionEffect
    {
        public List<SpawnData> m_spawnData = new List<SpawnData>();

        #region Constructors

        public SpawnEffect() :
            base()
        {
        }

        #endregion

        #region Overriden methods

        public override ActionEffectLogic CreateActionEffectLogic()
        {
            return new SpawnEffectLogic(this);
        }

        #endregion
    }
}
