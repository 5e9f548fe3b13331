/*
 * Shows and hides a popup through its CanvasGroup, setting alpha and raycast blocking instead of
 * deactivating the object, and forwards its menu action to a delegate the caller supplies. Awake
 * hides it, so it starts invisible and ignores clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	[RequireComponent (typeof(CanvasGroup))]
	public sealed class MenuMetascoreWarningPopup : MonoBehaviourExtended
	{
		[HeaderAttribute("UI Elements")]
		[SerializeField] private Button m_closeButton = null;
		[SerializeField] private Button m_goToMenuButton = null;
		[SerializeField] private Text m_goToMenuButtonLabel = null;
		[SerializeField] private Button m_continueButton = null;
		[SerializeField] private Text m_continueButtonLabel = null;
		[SerializeField] private Text m_content = null;

		private CanvasGroup m_canvasGroup = null;
		private GoToNextMenuDelegate m_goToNextMenuDelegate = null;
		public Button GoToMenuButton { get { return m_goToMenuButton; } }

		private void Awake()
		{
			m_canvasGroup = GetComponent<CanvasGroup>();
			Hide();
		}

		public void Show()
		{
			m_canvasGroup.alpha = 1.0f;
			m_canvasGroup.blocksRaycasts = true;
		}

		public void Hide()
		{
			m_canvasGroup.alpha = 0.0f;
			m_canvasGroup.blocksRaycasts = false;
		}

		public void SetGoToMenuButtonCallback(GoToNextMenuDelegate goToNextMenuDelegate)
		{
			// Passing null clears the delegate, which makes GoToNextMenu do nothing.
			m_goToNextMenuDelegate = goToNextMenuDelegate;
		}
		
		public void GoToNextMenu()
		{
			// Nothing happens until SetGoToMenuButtonCallback has supplied a delegate.
			if (m_goToNextMenuDelegate != null)
			{
				m_goToNextMenuDelegate();
			}
		}
	}
}
