/*
 * Offers a player two choices, searching for a guild or creating one, each handed to
 * OnlineMainProcess.
 */
using UnityEngine;

using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;

using UnityEngine.UI;

namespace WelroLor
{
	public sealed class GuildJoinMenu : MonoBehaviour
    {
        public void OnSearchButtonClicked()
        {
            OnlineMainProcess.Instance.SearchGuild();
        }
        
        public void OnCreateButtonClicked()
        {
            OnlineMainProcess.Instance.Create();
        }
    }
}
