/*
 * Shows and hides a tutorial introduction panel through its CanvasGroup: showing only raises the
 * alpha, input is enabled separately, and hiding turns both off.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;


namespace WelroLor
{
	[RequireComponent ( typeof( CanvasGroup ) )]
	public sealed class TutorialIntroductionUI : MonoBehaviourExtended {


        [System.NonSerialized]
		private CanvasGroup m_CanvasGroup;

		[System.NonSerialized]
		private Button m_ButtonReady;


		void Awake ()
		{
			m_CanvasGroup = GetComponent<CanvasGroup> ();

			// Searches inactive children too, so the button is found while hidden.
			m_ButtonReady = GetComponentInChildren<Button> (true);
		}

        public void ShowIntroduction()
        {
            m_CanvasGroup.alpha = 1;
        }

        public void EnableIntroduction()
        {
            m_CanvasGroup.blocksRaycasts = true;
        }

        public void HideIntroduction()
        {
            m_CanvasGroup.blocksRaycasts = false;
            m_CanvasGroup.alpha = 0;
        }

        
	}
}
