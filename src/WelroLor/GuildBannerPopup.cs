/*
 * A banner picker popup that builds its whole list once in Awake and relays the picked banner name
 * to whoever opened it. Show fetches the popup page from the guild menu, stores the caller as
 * Listener and activates it. Each list item reports back to this popup, which forwards the name
 * and then closes; Cancel closes without notifying anyone.
 */
using UnityEngine;

namespace WelroLor
{
	[RequireComponent(typeof(GuildDefaultPage))]
	public sealed class GuildBannerPopup : MonoBehaviour, IBannerSelectionListener
	{
		/*----------------------------------------------------------------------------------------*/
		[SerializeField] private GameObject m_scrollViewContent;
		[SerializeField] private GameObject m_menuItem;

		/*----------------------------------------------------------------------------------------*/
		public IBannerSelectionListener Listener { get; set; }

		/*----------------------------------------------------------------------------------------*/
		void Awake()
		{
			// Creates 100 entries, indices 0 to 99, each named with a three-digit zero-padded
			// index, so index 7 gives guild_icon007.
			for (int i = 0; i <= 99; ++i)
			{
				// This local variable hides the component's own gameObject property; inside the
				// loop it is the new item.
				GameObject gameObject = Instantiate(m_menuItem, Vector3.zero, Quaternion.identity);
				var listItem = gameObject.GetComponent<GuildBannerListItem>();
				listItem.BannerName = "guild_icon" + string.Format("{0:000}", i);
				// Items report to this popup rather than to the outside listener, so the listener
				// can change between Show calls without rebuilding the list.
				listItem.Listener = this;
				// Parented with worldPositionStays false and scale reset, so items sit in the
				// scroll content's local space.
				gameObject.transform.SetParent(m_scrollViewContent.transform, false);
				gameObject.transform.localScale = Vector3.one;
				gameObject.SetActive(true);
			}
		}

		/*----------------------------------------------------------------------------------------*/
		public void OnBannerSelected(string bannerName)
		{
			Listener.OnBannerSelected(bannerName);
			// The listener is notified before the popup closes.
			gameObject.SetActive(false);
		}

		/*----------------------------------------------------------------------------------------*/
		public void OnCancelClicked()
		{
			gameObject.SetActive(false);
		}

		/*----------------------------------------------------------------------------------------*/
		public static void Show(GameObject parent, IBannerSelectionListener listener)
		{
			GameObject popupObject = MightyMenuSystem.Instance.GuildMenu.GetPage<GuildBannerPopup>();
			var popup = popupObject.GetComponent<GuildBannerPopup>();
			// The listener is replaced on each Show, so only the latest caller hears the
			// selection.
			popup.Listener = listener;
			popupObject.SetActive(true);
		}
	}
}
