/*
 * A generic popup with a warning line and a panel of buttons cloned from one item template.
 * Callers clear the panel with ClearButtons and fill it with AddButton, and each clone carries its
 * label and click action. RefreshUI also clears the panel, and the close button only deactivates
 * the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public sealed class GuildContextMenu : GuildBaseMenu
	{
        [SerializeField]
        private GameObject m_actionBarPanel;

        [SerializeField]
        public Text m_warningMessageText;

        [SerializeField]
        private GameObject m_menuItem;

        public IGuildGenericContextualMenuListener Listener
        {
            get;
            set;
        }

        public override void Awake()
        {
            base.Awake();
            m_warningMessageText.text = string.Empty;
            // The item template is hidden and detached so that ClearButtons, which destroys every
            // child of the action bar, cannot destroy it.
            m_menuItem.SetActive(false);
            m_menuItem.transform.SetParent(null);
        }

		public override void RefreshUI()
		{
            base.RefreshUI();
            ClearButtons();
		}

        public void Request()
        {
            
        }

        public void SetWarning(string text)
        {
            m_warningMessageText.text = text;
        }

		public void ClearButtons()
		{
            var panel = m_actionBarPanel;
            List<GameObject> list = new List<GameObject>();
			foreach(Transform child in panel.transform)
			{
                list.Add(child.gameObject);
			}
            list.ForEach((child) => { UnityEngine.Object.Destroy(child); });
		}

		public void AddButton(string buttonName, Action action)
		{
            var defaultButton = m_menuItem;
            var panel = m_actionBarPanel;

            // Buttons appear in the order AddButton is called; each clone is parented without
            // keeping its world position and its scale is reset to one, so it sits in the panel's
            // local space.
            var buttonObject = UnityEngine.Object.Instantiate(defaultButton, Vector3.zero, Quaternion.identity);
            buttonObject.transform.SetParent(panel.transform, false);
            buttonObject.transform.localScale = Vector3.one;

            // The template must carry a GuildContexualListItem, which stores the label and the
            // action.
            var s = buttonObject.GetComponent<GuildContexualListItem>();
            s.ButtonText = buttonName;
            s.ClickAction = action;

			buttonObject.SetActive(true);
		}

        public void OnCloseButtonClicked()
        {
            gameObject.SetActive(false);
        }
	}
}
