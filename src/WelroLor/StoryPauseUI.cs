/*
 * Pause screen that registers itself with the parent UI manager. Outside the default castle, it
 * shows the quest's name and description ids. On pause, it moves each shared drop card into a
 * layout slot. SetMightyCardList must run before NotifyPauseEnter, and there must be at least as
 * many slots as cards.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	[RequireComponent(typeof(CanvasGroup))]
	public class StoryPauseUI : MonoBehaviour, IMightyIngameLootCardContainer, PauseUI
	{
		[SerializeField]
		private Text m_questText = null;

		[SerializeField]
		private Text m_dungeonText = null;

		[SerializeField]
		private Transform[] m_dropLayoutSlots;

		[System.NonSerialized]
		private System.Collections.Generic.List<MightyCard> m_dropCards;

		private CanvasGroup m_canvasGroup = null;


		private void Awake()
		{
			MightyUIManager manager = GetComponentInParent<MightyUIManager>();
			manager.RegisterPauseUI(this);

			m_canvasGroup = GetComponent<CanvasGroup>();
		}


		private void Start()
		{
			EmptyMightyLevel emptyLevel = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;
			if (emptyLevel.CastleId != "DefaultCastleId")
			{
				var questData = SingletonMonoBehaviour<MightyGlobalData>.Instance.CurrentLevelDesc.Quest;
				m_questText.text = questData.NameLocalizationId;
				m_dungeonText.text = questData.DescriptionLocalizationId;
			}
		}


		public void NotifyPauseEnter()
		{
			for (int i = 0; i < m_dropCards.Count; ++i)
			{
				AttachAndDisplayMightyCard(m_dropCards[i], m_dropLayoutSlots[i]);
			}
		}

		private static void AttachAndDisplayMightyCard(MightyCard card, Transform slot)
		{
			card.transform.SetParent(slot, false);
			RectTransform rectTransform = (RectTransform)slot;
			RectTransform cardRect = card.GetComponent<RectTransform>();
			// A uniform scale makes the card's width equal the slot's width: a 100-wide slot and a
			// 200-wide card give scale 0.5. The slot must be a RectTransform for the cast to
			// succeed.
			cardRect.localScale = Vector3.one * (rectTransform.sizeDelta.x / cardRect.sizeDelta.x);
			card.gameObject.SetActive(true);
		}


		public void SetMightyCardList(List<MightyCard> cards)
		{
			m_dropCards = cards;
		}


		public void SetInteractable(bool interactable)
		{
			// Toggling the CanvasGroup affects every control under this screen at once.
			m_canvasGroup.interactable = interactable;
		}
	}
}
