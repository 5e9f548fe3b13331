/*
 * Extends the game canvas with a loot counter and six hidden drop cards shared with the pause and
 * revive screens. During profile-watcher setup, both the counter and this canvas subscribe to gear
 * and material drop events. Each event sets a bit for that drop's index and rebuilds the cards.
 * ResetGUI clears the bits and turns every card back to unknown.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{
	public class StoryGameCanvas : GameCanvas
	{
		[SerializeField]
		protected LootCounter m_LootCounter;

		[SerializeField]
		private StoryPauseUI m_pauseUI;

		[SerializeField]
		private StoryReviveUI m_reviveUI;

		/// <summary>
		/// Bit i set means gear drop i has been gathered. RefreshCards reads only bits 0 to 5.
		/// </summary>
		private byte m_dropGearFlag;

		private byte m_dropMaterialFlag;

		[System.NonSerialized]
		private System.Collections.Generic.List<MightyCard> m_dropCards = new System.Collections.Generic.List<MightyCard>();


		private void Start()
		{
		}


		protected override void InitializePlayerProfileWatchers()
		{
			base.InitializePlayerProfileWatchers();

            WelroLorSystem welroLorSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance;
			welroLorSystem.RewardPack.RegisterGearDropWatcher(m_LootCounter.OnGearDropGathered);
			welroLorSystem.RewardPack.RegisterMaterialDropWatcher(m_LootCounter.OnMaterialDropGathered);
			SetupDropCards();
		}


		public override void ResetGUI()
		{
			base.ResetGUI();
			// Before initialization, nothing beyond the base reset is cleared.
			if (IsInitialized == false)
			{
				return;
			}

			m_dropGearFlag = 0;
			m_dropMaterialFlag = 0;
			foreach (MightyCard card in m_dropCards)
			{
				card.SetCardUnknown();
			}
			m_LootCounter.Reset();
		}


		public override void ManualUpdate()
		{
			base.ManualUpdate();
			if (IsInitialized == false)
			{
				return;
			}

			m_LootCounter.ManualUpdate();
		}


		public override void ShowEffects()
		{
			m_LootCounter.ShowEffects();
		}


		public override void HideEffects()
		{
			m_LootCounter.HideEffects();
		}


		private void SetupDropCards()
		{
			for (int i = 0; i < 6; ++i)
			{
				MightyCard card = MightyCardData.InstantiateMightyCard(null);
				card.transform.SetParent(transform, false);
				card.SetCardUnknown();
				m_dropCards.Add(card);
				card.gameObject.SetActive(false);
			}

			// Both screens receive this same list, so they reparent these card objects into their
			// own slots when shown.
			m_pauseUI.SetMightyCardList(m_dropCards);
			m_reviveUI.SetMightyCardList(m_dropCards);

			WelroLorSystem welroLorSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance;
			welroLorSystem.RewardPack.RegisterGearDropWatcher(OnGearDropGathered);
			welroLorSystem.RewardPack.RegisterMaterialDropWatcher(OnMaterialDropGathered);
		}

		private void OnGearDropGathered(int gearDropIndex)
		{
			m_dropGearFlag |= (byte)(1 << gearDropIndex);
			RefreshCards();
		}

		private void OnMaterialDropGathered(int materialDropIndex)
		{
			m_dropMaterialFlag |= (byte)(1 << materialDropIndex);
			RefreshCards();
		}

		private void RefreshCards()
		{
			// Gathered drops fill cards in order, gear first and then materials. For example, gear
			// bits 0 and 2 with material bit 1 put gear 0, gear 2 and material 1 into cards 0, 1
			// and 2.
			int currentIndex = 0;
			for (int i = 0; i < 6; ++i)
			{
				if ((m_dropGearFlag & (1 << i)) != 0)
				{
					GearDrop drop = SingletonMonoBehaviour<WelroLorSystem>.Instance.RewardPack.GearDrops[i];
					MightyCard card = m_dropCards[currentIndex];
					card.SetCardData(drop);
					currentIndex++;
				}
			}

			for (int i = 0; i < 6; ++i)
			{
				if ((m_dropMaterialFlag & (1 << i)) != 0)
				{
					MaterialDrop drop = SingletonMonoBehaviour<WelroLorSystem>.Instance.RewardPack.MaterialDrops[i];
					MightyCard card = m_dropCards[currentIndex];
					card.SetCardData(drop);
					currentIndex++;
				}
			}
		}
	}
}
