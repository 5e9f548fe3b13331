/*
 * Displays one mailbox entry as a collapsible row with a title, a date, a message body, up to
 * three action buttons and up to three link buttons. The entry's behaviour comes from an
 * IMessageBoxMessage. SetMessageContent links the message to this row and lets it write the
 * header. Expanding the row calls the message's Read, which in the message classes fills the body
 * and buttons. Each button click only forwards to the callback stored by SetButtons or
 * SetLinkButtons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WelroLor.MessageBox;

namespace WelroLor
{
	public class GuildPlayerMailboxListItem : MonoBehaviour
	{
		Action m_leftButtonAction;
		Action m_midButtonAction;
		Action m_rightButtonAction;
		
		Action m_leftLinkButtonAction;
		Action m_midLinkButtonAction;
		Action m_rightLinkButtonAction;
		

		[SerializeField]
		GameObject m_expandButon;

		[SerializeField]
		GameObject m_leftButton;

		[SerializeField]
		GameObject m_midButton;

		[SerializeField]
		GameObject m_rightButton;

		[SerializeField]
		GameObject m_leftLinkButton;

		[SerializeField]
		GameObject m_midLinkButton;

		[SerializeField]
		GameObject m_rightLinkButton;


		[SerializeField]
		Text m_messageText;

		[SerializeField]
		Text m_titleText;

		[SerializeField]
		Text m_dateText;

		[SerializeField]
		GameObject m_contentPanel;

		public IMessageBoxMessage m_message;

		public string Message
		{
			set
			{
				m_messageText.text = value;
			}
		}

		public string Title
		{
			set
			{
				m_titleText.text = value;
			}
		}

		public string Date
		{
			get
			{
				return m_dateText.text;
			}
			set
			{
				m_dateText.text = value;
			}
		}

		/// <summary>
		/// The content panel's visibility is the expanded state. Each switch to true, including one
		/// made from a message's SetHeader, calls Read again, so Read runs on every expansion.
		/// </summary>
		public bool Expanded
		{
			get
			{
				return m_contentPanel.activeSelf;
			}

			set
			{
				m_contentPanel.SetActive(value);
				m_expandButon.GetComponentInChildren<Text>().text = value ? "-" : "+";

				if (value)
				{
					Read();
				}
			}
		}

		/// <summary>
		/// Unlike SetButtons, which tests for null, these setters hide a button only for an empty
		/// string. Button2Text drives the right button and Button3Text the middle one.
		/// </summary>
		public string Button1Text
		{
			set
			{
				m_leftButton.GetComponentInChildren<Text>().text = value;
				m_leftButton.SetActive(value != string.Empty);
			}
		}

		public string Button2Text
		{
			set
			{
				m_rightButton.GetComponentInChildren<Text>().text = value;
				m_rightButton.SetActive(value != string.Empty);
			}
		}

		public string Button3Text
		{
			set
			{
				m_midButton.GetComponentInChildren<Text>().text = value;
				m_midButton.SetActive(value != string.Empty);
			}
		}

		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{

		}

		public void OnLeftButtonClicked()
		{
			if (m_leftButtonAction != null)
			{
				m_leftButtonAction();
			}
		}

		public void OnRightButtonClicked()
		{
			if (m_rightButtonAction != null)
			{
				m_rightButtonAction();
			}
		}

		public void OnMidButtonClicked()
		{
			if(m_midButtonAction != null)
			{
				m_midButtonAction();
			}
		}
		
		public void OnLeftLinkButtonClicked()
		{
			if( m_leftLinkButtonAction != null)
			{
				m_leftLinkButtonAction();
			}
		}

		public void OnRightLinkButtonClicked()
		{
			if( m_rightLinkButtonAction != null ){
				m_rightLinkButtonAction();
			}
		}
		
		public void OnMidLinkButtonClicked()
		{
			if( m_midLinkButtonAction != null ){
				m_midLinkButtonAction();
			}
		}

		public void OnExpandButtonClicked()
		{
			Expanded = !Expanded;
		}

		/// <summary>
		/// Owner must be set before SetHeader, since the message classes write Owner.Title and
		/// Owner.Date there. Collapsing here does not call Read, so a row starts closed unless the
		/// message's SetHeader expands it.
		/// </summary>
		public void SetMessageContent(IMessageBoxMessage message)
		{			
			m_message = message;
			m_message.Owner = this;
			m_message.Owner.Expanded = false;
			m_message.SetHeader();
		}
		
		/// <summary>
		/// A null label hides its button but keeps any callback set earlier for that slot.
		/// </summary>
		public void SetButtons (string leftLabel, Action leftCb, string midLabel, Action midCb, string rightLabel, Action rightCB) 
		{
			var hasButton1 = leftLabel != null;
			var hasButton2 = midLabel != null;
			var hasButton3 = rightLabel != null;
			
			if(hasButton1)
			{
				// The true argument lets GetComponentInChildren find the label even while the
				// button is inactive, as Awake leaves every button.
				m_leftButton.GetComponentInChildren<Text>(true).text = leftLabel;
				m_leftButtonAction = leftCb;
			} 

			if(hasButton2)
			{
				m_midButton.GetComponentInChildren<Text>(true).text = midLabel;
				m_midButtonAction = midCb;
			} 

			if(hasButton3)
			{
				m_rightButton.GetComponentInChildren<Text>(true).text = rightLabel;
				m_rightButtonAction = rightCB;
			}
			
			m_leftButton.SetActive(hasButton1);
			m_midButton.SetActive(hasButton2);
			m_rightButton.SetActive(hasButton3);
		}
		
		public void SetLinkButtons (string leftLabel, Action leftCb, string midLabel, Action midCb, string rightLabel, Action rightCB) {
			var hasButton1 = leftLabel != null;
			var hasButton2 = midLabel != null;
			var hasButton3 = rightLabel != null;
			
			if(hasButton1)
			{
				m_leftLinkButton.GetComponentInChildren<Text>(true).text = leftLabel;
				m_leftLinkButtonAction = leftCb;
			} 
			
			if(hasButton2)
			{
				m_midLinkButton.GetComponentInChildren<Text>(true).text = midLabel;
				m_midLinkButtonAction = midCb;
			} 
			
			if(hasButton3)
			{
				m_rightLinkButton.GetComponentInChildren<Text>(true).text = rightLabel;
				m_rightLinkButtonAction = rightCB;
			}
			
			m_leftLinkButton.SetActive(hasButton1);
			m_midLinkButton.SetActive(hasButton2);
			m_rightLinkButton.SetActive(hasButton3);
		}

		/// <summary>
		/// Starts with every action and link button hidden and an empty body until a message fills
		/// them.
		/// </summary>
		public void Awake()
		{
			SetButtons(null, null, null, null, null, null);
			SetLinkButtons(null, null, null, null, null, null);
            this.Message = string.Empty;
		}

		public void Read()
		{
			m_message.Read();
		}

		public void Delete()
		{
			GameObject.Destroy(this.gameObject);
		}
	}
}
