using System;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;

namespace WelroLor
{
    /// <summary>
    /// End-of-run page for the endless dungeon. The run button reads the input field as an integer,
    /// so text that is not a number makes Convert throw.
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
        /// Reloads the content and redraws the page after a run.
        /// </summary>
        public void OnRunButtonClicked()
        {
            int result = Convert.ToInt32(m_inputField.text);

            ContentUpdated();
            RefreshUI();
        }
    }
}
