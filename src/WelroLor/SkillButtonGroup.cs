/*
 * Creates three skill buttons from a prefab on wake, placing each under its own layout area.
 * ManualUpdate is forwarded to all of them each tick.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	public sealed class SkillButtonGroup : MonoBehaviourExtended
	{
		private const int SKILL_BUTTON_COUNT = 3;
		
		private SkillButton[] m_skillButtons = new SkillButton[SKILL_BUTTON_COUNT];

		public SkillButton[] SkillButtons
		{
			get { return m_skillButtons; }
		}
		
		[SerializeField, Header("UI Prefabs")]
		private GameObject m_skillButtonPrefab;
		
		[Header("UI Elements"), SerializeField]
		private RectTransform[] m_skillButtonAreas = new RectTransform[SKILL_BUTTON_COUNT];

		void Awake()
		{
			for (int i = 0; i < m_skillButtons.Length; ++i)
			{
				GameObject createdSkillButton = GameObject.Instantiate(m_skillButtonPrefab) as GameObject;
				// Passing false keeps the prefab's local layout relative to its area. The areas
				// array must hold at least three entries, and the prefab must carry a SkillButton.
				createdSkillButton.transform.SetParent(m_skillButtonAreas[i], false);
				m_skillButtons[i] = createdSkillButton.GetComponent<SkillButton>();
			}
		}

		public override void ManualUpdate()
		{
			for (int i = 0; i < m_skillButtons.Length; ++i)
			{
				m_skillButtons[i].ManualUpdate();
			}
		}
	}
}
