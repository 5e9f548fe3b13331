/*
 * Builds message boxes inside the guild menu from a popup template. Show finds the first entry of
 * the guild menu's Popups list that has this component, instantiates it under the given parent,
 * fills title and text, and maps the chosen Buttons layout onto three fixed button slots through
 * SetButtons. Each slot keeps its own callback. A click runs that callback and then Close, which
 * destroys popups made by Show and only hides others.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    sealed public class GuildMessagePopup : GuildBaseMenu
    {

        /// <summary>
        /// Layout choices for Show; each name gives the captions in the order Show places them,
        /// except YesNoCancel, whose Cancel goes to the middle slot.
        /// </summary>
        public enum Buttons
        {
            AbortRetryIgnore,
            OK,
            OKCancel,
            RetryCancel,
            YesNo,
            YesNoCancel
        }

        [SerializeField]
        Button m_leftButton;

        [SerializeField]
        Button m_midButton;

        [SerializeField]
        Button m_rightButton;

        [SerializeField]
        Text m_titleText;

        [SerializeField]
        Text m_messageText;

        Buttons m_buttons = Buttons.OK;

        /// <summary>
        /// When true, Close destroys the GameObject; when false it only deactivates it, so the
        /// popup can be shown again. Show always sets it true.
        /// </summary>
        public bool DestroyOnClose
        {
            get;
            set;
        }

        System.Action LeftButtonCallback
        {
            get;
            set;
        }

        System.Action RightButtonCallback
        {
            get;
            set;
        }

        System.Action MidButtonCallback
        {
            get;
            set;
        }

        string Title
        {
            get
            {
                return m_titleText.text;
            }
            set
            {
                m_titleText.text = value;
            }
        }

        string Message
        {
            get
            {
                return m_messageText.text;
            }
            set
            {
                m_messageText.text = value;
            }
        }

        public override void Awake()
        {
            base.Awake();
        }

        void Update()
        {

        }

        /// <summary>
        /// A null caption hides that slot and leaves its stored callback as it was. A non-null
        /// caption, even an empty one, shows the slot with that text and sets its callback.
        /// Example: Buttons.OK passes nulls for left and right, so only the middle button is
        /// active.
        /// </summary>
        public void SetButtons(Buttons buttons, string text1, System.Action cb1, string text2, System.Action cb2, string text3, System.Action cb3)
        {
            m_buttons = buttons;

            var hasButton1 = text1 != null;
            var hasButton2 = text2 != null;
            var hasButton3 = text3 != null;

            if (hasButton1)
            {
                LeftButtonCallback = cb1;
                m_leftButton.GetComponentInChildren<Text>().text = text1;

            }
            m_leftButton.gameObject.SetActive(hasButton1);

            if (hasButton2)
            {
                MidButtonCallback = cb2;
                m_midButton.GetComponentInChildren<Text>().text = text2;

            }
            m_midButton.gameObject.SetActive(hasButton2);

            if (hasButton3)
            {
                RightButtonCallback = cb3;
                m_rightButton.GetComponentInChildren<Text>().text = text3;
            }
            m_rightButton.gameObject.SetActive(hasButton3);
        }

        public static void Show(GameObject parent, string title, string text, Buttons buttons, System.Action callback1 = null, System.Action callback2 = null, System.Action callback3 = null)
        {
            // Picks the first popup template that has a GuildMessagePopup component; if none has
            // one, messageBoxGameObject is null.
            var messageBoxGameObject = Rendavio.SingletonMonoBehaviour<MightyMenuSystem>.Instance.GuildMenu.Popups.Where(it => it.GetComponent<GuildMessagePopup>() != null).FirstOrDefault();
            var instance = InstantiateInGameObject(parent, messageBoxGameObject);
            var messageBox = instance.GetComponent<GuildMessagePopup>();

            messageBox.DestroyOnClose = true;

            messageBox.Title = title;
            messageBox.Message = text;

            // Callbacks follow caption order, not slot order: in YesNoCancel callback1 runs for
            // Yes (left), callback2 for No (right) and callback3 for Cancel (middle). A value
            // outside the enum skips every SetButtons call, so the slots keep whatever state the
            // template had.
            switch (buttons)
            {
                case Buttons.AbortRetryIgnore:
                    messageBox.SetButtons(buttons, "Abort", callback1, "Retry", callback2, "Ignore", callback3);
                    break;

                case Buttons.OK:
                    messageBox.SetButtons(buttons, null, null, "Ok", callback1, null, null);
                    break;

                case Buttons.OKCancel:
                    messageBox.SetButtons(buttons, "Ok", callback1, null, null, "Cancel", callback2);
                    break;

                case Buttons.RetryCancel:
                    messageBox.SetButtons(buttons, "Retry", callback1, null, null, "Cancel", callback2);
                    break;

                case Buttons.YesNo:
                    messageBox.SetButtons(buttons, "Yes", callback1, null, null, "No", callback2);
                    break;

                case Buttons.YesNoCancel:
                    messageBox.SetButtons(buttons, "Yes", callback1, "Cancel", callback3, "No", callback2);
                    break;
            }

            // Activated only after text and buttons are set, so the popup first appears fully
            // filled.
            instance.SetActive(true);
        }

        public void Close()
        {
            if (DestroyOnClose)
            {
                GameObject.Destroy(this.gameObject);

            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The callback runs before Close, so it still sees the popup alive. The popup closes even
        /// when no callback was set, but an exception thrown by the callback skips Close.
        /// </summary>
        public void OnLeftButtonClicked()
        {
            if (LeftButtonCallback != null)
            {
                LeftButtonCallback();
            }

            Close();
        }

        public void OnMidButtonClicked()
        {
            if (MidButtonCallback != null)
            {
                MidButtonCallback();
            }

            Close();
        }

        public void OnRightButtonClicked()
        {
            if (RightButtonCallback != null)
            {
                RightButtonCallback();
            }

            Close();
        }
    }
}
