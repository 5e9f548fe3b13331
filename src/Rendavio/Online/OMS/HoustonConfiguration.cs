/*
 * Serializable set of string settings returned by the config server; OnlineMobileService reads
 * several of them as endpoint URLs.
 */
namespace Rendavio.Online.OMS
{
	[System.Serializable]
	public class HoustonConfiguration
	{
		public string			ads_config = string.Empty;
		public string			amazon_receipt_validation = string.Empty;
		public string			apple_receipt_validation = string.Empty;
		/// <summary>
		/// Read by CheckDLC as the URL of the downloadable-content check request.
		/// </summary>
		public string			dlc_check = string.Empty;
		public string			dynamic_download = string.Empty;
		public string			flurry_reward_check = string.Empty;
		/// <summary>
		/// Used as the POST URL for every game session and bucket request.
		/// </summary>
		public string			game_session = string.Empty;
		/// <summary>
		/// ValidateIAPPurchase posts receipts to this URL, whatever the store.
		/// </summary>
		public string			google_receipt_validation = string.Empty;
		public string			houston_leaderboard = string.Empty;
		public string			ingame_dynamic_store = string.Empty;
		public string			ingame_dynamic_store_refresh_rat = string.Empty;
		public string			microsoft_receipt_validation = string.Empty;
		public string			msdk_ingame_dynamic_store = string.Empty;
		public string			tapjoy_reward_check = string.Empty;
		public string			trialpay_reward_check = string.Empty;
		/// <summary>
		/// URL for device registration, federated profile data and message box requests.
		/// </summary>
		public string			user_profile = string.Empty;
        public string use_magnet_1_0 = string.Empty;
        public string use_magnet_2_0 = string.Empty;
        public string show_blood = string.Empty;
		public string environment = string.Empty;
	}
}
