/*
 * Holds the settings for one object pool: the object to pool, the starting pool size and what to
 * do when the pool runs out. GetPrefab falls back to the current level's preset when no prefab is
 * assigned.
 */
namespace Rendavio
{
	using UnityEngine;
	using WelroLor;
	public class MightyPoolData : MightyScriptableObject
	{
		public static string POOL_DATA_PATH = "Data/PoolData/";

		public UnityEngine.GameObject m_prefab;
		public WelroLor.PresetObject m_presetObject;
		public Rendavio.PoolEmptyStrategy m_poolEmptyStrategy;
		public int	m_poolSize = 2;

		public GameObject GetPrefab()
		{
			// With m_prefab unset, the object comes from the current level's preset, looked up by
			// m_presetObject's alias and index.
			return m_prefab != null ? m_prefab : SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel.Preset.GetPrefab(m_presetObject.Alias, m_presetObject.Index, true);
		}
	}
}
