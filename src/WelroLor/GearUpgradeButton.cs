/*
 * Sets up the gear upgrade button from the gear and the result of the upgrade check: the label
 * reads Upgrade or Rank up with the cost shown, and the button is clickable with the unlocked
 * material only when a click handler is passed. Initialize strips old listeners, picks the label
 * from the error case, then sets clickability. SetButtonActive can later toggle clickability and
 * material without touching the label or cost.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelroLor
{
	public class GearUpgradeButton : MonoBehaviour
	{
		/*----------------------------------------------------------------------------------------*/
		private static string s_upgradeCostFormat = "x{0}";

		/*----------------------------------------------------------------------------------------*/
		[SerializeField] Button UpgradeButton;
		[SerializeField] Text m_upgradeCostText;
		[SerializeField] Text m_buttonText;
		[SerializeField] Transform m_upgradeCostBackground;

		[SerializeField] Material m_lockedMaterial;
		[SerializeField] Material m_unlockedMaterial;
		[SerializeField] Image[] m_imagesAffectedByMaterial;
		/*----------------------------------------------------------------------------------------*/
		public bool Enabled { get { return UpgradeButton.enabled; } }

		/*----------------------------------------------------------------------------------------*/
		public void Initialize(Gear gear, MightyPlayerProfile.CanUpgradeGearError canUpgradeError, UnityAction onUsed)
		{
			// Cleared first so repeated Initialize calls never stack handlers; this also happens
			// on the early return below, leaving the button with no listener.
			UpgradeButton.onClick.RemoveAllListeners();

			if (canUpgradeError == MightyPlayerProfile.CanUpgradeGearError.TopUpgradeLevelReached)
			{
				// At the top upgrade level the button becomes a rank-up when the gear allows it;
				// otherwise the method returns with labels, enabled state and materials left as
				// they were.
				if (gear.CanRankUp())
				{
					SetupButtonUI_RankUp(gear);
				}
				else
				{
					// Nothing can be done with this gear.
					// no needs to update the UI
					return;
				}
			}
			else if(canUpgradeError == MightyPlayerProfile.CanUpgradeGearError.None)
			{
				SetupButtonUI_Upgrade(gear);
			}
			else if (canUpgradeError == MightyPlayerProfile.CanUpgradeGearError.NotEnoughCurrency)
			{
				// Lacking currency shows the same Upgrade label and cost as None; whether it can
				// be pressed depends only on onUsed.
				SetupButtonUI_Upgrade(gear);
			}
			else
			{
				// Any other error value throws.
				throw new Exception("Unknown MightyPlayerProfile.CanUpgradeGearError : " + canUpgradeError);
			}

			// A null handler leaves the button shown but disabled, with the locked material.
			if (onUsed != null)
			{
				UpgradeButton.enabled = true;
				UpgradeButton.onClick.AddListener(onUsed);
				SetMaterials(m_unlockedMaterial);
			}
			else
			{
				UpgradeButton.enabled = false;
				SetMaterials(m_lockedMaterial);
			}
		}

		/*----------------------------------------------------------------------------------------*/
		private void SetMaterials(Material material)
		{
			// An unassigned array skips the material change.
			if (m_imagesAffectedByMaterial == null)
			{
				return;
			}

			foreach (Image image in m_imagesAffectedByMaterial)
			{
				image.material = material;
			}
		}

		/*----------------------------------------------------------------------------------------*/
		private void SetupButtonUI_Upgrade(Gear gear)
		{
			m_buttonText.text = "Upgrade";
			m_upgradeCostBackground.gameObject.SetActive(true);

			UpdateGearUpgradeCostText(gear);
		}

		/*----------------------------------------------------------------------------------------*/
		private void SetupButtonUI_RankUp(Gear gear)
		{
			m_buttonText.text = "Rank up";
			m_upgradeCostBackground.gameObject.SetActive(true);

			UpdateGearUpgradeCostText(gear);
		}

		/*----------------------------------------------------------------------------------------*/
		private void UpdateGearUpgradeCostText(Gear gear)
		{
			// The cost is printed as a plain integer after an x, so a cost of 250 reads x250.
			m_upgradeCostText.text = string.Format(s_upgradeCostFormat, GearSystemData.ComputeUpgradeCost(gear).ToString("D"));
		}

		/*----------------------------------------------------------------------------------------*/
		public void SetButtonActive(bool active)
		{
			// Toggles the Button component itself, which is also what Enabled reports, and keeps
			// the material in step.
			UpgradeButton.enabled = active;
			SetMaterials(active ? m_unlockedMaterial : m_lockedMaterial);
		}

		/*----------------------------------------------------------------------------------------*/
		public Button UpgradeButtonReference
		{
			get { return UpgradeButton; }
		}
	}
}
