/*
 * Controls a shop error popup. Initialize caches the title, body and close button components and
 * wires the button to close through the menu history. Callers set the texts through the properties
 * and open the popup with an optional close callback. ClosePopup runs that callback once after
 * deactivating the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace WelroLor
{
	public class ShopErrorPopup: MonoBehaviour
	{
		#region VARIABLES

        public System.Action CloseCallback;

		[SerializeField]
		GameObject m_title;
		private Text m_titleText;

		[SerializeField]
		GameObject m_body;
		private Text m_bodyText;

        [SerializeField]
        GameObject m_closeButton;
		private Text m_closeButtonText;
		private Button m_closeButtonButton;

        #endregion

        #region PROPERTIES

        public GameObject Popup
		{
			get{ return gameObject; }
		}

		public Text TitleText
		{
			get{ return m_titleText; }
		}

		public Text BodyText
		{
			get{ return m_bodyText; }
		}

		public Text ButtonText
		{
			get{ return m_closeButtonText; }
		}

		public Button Button
		{
			get{ return m_closeButtonButton; }
		}

		#endregion

		#region MonoBehaviour

		// Use this for initialization
		public void Initialize ()
		{
			// Must run before the properties return components or the button can close the popup;
			// listeners are cleared first so repeated calls leave one handler.
			m_titleText = m_title.GetComponent<Text>();
			m_bodyText = m_body.GetComponent<Text>();
			m_closeButtonButton = m_closeButton.GetComponent<Button>();
			m_closeButtonText = m_closeButton.GetComponentInChildren<Text>();

			Button.onClick.RemoveAllListeners();
			Button.onClick.AddListener(() => {
				AskClosePopup();
			});
		}

		#endregion

        #region HISTORY (NAVIGATION)

        public void AskOpenPopup(System.Action onClose = null)
		{
            // The callback is replaced even when the popup is already open, so the latest caller's
            // callback is the one that runs. History is pushed only when the popup goes from
            // inactive to active.
            CloseCallback = onClose;
            if(!gameObject.activeSelf)
			{
				OpenPopup ();
                MightyMenuSystem menuSystem = Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                menuSystem.HistoryPush (1, ClosePopup);
            }
        }

        public void OpenPopup()
        {
            gameObject.SetActive(true);
        }

		public void AskClosePopup()
		{
			if (gameObject.activeSelf)
			{
                MightyMenuSystem menuSystem = Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance;
                menuSystem.HistoryPop ();
			}
		}

		public void ClosePopup()
		{
			gameObject.SetActive (false);

            if(CloseCallback != null)
            {
                CloseCallback();
                // Cleared after running, so a later close without a new callback does not call it
                // again.
                CloseCallback = null;
            }
        }

		#endregion
	} //class ShopErrorPopup
}
