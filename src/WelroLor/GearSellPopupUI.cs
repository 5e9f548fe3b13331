/*
 * Shows a confirmation popup for recycling one piece of gear: it displays a copy of the gear's
 * card, its metascore, its non-zero stats, and the coins and materials recycling would yield.
 * ShowPopup resets the shared static recycle results, swaps in a fresh card copy, rebuilds every
 * section through _Refresh and only then activates the popup. The potential results computed for
 * display and the final results computed on Yes live in that one static object, which is then
 * handed to the player profile and to the recycled popup. Both Yes and No hide the popup and
 * report the choice through the callback given to ShowPopup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class GearSellPopupUI : MonoBehaviour
	{
		/*----------------------------------------------------------------------------------------*/
		private static GearRecycleResults s_recycleResults = new GearRecycleResults();
		/// <summary>
		/// Fixed display order of the stat rows; a stat not listed here never gets a row, whatever
		/// its value.
		/// </summary>
		private static GameStats[] s_statsOrder = new GameStats[]
		{
			GameStats.HP,
			GameStats.STR,
			GameStats.DEF,
			GameStats.CHD,
			GameStats.CHC,
			GameStats.BLOCK,
		};

		/*----------------------------------------------------------------------------------------*/
		[SerializeField] private RectTransform m_mightyCardAnchor;
		[SerializeField] private Text m_metascoreText;

		// stats Layout group
		[SerializeField] private RectTransform m_statsLayout;
		[SerializeField] private GameObject m_gearStatsPrefab;

		// rewards layout
		[SerializeField] private RectTransform m_recycledMaterialsLayout;
		[SerializeField] private GameObject m_recycledMaterialPrefab;

		// The container of the MaterialRoot to hide
		[SerializeField] private GameObject m_potentialMaterialsRoot;

		[SerializeField] private Text m_softCurrencyText;

		/*----------------------------------------------------------------------------------------*/
		private MightyCard m_mightyCard;
		private Gear m_gear;
		private Action<bool> m_onQuitCallback;

		/*----------------------------------------------------------------------------------------*/
		public void ShowPopup(MightyCard cardToCopy, Gear gear, Action<bool> onQuitCallback)
		{
			// The results object is static, so every instance of this popup shares it; clearing it
			// here drops what an earlier popup left before new potential results are computed.
			s_recycleResults.Clear();
			if (null != m_mightyCard)
			{
				// Only one card copy is kept: the previous one is destroyed so repeated ShowPopup
				// calls don't pile cards up under the anchor.
				Destroy(m_mightyCard.gameObject);
			}
			m_mightyCard = MightyCardData.InstantiateMightyCard(cardToCopy);
			m_gear = gear;
			m_onQuitCallback = onQuitCallback;
			// The content is built while the popup is still inactive, so it appears already
			// filled.
			_Refresh();
			gameObject.SetActive(true);
		}

		/*----------------------------------------------------------------------------------------*/
		public void HidePopup()
		{
			gameObject.SetActive(false);
		}

		/*----------------------------------------------------------------------------------------*/
		private void _Refresh()
		{
			// The card is attached first, so a missing card throws before either layout is
			// touched.
			AttachMightyCard();
			UpdateRewardsLayout();
			UpdateGearStats();
		}

		/*----------------------------------------------------------------------------------------*/
		private void UpdateGearStats()
		{
			// Remove all the children (GearStatsUI) from the statistics layout
			TransformHelper.DestroyChildren(m_statsLayout);

			float gearMetascore;
			StatsComponent gearStats;
			// The metascore is rounded up before display, so 1234.2 becomes 1235 and is then
			// formatted with separators.
			GearGenerator.Instance.GetItemInfo(m_gear, out gearMetascore, out gearStats);
			m_metascoreText.text = Rendavio.NumberFormatter.Format((ulong) Mathf.CeilToInt(gearMetascore),
																   Rendavio.NumberFormatter.NumberFormat.Separators);

			// For each stats non-zero, instantiate a GearStatistic and initialize it
			foreach (GameStats statistic in s_statsOrder)
			{
				// Stats at zero or below get no row, so gear with only HP and DEF produces two
				// rows, HP then DEF.
				float statValue = gearStats.GetStat(statistic);
				if (statValue > 0f)
				{
					_CreateNewGearStatistic(statistic, statValue);
				}
			}
		}

		/*----------------------------------------------------------------------------------------*/
		private void _CreateNewGearStatistic(GameStats statistic, float statValue)
		{
			GameObject gearStatsInstance = Instantiate<GameObject>(m_gearStatsPrefab);
			GearStatisticUI gearStatsUI = gearStatsInstance.GetComponent<GearStatisticUI>();

			// Parenting with worldPositionStays false, then stretching the anchors and zeroing the
			// offsets, makes the row fill the space the layout gives it instead of keeping the
			// prefab's own size.
			gearStatsInstance.transform.SetParent(m_statsLayout, false);
			RectTransform t = gearStatsInstance.GetComponent<RectTransform>();
			t.anchorMin = Vector2.zero;
			t.anchorMax = Vector2.one;
			t.offsetMin = Vector2.zero;
			t.offsetMax = Vector2.zero;
			// Activated explicitly, so the row shows even when the prefab is stored inactive.
			gearStatsInstance.SetActive(true);

			gearStatsUI.RefreshFromStatistic(statistic, statValue);
		}

		/*----------------------------------------------------------------------------------------*/
		private void UpdateRewardsLayout()
		{
			// Fills the shared results with the potential yield for this gear; the coin text and
			// the material list below both read from it.
			MightyMenuSystem.Instance.RecycleDropManager.ComputePotentialRecycleResults(m_gear, ref s_recycleResults, 6);

			// Set the soft currency (coins drop)
			m_softCurrencyText.text = Rendavio.NumberFormatter.Format(s_recycleResults.SoftCurrency,
																	  Rendavio.NumberFormatter.NumberFormat.Separators);

			// check whether the recycle results contain any material
			bool containsMaterials = s_recycleResults.ContainsAnyMaterial();
			// With no materials the whole section is hidden, and the old entries under the layout
			// stay in place unseen, since they are only cleared inside the branch below.
			m_potentialMaterialsRoot.SetActive(containsMaterials);

			// show the materials only if it contains materials
			if (containsMaterials)
			{
				TransformHelper.DestroyChildren(m_recycledMaterialsLayout);

				// Walks every type from A_1 while its integer value is below 15 and, for each,
				// every element from Universal while below 5, adding one entry per non-zero pair
				// in that order.
				for (MaterialType materialType = MaterialType.A_1; (int)materialType < 15; ++materialType)
				{
					for (MaterialElement materialElement = MaterialElement.Universal; (int)materialElement < 5; ++materialElement)
					{
						if (s_recycleResults.GetMaterialCount(materialType, materialElement) != 0)
						{
							AddRecycledMaterial(m_recycledMaterialsLayout, m_recycledMaterialPrefab, 
												materialType, materialElement);
						}
					}
				}
			}
		}

		/*----------------------------------------------------------------------------------------*/
		private static void AddRecycledMaterial(Transform rewardsLayout, GameObject rewardMaterialPrefab, MaterialType materialType, MaterialElement materialElement)
		{
			// Created directly under the layout with worldPositionStays false, so it takes the
			// layout's local space.
			GameObject rewardMaterialInstance = Instantiate(rewardMaterialPrefab, 
			                                                             rewardsLayout, 
			                                                             false);
			MightyMaterialUI rewardMaterial = rewardMaterialInstance.GetComponent<MightyMaterialUI>();
			rewardMaterial.Initialize(materialType, materialElement);
		}
		
		/*----------------------------------------------------------------------------------------*/
		private void AttachMightyCard()
		{
			// Throws when InstantiateMightyCard returned null in ShowPopup.
			if (null == m_mightyCard)
			{
				throw new Exception("MightyCard not created!");
			}
			
			m_mightyCard.transform.SetParent(m_mightyCardAnchor, false);
			RectTransform t = m_mightyCard.gameObject.GetComponent<RectTransform>();
			// Scales the card uniformly to fit the anchor.
			Rendavio.UITools.FitToParentHomothetically(t, m_mightyCardAnchor);
		}

		/*----------------------------------------------------------------------------------------*/
		public void OnYesTapped()
		{
			// Recomputes the actual results into the same shared object, overwriting the potential
			// ones shown in the popup; the profile and the recycled popup both receive that same
			// instance.
			MightyMenuSystem.Instance.RecycleDropManager.ComputeRecycleResults(m_gear, ref s_recycleResults);

			MightyGlobalData.Instance.PlayerProfile.RecycleGear(m_gear, s_recycleResults);

			// open sell confirmation menu
			MightyMenuSystem.Instance.GearRecycledPopupUI.ShowPopup(s_recycleResults);

			// The popup is hidden before the callback runs, so the caller sees it closed.
			HidePopup();
			m_onQuitCallback(true);
		}

		/*----------------------------------------------------------------------------------------*/
		public void OnNoTapped()
		{
			// Declining recycles nothing and only reports false to the caller.
			HidePopup();
			m_onQuitCallback(false);
		}
	}
}
