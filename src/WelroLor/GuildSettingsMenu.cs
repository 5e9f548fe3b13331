/*
 * Hosts the settings form for the player's own guild and commits, cancels or disbands from it. On
 * enable it shows the form, resets the form's guild to the player's guild id and listens for that
 * guild's changes. OK applies the form and commits, then returns to the member list once the
 * commit completes on the main thread.
 */
using UnityEngine;

namespace WelroLor
{
    [RequireComponent(typeof(GuildDefaultPage))]
    public sealed class GuildSettingsMenu : GuildBaseMenu
    {
        [SerializeField]
        private GuildSettings m_guildSettings;

        private GameObject m_canvas;

        public override void OnEnable()
        {
            base.OnEnable();
            m_canvas = GameObject.Find("/MenuUI");
            // The form is activated before Revert, so Revert sees it enabled and re-subscribes its
            // own refresh to the new guild.
            m_guildSettings.gameObject.SetActive(true);
            m_guildSettings.Revert();
            m_guildSettings.Guild.GuildId = OnlineMainProcess.Instance.PlayerGuild.GuildId;
            m_guildSettings.Guild.Changed += ContentUpdated;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            m_guildSettings.Guild.Changed -= ContentUpdated;
        }

        public void OnOkButtonClicked()
        {
            m_guildSettings.Apply();
            var mergeAsync = m_guildSettings.Guild.Commit();
            // When Commit returns null the page stays open.
            if (mergeAsync != null)
            {
                mergeAsync.MainThreadThen += () =>
                {
                    var mainProcess = OnlineMainProcess.Instance;
                    mainProcess.ListMember(m_guildSettings.Guild.GuildId);
                };
            }
        }

        public void OnCancelButtonClick()
        {
            var mainProcess = OnlineMainProcess.Instance;
            // Cancel leaves without Apply or Commit, so edits in the form are not sent.
            mainProcess.ListMember(m_guildSettings.Guild.GuildId);
        }

        public void OnDismantleButtonClicked()
        {
            var guildService = OnlineMainProcess.GuildService;
            var mainProcess = OnlineMainProcess.Instance;

            // The disband request is made only from the popup's OK callback; Cancel has no action.
            GuildMessagePopup.Show(m_canvas, "Disband", "Are you sure you want to disband the guild?", GuildMessagePopup.Buttons.OKCancel,
            () =>
            {
                var async = guildService.Disband(m_guildSettings.Guild.GuildId);

                async.Then += () =>
                {
                };

                async.MainThreadThen += () =>
                {
                    mainProcess.ViewProfile(null);
                };
            },
            null);

        }
    }
}
