/*
 * Holds the UI text references, a button and the profile id for one row of a player list.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor {
	public class GuildProfileListItem : MonoBehaviour {
		public Text IndexText;
		public Text PlayerNameText;
		public Text PlayerRoleText;
		public Text PlayerLevelText;
		public Text PlayerApText;

		public Button Button;

		public string   ProfileId { get; set; } 

	}
}
