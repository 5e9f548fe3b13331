/*
 * Drives the guild creation form: it shows the creation cost and enables OK only when the service
 * allows creation and all GuildSettings fields are valid. Pressing OK submits the settings as a
 * new guild. Settings changes only mark the form dirty, and Update performs at most one refresh
 * per frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rendavio.Online.Guild;

namespace WelroLor
{
	public sealed class GuildCreateMenu : MonoBehaviour
    {
		private bool m_dirty;

        [SerializeField]
        private Text m_guildCostText;	// guild cost

		[SerializeField]
		private Text m_warningText;		// for a warning message (e.g not enough junk)

        [SerializeField]
        private Button m_okButton;

		[SerializeField]
		private GuildSettings m_guildSettings;
		
		private void Awake()
		{
			m_guildSettings.DataChanged += () =>
			{
				m_dirty = true;
			};
			// Starts dirty, so the first Update fills in the cost and the button state.
			m_dirty = true;
		}

		private void Update()
		{
			if(m_dirty)
			{
				m_dirty = false;
				RefreshContent();
			}
		}

		private void RefreshContent()
		{
			m_warningText.text = string.Empty;

            var guildService = OnlineMainProcess.GuildService;
            m_guildCostText.text = Convert.ToString(guildService.GuildCreationCostSoftCurrency);
            m_okButton.interactable = guildService.CanCreate() && m_guildSettings.AreAllFieldsValid;
		}

		public void OnSearchButtonClicked()
        {
            var processor = OnlineMainProcess.Instance;
			processor.SearchGuild();
        }

        public void OnOkButtonClicked()
        {
            // Disabled while the request runs so it is not submitted twice; the failure handler
            // re-enables it.
            m_okButton.interactable = false;

            var processor = OnlineMainProcess.Instance;
			// Settings are applied to the guild object before Create sends it.
			m_guildSettings.Apply();
			var req = m_guildSettings.Guild.Create();
            req.Then += () =>
            {
                // success 
                processor.ViewProfile(null);
            };

            req.MainThreadExcept += () =>
            {
                // A failure carrying a CreateResult shows its code and message on two lines; any
                // other failure shows a generic text.
                var info = req.FailedValue as CreateResult;
                if(info != null) 
                {
                    m_warningText.text = info.ErrorCode + "\n" + info.ErrorMessage;
                }
                else
                {
                    m_warningText.text = "An error as occured.";
                }

                m_okButton.interactable = true;
            };
        }
	}
}
