/*
 * Fills the dungeon intro screen: the name label, plus floor markers found among its children, of
 * which only the indexed one is flagged.
 */
using Rendavio;
using MightyAttributes;
using UnityEngine.UI;
using UnityEngine;

namespace WelroLor
{
	public class DungeonIntroGUI : MonoBehaviourExtended
	{
		[SerializeField]
		private Text m_dungeonName;
        private FloorComponent[] m_floors = new FloorComponent[3];

		void Awake()
		{
			m_floors = GetComponentsInChildren<FloorComponent>();
		}

		public void SetDungeonName(string name)
		{
			m_dungeonName.text = name;
		}

		public void SetDungeonFloor(int floorIndex)
		{
			// Needs at least three FloorComponent children; an index outside 0 to 2 flags none.
			for (int i = 0; i < 3; ++i )
			{
                m_floors[i].SetDungeonInfo(floorIndex == i);
			}
		}
	}
}
