/*
 * Runs a loading screen. Start hides the progress texts and popups, picks the target scene from
 * the current level's game mode, fills in the quest and tip texts, and then starts a coroutine.
 * The coroutine waits, unloads the current preset variation, loads the quest's variation if it has
 * one, and finally asks MainProcess to load the chosen scene. If the variation still cannot be
 * found after loading, the menu scene is loaded instead.
 */
namespace WelroLor
{
	using System.Collections;
	using Rendavio;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Mighty load scene data class.
	/// </summary>
	public class MightyLoadSceneData : MonoBehaviourExtended
	{
		#region public members
		#endregion

		#region MonoBehaviour Methods
		/// <summary>
		/// The progress texts and popups start hidden; each is skipped when its reference is
		/// unassigned.
		/// </summary>
		void Start()
		{
			if (m_progressionText != null)
			{
				m_progressionText.enabled = false;
			}

			if (m_subProgressionInfoText != null)
			{
				m_subProgressionInfoText.enabled = false;
			}
			if (m_subProgressionInfoPercent != null)
			{
				m_subProgressionInfoPercent.enabled = false;
			}

			if (m_downloadPopUp != null)
			{
				m_downloadPopUp.gameObject.SetActive(false);
			}

			if (m_errorPopUp != null)
			{
				m_errorPopUp.gameObject.SetActive(false);
			}
			// Stays null unless a story level with a known descriptor is being loaded; a null
			// value makes the coroutine skip preset loading.
			string presetVariationGUID = null;
			// Only the default Game_Story target is remapped, and only when global data exists.
			// For example, a level whose GameMode is Rift turns Game_Story into Game_Rift. Any
			// other serialized m_sceneId is kept as it is.
			if (m_sceneId == ScenesIndex.Game_Story && SingletonMonoBehaviour< MightyGlobalData >.IsCreated())
			{
				var mightyGlobalData = SingletonMonoBehaviour< MightyGlobalData >.Instance;

				if (mightyGlobalData.CurrentLevelDesc != null)
				{
					if (mightyGlobalData.CurrentLevelDesc.GameMode == GameModes.Rift)
					{
						m_sceneId = ScenesIndex.Game_Rift;
					}
					else if (mightyGlobalData.CurrentLevelDesc.GameMode == GameModes.Tutorial)
					{
						m_sceneId = ScenesIndex.Game_Tutorial;
					}

					QuestData questData = mightyGlobalData.CurrentLevelDesc.Quest;
					presetVariationGUID = questData.PresetVariationInfoGUID;

					m_questNameText.text = questData.NameLocalizationId;
					m_dungeonNameText.text = questData.DescriptionLocalizationId;
					// Random.Range with int bounds excludes the upper bound, so the index stays in
					// 0..Length-1 for a non-empty tips array.
					m_tipsText.text = m_temporaryTips[Random.Range(0, m_temporaryTips.Length)];
				}
			}
			
			StartCoroutine(LoadSceneCoroutine(presetVariationGUID));
		}

		/// <summary>
		/// Must run as a coroutine, because it yields on a delay and on the preset variation load.
		/// </summary>
		private IEnumerator LoadSceneCoroutine(string presetVariationGUID)
		{
			yield return new WaitForSeconds(m_waitBeforeLoad);

			// The current variation is unloaded even when no new one is requested.
			MightyAssetBundleManager.Instance.UnloadCurrentPresetVariation();

			if (presetVariationGUID != null)
			{
				// Hands the sub-progress texts and the download and error popups to the asset
				// bundle manager during the load.
				yield return MightyAssetBundleManager.Instance.LoadPresetVariation(presetVariationGUID, m_subProgressionInfoText, m_subProgressionInfoPercent, m_downloadPopUp, m_errorPopUp);

				// A lookup that still returns null after the load counts as a failure, and the
				// target falls back to the menu scene.
				if (MightyAssetBundleManager.Instance.GetPresetVariation(presetVariationGUID) == null)
				{
					m_sceneId = ScenesIndex.Menu;
				}
			}
			// Runs last, after any variation load has finished, with m_progressionText passed in
			// for the main load.
			SingletonMonoBehaviour< MainProcess >.Instance.LoadScene(m_sceneId, m_progressionText);
		}
		#endregion

		#region private members
		/// <summary>
		/// Delay in seconds before any unloading or loading starts.
		/// </summary>
		[SerializeField]
		private float					m_waitBeforeLoad;

		[SerializeField]
		private Text					m_subProgressionInfoText;
		[SerializeField]
		private Text					m_subProgressionInfoPercent;
		[SerializeField]
		private MightyLoadingDownloadPopup m_downloadPopUp;
		[SerializeField]
		private MightyLoadingErrorPopup m_errorPopUp;

		[SerializeField]
		private Text					m_progressionText;
		[SerializeField]
		private Text					m_questNameText;
		[SerializeField]
		private Text					m_dungeonNameText;
		[SerializeField]
		private Text					m_tipsText;

		/// <summary>
		/// Target scene; the default Game_Story is the only value Start may replace based on the
		/// game mode.
		/// </summary>
		[SerializeField]
		ScenesIndex					m_sceneId = ScenesIndex.Game_Story;

		private string[]					m_temporaryTips = new string[]
		{
			"Tip: Make sure you upgrade your gear to get better stats!",
			"Tip: Check out the Shop to get awesome loot from magical chest!",
			"Tip: Skills are meant to work together – find the best combination which suits your playstyle.",
			"Tip: The weapon you equip defines your playstyle.",
			"Tip: Tap ANYWHERE on the screen to perform an attack.",
			"Tip: Skills refill as you attack enemies.",
			"Tip: Play Dungeons in harder difficulty modes to discover better loot!",
			"Tip: Some upgrades may require specific Materials hidden within specific Dungeons.",
			"Tip: Don’t forget to complete Daily Quest to get more XP and rewards!",
		};

		#endregion
	}
}
