/*
 * Edits a guild's settings through a form bound to the MightyGuild held in Guild. RefreshUI writes
 * the guild's values into the fields, and Apply copies the fields back into the guild.
 * OnDataChanged runs after a location or banner is picked from a popup: it notifies DataChanged,
 * applies the fields and refreshes. While enabled, the component listens to the guild's Changed
 * event. Revert swaps in a fresh guild that keeps only the id and moves that subscription with it.
 */
using System;
using Rendavio.Online.Guild;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public sealed class GuildSettings : GuildBaseMenu, IBannerSelectionListener, ILocationSelectionListener
    {
        public MightyGuild Guild { get; private set; }

        [SerializeField]
        private InputField m_guildNameInputField;

        [SerializeField]
        private RawImage m_bannerRawImage;

        [SerializeField]
        private InputField m_descriptionInputField;

        [SerializeField]
        private Dropdown m_typeDropdown;

        [SerializeField]
        private InputField m_mightyRequiredInputField;

        [SerializeField]
        private InputField m_levelRequiredInputField;

        [SerializeField]
        private InputField m_locationInputField;

        /// <summary>
        /// The dropdown options must follow this order, since the dropdown index and the status
        /// string are converted through this array in both directions.
        /// </summary>
        private string[] m_guildTypes = { "AutoAccepted", "Moderated", "Closed" };

        private GameObject m_canvas;

        public GuildSettings()
        {
            // The id starts at -1 until a caller, such as the settings menu, sets one.
            Guild = new MightyGuild() { GuildId = -1 };
        }

        public override void Awake()
        {
            base.Awake();
            m_canvas = GameObject.Find("/MenuUI");
        }

        public void Revert()
        {
            var id = Guild.GuildId;
            // The refresh handler moves to the new guild object.
            Guild.Changed -= ContentUpdated;
            Guild = new MightyGuild() { GuildId = id };
            // While disabled, no handler is attached, because OnEnable subscribes to whichever
            // guild is current.
            if (isActiveAndEnabled)
            {
                Guild.Changed += ContentUpdated;
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Subscribing to the current Guild object; Revert moves the handler to its new one.
            Guild.Changed += ContentUpdated;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            Guild.Changed -= ContentUpdated;
        }

        public bool AreAllFieldsValid
        {
            get
            {
                // Valid means only that the name and location texts are not empty.
                return (m_guildNameInputField.text != string.Empty) && (m_locationInputField.text != string.Empty);
            }
        }

        public System.Action DataChanged;

        public override void RefreshUI()
        {
            base.RefreshUI();
            m_bannerRawImage.texture = Guild.BannerImage;
            m_guildNameInputField.text = Guild.Name;
            m_descriptionInputField.text = Guild.Description;
            // A status missing from the array gives index -1.
            m_typeDropdown.value = Array.IndexOf(m_guildTypes, Guild.ApplicationStatus);
            m_mightyRequiredInputField.text = Convert.ToString(Guild.RequiredMighty);
            m_levelRequiredInputField.text = Convert.ToString(Guild.RequiredLevel);
            m_locationInputField.text = Guild.CountryFull;
        }

        public void OnDataChanged()
        {
            // Listeners run before Apply, so they see the guild before the form's field values are
            // copied into it.
            if (DataChanged != null)
            {
                DataChanged();
            }

            Apply();
            ContentUpdated();
        }

        public void Apply()
        {
            Guild.Name = m_guildNameInputField.text;
            Guild.Description = m_descriptionInputField.text;
            // The dropdown index must be 0 to 2 to index the array.
            Guild.ApplicationStatus = m_guildTypes[m_typeDropdown.value];
            // Empty or non-numeric text is no requirement, 0.
            int required;
            int.TryParse(m_mightyRequiredInputField.text, out required);
            Guild.RequiredMighty = required;
            int.TryParse(m_levelRequiredInputField.text, out required);
            Guild.RequiredLevel = required;
        }

        public void OnLocationButtonClicked()
        {
            GuildLocationPopup.Show(m_canvas, this);
        }

        public void OnLocationSelected(string code, string text)
        {
            // Only the code is stored; the location text shown comes from Guild.CountryFull on the
            // next refresh.
            Guild.CountryCode = code;
            OnDataChanged();
        }

        public void OnBannerButtonClicked()
        {
            GuildBannerPopup.Show(m_canvas, this);
        }

        public void OnBannerSelected(string banner)
        {
            Guild.Banner = banner;
            OnDataChanged();
        }
    }
}
