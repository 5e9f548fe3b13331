/*
 * One entry in the banner picker: assigning BannerName loads that banner's texture from the guild
 * banner service into the entry's image, and a click passes the stored name back to Listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class GuildBannerListItem : MonoBehaviour
	{
		/*----------------------------------------------------------------------------------------*/
		public IBannerSelectionListener Listener { get; set; }

		/*----------------------------------------------------------------------------------------*/
		private string m_bannerName;
		
		/*----------------------------------------------------------------------------------------*/
		public string BannerName
		{
			get
			{
				return m_bannerName;
			}
			set
			{
				m_bannerName = value;
				Rendavio.Online.Guild.GuildService guildService = OnlineMainProcess.GuildService;
				// The texture is fetched each time the name is set; nothing is cached here.
				Texture banner = guildService.BannerService.GetImage(value);
				
				// The image is found by the child path Button/RawImage under this object, so the
				// prefab must keep that hierarchy.
				RawImage button = gameObject.transform.Find("Button/RawImage").GetComponent<RawImage>();
				button.texture = banner;
			}
		}
		
		/*----------------------------------------------------------------------------------------*/
		public void OnButtonClicked()
		{
			// Listener must be assigned before the button is clicked.
			Listener.OnBannerSelected(BannerName);
		}
	}
}
