/*
 * Revive screen that, on entry, moves the shared drop cards into its slots and fills the revive
 * panel with the current hard currency, revives left and price. The button starts disabled.
 * SetReviveButtonInteractable later turns it on when a revive is left and affordable, or whenever
 * the manager reports a standalone scene.
 */
using System.Collections.Generic;
using System.Text;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class StoryReviveUI : MonoBehaviour, IMightyIngameLootCardContainer, IReviveUI
	{
		[SerializeField]
		private Transform[] m_dropLayoutSlots;

		[System.NonSerialized]
		private System.Collections.Generic.List<MightyCard> m_dropCards;

		[SerializeField]
		private Text m_currentCurrencyText;
		[SerializeField]
		private Text m_reviveLeftText;
		[SerializeField]
		private Button m_reviveButton;
		[SerializeField]
		private Text m_revivePriceText;

		[SerializeField]
		private string m_reviveLeftTemplate = "Revives left : <color=#FC912AFF>{0}</color>";
		[SerializeField]
		private string m_prefixPrice = "x";
		/// <summary>
		/// Both start at -1, so before setup only the standalone case can enable the button.
		/// </summary>
		private int m_nbReviveLeft = -1;
		private int m_currentRevivePrice = -1;

		[SerializeField]
		private MightyUIManager m_UIManager;

		//Money Available Watcher System
		private uint m_currentHardCurrencyCount;


		private void Awake()
		{
			MightyUIManager manager = GetComponentInParent<MightyUIManager>();
			manager.RegisterReviveUI(this);
		}


		public void NotifyReviveEnter()
		{
			for (int i = 0; i < m_dropCards.Count; ++i)
			{
				AttachAndDisplayMightyCard(m_dropCards[i], m_dropLayoutSlots[i]);
			}

			SetUpReviveButton();
		}


		private static void AttachAndDisplayMightyCard(MightyCard card, Transform slot)
		{
			card.transform.SetParent(slot, false);
			RectTransform rectTransform = (RectTransform)slot;
			RectTransform cardRect = card.GetComponent<RectTransform>();
			cardRect.localScale = Vector3.one * (rectTransform.sizeDelta.x / cardRect.sizeDelta.x);
			card.gameObject.SetActive(true);
		}


		public void SetMightyCardList(List<MightyCard> cards)
		{
			m_dropCards = cards;
		}


		private void SetUpReviveButton()
		{
			MightyResourcesPack playerResources = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources;
			m_currentHardCurrencyCount = playerResources.HardCurrency;
			m_currentCurrencyText.text = m_currentHardCurrencyCount.ToString();
			int nbReviveLeft = m_UIManager.GetReviveLeft();
			m_nbReviveLeft = nbReviveLeft;
			ShopPack revivePack = m_UIManager.GetRevivePack();
			// Without a revive pack, the price shows as 0.
			m_currentRevivePrice = revivePack != null? (int)revivePack.GetFirstPrice().Amount : 0;
			// The template's {0} receives the revives-left count.
			m_reviveLeftText.text = string.Format(m_reviveLeftTemplate, nbReviveLeft);
			// The price label is the prefix followed by the amount, such as x30 for a price of 30.
			StringBuilder builder = new StringBuilder(m_prefixPrice);
			builder.Append(m_currentRevivePrice.ToString());
			m_revivePriceText.text = builder.ToString();
			m_reviveButton.interactable = false;
		}


		public void SetReviveButtonInteractable()
		{
			// With 2 revives left, 50 currency and a price of 30, this enables the button; with 20
			// currency or 0 revives left, it stays off.
			if ((m_nbReviveLeft > 0 && m_currentHardCurrencyCount >= m_currentRevivePrice) || (m_UIManager.IsInStandAloneScene()))
			{
				m_reviveButton.interactable = true;
			}
			else
			{
				m_reviveButton.interactable = false;
			}
		}
	}
}
