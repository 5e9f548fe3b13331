/*
 * Builds one stat row per entry of m_displayedStats from a prefab and refreshes the rows when the
 * menu system reports new player stats. Awake destroys any existing children and instantiates rows
 * in array order, so row i shows stat i. OnEnable subscribes and refreshes at once, and OnDisable
 * unsubscribes.
 */
using UnityEngine;

namespace WelroLor
{
	public class MenuPlayerStatsLayout : MonoBehaviour
	{
		[SerializeField] private GameObject m_gearStatisticPrefab = null;
		[SerializeField] private GameStats[] m_displayedStats = null;

		private GearStatisticUI[] m_gearStatisticElements = null;
		private System.Action<StatsComponent> m_onPlayerStatsUpdated;

		public MenuPlayerStatsLayout()
		{
			// Creating the delegate once lets OnDisable remove the same instance that OnEnable
			// added.
			m_onPlayerStatsUpdated = new System.Action<StatsComponent>(OnPlayerStatsUpdated);
		}

		private void Awake()
		{
			Initialize();
		}

		private void Initialize()
		{
			TransformHelper.DestroyChildren(transform);
			m_gearStatisticElements = new GearStatisticUI[m_displayedStats.Length];

			for (int i = 0; i < m_displayedStats.Length; ++i)
			{
				GameStats stat = m_displayedStats[i];

				// Passing false keeps the prefab's local position and scale under this transform.
				GameObject statObject = GameObject.Instantiate(m_gearStatisticPrefab, transform, false) as GameObject;
				GearStatisticUI gearStatUI = statObject.GetComponent<GearStatisticUI>();
				m_gearStatisticElements[i] = gearStatUI;
			}
		}

		public void OnEnable()
		{
			if (MightyMenuSystem.IsCreated())
			{
				MightyMenuSystem.Instance.PlayerStatsListeners.Add(m_onPlayerStatsUpdated);
				OnPlayerStatsUpdated(MightyMenuSystem.Instance.PlayerStats);
			}
		}

		public void OnDisable()
		{
			if (MightyMenuSystem.IsCreated())
			{
				MightyMenuSystem.Instance.PlayerStatsListeners.Remove(m_onPlayerStatsUpdated);
			}
		}

		private void OnPlayerStatsUpdated(StatsComponent stats)
		{
			// Assumes the prefab carries a GearStatisticUI, since each row's component is used
			// here without a null check.
			for (int i = 0; i < m_displayedStats.Length; ++i)
			{
				GearStatisticUI gear = m_gearStatisticElements[i];
				gear.RefreshFromStatsComponent(m_displayedStats[i], stats);
			}
		}
	}
}
