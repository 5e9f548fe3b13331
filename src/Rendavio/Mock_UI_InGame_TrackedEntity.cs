using UnityEngine;

using UnityEngine.UI;
using Rendavio;

namespace Rendavio
{
	/// <summary>
	/// Mock HUD source that steps sample HP, XP, coin and skill values along their timelines.
	/// </summary>
	public class Mock_UI_InGame_TrackedEntity : MonoBehaviourExtended {

		public Mock_UI_InGame_TrackedValue m_Hp = new Mock_UI_InGame_TrackedValue();
		public Mock_UI_InGame_TrackedValue m_Xp = new Mock_UI_InGame_TrackedValue();
		public Mock_UI_InGame_TrackedValue m_Coins = new Mock_UI_InGame_TrackedValue();
		public Mock_UI_InGame_TrackedValue m_Skill1 = new Mock_UI_InGame_TrackedValue();
		public Mock_UI_InGame_TrackedValue m_Skill2 = new Mock_UI_InGame_TrackedValue();
		public Mock_UI_InGame_TrackedValue m_Skill3 = new Mock_UI_InGame_TrackedValue();

		// Use this for initialization
		void Start () {
			// HP goes from full to empty while the skills fill up; XP and coins keep the default
			// value table.
			m_Hp.m_Values = new float[] { 1, 0.9f, 0.6f, 0.5f, 0.2f, 0 };
			m_Skill1.m_Values = new float[] { 0, 0.1f, 0.15f, 0.6f, 1f, 1.0f };
			m_Skill2.m_Values = new float[] { 0, 0.1f, 0.15f, 0.6f, 1f, 1.0f };
			m_Skill3.m_Values = new float[] { 0, 0.1f, 0.15f, 0.6f, 1f, 1.0f };
		}
		
		// Update is called once per frame
		void Update () {
			m_Hp.Update();
			m_Xp.Update();
			m_Coins.Update();
			m_Skill1.Update();
			m_Skill2.Update();
			m_Skill3.Update();
		}
	}

}
