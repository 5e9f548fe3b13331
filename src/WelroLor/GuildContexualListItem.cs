/*
 * Holds the label and click callback for one context menu button; OnButtonClicked runs the
 * callback and does nothing when none is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace WelroLor
{
    public class GuildContexualListItem : MonoBehaviour
    {
        public Text Text;

        public System.Action ClickAction
        {
            get;
            set;
        }

        public void OnButtonClicked()
        {
            if(ClickAction != null)
            {
                ClickAction();
            }
        }

        /// <summary>
        /// Write-only; it sets the assigned Text label directly.
        /// </summary>
        public string ButtonText
        {
            set
            {
                Text.text = value;
            }
        }
    }
}
