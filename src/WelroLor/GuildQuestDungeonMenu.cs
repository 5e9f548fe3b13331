/*
 * Builds a form of seven rows, each a dropdown and a number field, and sends the filled rows to
 * the guild service as one finished-instance report. Awake clones the row template seven times and
 * presets the first four rows. OnGoButtonClicked turns every row with a non-empty caption into a
 * delta and posts the list. On the main thread the result, or "failed", is shown, and on success
 * the player profile is requested again.
 */
using System;
using Rendavio.Online.Guild;
using SimpleJSON;
using UnityEngine;
using Rendavio.Online;
using Rendavio.Online.RendezVous;
using UnityEngine.UI;

namespace WelroLor
{
    public class GuildQuestDungeonMenu : GuildBaseMenu
    {
        [SerializeField]
        private GameObject m_inputPanel;

        [SerializeField]
        private GameObject m_inputTemplate;

        [SerializeField]
        private Text m_result;

        /// <summary>
        /// Both arrays are sized by the constant and filled index by index in Awake, so row i's
        /// dropdown and field share index i.
        /// </summary>
        private InputField[] m_inputFields = new InputField[m_inputCount];

        private Dropdown[] m_inputDopdowns = new Dropdown[m_inputCount];

        private const int m_inputCount = 7;

        public override void Awake()
        {
            base.Awake();
            // The template is detached and hidden so that only its clones appear in the input
            // panel.
            m_inputTemplate.transform.SetParent(null);
            m_inputTemplate.SetActive(false);

            for (int i = 0; i < m_inputCount; i++)
            {
                var inputItemObj = InstantiateInGameObject(m_inputPanel, m_inputTemplate);
                var guildQuestDungeonListItem = inputItemObj.GetComponent<GuildQuestDungeonListItem>();

                m_inputDopdowns[i] = guildQuestDungeonListItem.Dropdown;
                m_inputDopdowns[i].RefreshShownValue();

                m_inputFields[i] = guildQuestDungeonListItem.InputField;

                inputItemObj.SetActive(true);
            }

            // A dropdown value is an option index; the last three rows keep their default
            // selection and empty text.
            m_inputDopdowns[0].value = 1;
            m_inputFields[0].text = "100";

            m_inputDopdowns[1].value = 2;
            m_inputFields[1].text = "100";

            m_inputDopdowns[2].value = 3;
            m_inputFields[2].text = "100";

            m_inputDopdowns[3].value = 4;
            m_inputFields[3].text = "1000";

            m_result.text = string.Empty;
        }
        public void OnGoButtonClicked()
        {
            m_result.text = string.Empty;

            var changes = new System.Collections.Generic.List<DungeonFinishedDelta>();
            for (int i = 0; i < m_inputCount; i++)
            {
                // The row is read from the dropdown's visible caption text, not from its value
                // index.
                var metricType = m_inputDopdowns[i].GetComponentInChildren<Text>().text;
                if (metricType != string.Empty)
                {
                    var metricKind = metricType;
                    var metricParam = string.Empty;
                    // Only the first space splits: a caption "A B C" gives kind "A" and parameters
                    // "B C", and a caption with no space is all kind with empty parameters.
                    var strSpace = metricType.IndexOf(" ");
                    if (strSpace != -1)
                    {
                        metricKind = metricType.Substring(0, strSpace);
                        metricParam = metricType.Substring(strSpace + 1);
                    }
                    // Convert.ToInt32 throws on empty or non-numeric text, which ends the click
                    // before any request is sent.
                    var value = Convert.ToInt32(m_inputFields[i].text);
                    changes.Add(new DungeonFinishedDelta() { Type = metricKind, Parameters = metricParam, Value = value });
                }
            }

            var guildService = OnlineMainProcess.GuildService;
            var mergeAsync = guildService.FinishInstance(changes);
            mergeAsync.MainThreadThen += () =>
            {
                m_result.text = mergeAsync.Value.ToString();
                OnlineMainProcess.Instance.PlayerProfile.Request();
            };
            mergeAsync.MainThreadExcept += () =>
            {
                m_result.text = "failed";
            };
        }
    }
}
