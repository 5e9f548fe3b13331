using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.RendezVous;

namespace WelroLor
{
    /// <summary>
    /// End-of-run page for the endless dungeon. The run button reads the input field as an integer
    /// and sends it as the run's depth; text that is not a number sends nothing.
    /// </summary>
    public class GuildEndlessDungeonEndMenu : GuildPlayerClanBaseMenu
    {


        [SerializeField] Text m_bestTriesText = null;

        [SerializeField] Text m_resultText = null;

        [SerializeField] InputField m_inputField = null;

		const int m_inputCount = 7;
        

		public override void RefreshUI()
        {
            base.RefreshUI();
        }


        /// <summary>
        /// Sends the run's result, shows the server's reply, then reloads the content and redraws
        /// the page.
        /// </summary>
        public void OnRunButtonClicked()
        {
            int result;
            if (!int.TryParse(m_inputField.text, out result))
            {
                return;
            }

            var finishAsync = OnlineMainProcess.GuildService.FinishInstance(new List<DungeonFinishedDelta> { new DungeonFinishedDelta { Type = "endless", Parameters = "depth", Value = result } });
            finishAsync.MainThreadThen += () =>
            {
                m_resultText.text = finishAsync.Value.ToString();
            };

            ContentUpdated();
            RefreshUI();
        }
    }
}
