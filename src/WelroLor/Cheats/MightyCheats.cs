/*
 * Developer cheat registry: a static constructor scans this class's private static methods for
 * MightyCheatCodeMethodAttribute and builds one CheatCodeBundle per MightyCheatCode value. Each
 * bundle holds the code's activate, validation and is-active delegates plus its display name,
 * group and behavior type. Callers go through ActivateCheatCode, which runs the bundle's
 * validation delegate and then its activate delegate, logging any exception rather than letting it
 * escape; CheatCodeBundleList exposes the bundles for listing and state queries. The cheats change
 * the player profile (currency, experience, materials, stash, unlocks), end floors or stages, and
 * toggle invincibility, one-shot attack, no skill cooldown and no attack on the player, summon or
 * enemies. Many of them reach private fields and methods of game types by name through the
 * reflection helpers at the bottom, and the buff toggles rely on the MightyCheatsData asset loaded
 * once from Resources.
 */
#define MIGHTY_KEEP_ERRORS
#define MIGHTY_KEEP_WARNINGS

namespace WelroLor.Cheats
{
	using System;
	using System.Collections.Generic;

	using System.Reflection;

	using UnityEngine;

	using BehaviorDesigner.Runtime;

	using Rendavio;

	using Debug = global::Debug;

    public static class MightyCheats
    {
		/// <summary>
		/// Joined with CHEATS_DATA_RESOURCES_PATH in the static constructor to give the
		/// Resources.Load path "Cheats/CheatsData", so the folder constant must keep its trailing
		/// slash.
		/// </summary>
		public const string CHEATS_DATA_FILE_NAME = "CheatsData";
		public const string CHEATS_DATA_RESOURCES_PATH = "Cheats/";

		/// <summary>
		/// Formatted with the resources folder and file name this gives
		/// "Assets/Resources/Cheats/CheatsData.asset", the project path of the same asset that
		/// Resources.Load reads by its shorter path.
		/// </summary>
		public const string CHEATS_DATA_FULL_PATH = "Assets/Resources/{0}{1}.asset";

		/// <summary>
		/// Signatures that attributed methods are bound to with Delegate.CreateDelegate; a
		/// registered method with parameters or a different return type makes CreateDelegate throw
		/// during type initialization.
		/// </summary>
		public delegate void CheatCodeActivateMethod();
		public delegate bool CheatCodeValidationFunction();
		public delegate bool CheatCodeIsActiveFunction();

		/// <summary>
		/// Per-code record filled by the static constructor: one activate method, one optional
		/// validation function and one optional is-active function, plus the display data taken
		/// from the activate method's attribute.
		/// </summary>
		public class CheatCodeBundle
		{
			/// <summary>
			/// Set only when an activate method is registered; a bundle that has only validation or
			/// state methods keeps the enum's default value here.
			/// </summary>
			public MightyCheatCode CheatCode;

			/// <summary>
			/// Starts as the shared placeholder that throws, so activating a code with no
			/// registered method ends in ActivateCheatCode's catch as a logged error.
			/// </summary>
			public CheatCodeActivateMethod Activate = s_placeholderCheatActivateMethod;

			/// <summary>
			/// Defaults to always true, so a code without a registered validation method is always
			/// allowed to run.
			/// </summary>
			public CheatCodeValidationFunction IsValid = s_placeholderCheatValidateFunction;
			/// <summary>
			/// Defaults to always false; only Toggle cheats register a state method that replaces
			/// it.
			/// </summary>
			public CheatCodeIsActiveFunction IsActive = s_placeholderCheatIsActiveFunction;

			/// <summary>
			/// Filled from the attribute, already formatted, e.g. "Add 1000 unit(s) of soft
			/// currency"; stays empty for codes with no activate method.
			/// </summary>
			public string CheatName = string.Empty;
			public string CheatGroup = string.Empty;

			/// <summary>
			/// Button or Toggle as passed to the attribute; Button when the attribute leaves it
			/// out.
			/// </summary>
			public MightyCheatCodeBehaviorType CheatBehaviorType;
		}

		/// <summary>
		/// Loaded once at the end of the static constructor; null when the asset is missing, in
		/// which case the invincibility and one-shot helpers warn or report inactive instead of
		/// touching buffs.
		/// </summary>
		private static MightyCheatsData m_CheatsData;

		/// <summary>
		/// Static field initializers run before the static constructor body, so these placeholders
		/// are already assigned when the constructor creates the bundles whose field initializers
		/// copy them.
		/// </summary>
		private static CheatCodeActivateMethod s_placeholderCheatActivateMethod = () => { throw new Exception("Not implemented!"); };
		private static CheatCodeValidationFunction s_placeholderCheatValidateFunction = () => { return true; };
		private static CheatCodeIsActiveFunction s_placeholderCheatIsActiveFunction = () => { return false; };
		
		/// <summary>
		/// Indexed by the integer value of MightyCheatCode; holds exactly one bundle per enum value
		/// after type initialization.
		/// </summary>
		private static CheatCodeBundle[] s_cheatCodeBundleList = null;

		// Number of units obtained when using the add a small (resp. medium, large, xlarge) quantity of game currency cheat code.
		private const string CHEAT_ADD_SOFT_CURRENCY_LABEL = "Add {0} unit(s) of soft currency";
		/// <summary>
		/// Amounts passed both to the currency helpers and, as name parameters, to the attributes,
		/// so the menu label and the granted amount come from the same constant.
		/// </summary>
		public const uint SOFT_CURRENCY_QUANTITY_SMALL = 1000;
		public const uint SOFT_CURRENCY_QUANTITY_MEDIUM = 10000;
		public const uint SOFT_CURRENCY_QUANTITY_LARGE = 100000;
		public const uint SOFT_CURRENCY_QUANTITY_XLARGE = 1000000;

		// Number of units obtained when using the add a small (resp. medium, large) quantity of gem currency cheat code.
		private const string CHEAT_ADD_HARD_CURRENCY_LABEL = "Add {0} unit(s) of hard currency";
		public const uint HARD_CURRENCY_QUANTITY_SMALL = 1000;
		public const uint HARD_CURRENCY_QUANTITY_MEDIUM = 10000;
		public const uint HARD_CURRENCY_QUANTITY_LARGE = 100000;
		
		// Number of units obtained when using the add a small (resp. medium, large) quantity of rift currency cheat code.
		private const string CHEAT_ADD_RIFT_CURRENCY_LABEL = "Add {0} unit(s) of rift currency";
		public const uint RIFT_CURRENCY_QUANTITY_SMALL = 1000;
		public const uint RIFT_CURRENCY_QUANTITY_MEDIUM = 10000;
		public const uint RIFT_CURRENCY_QUANTITY_LARGE = 100000;

		// Number of units obtained when using the add a small (resp. medium, large) quantity of experience cheat code.
		private const string CHEAT_ADD_EXPERIENCE_LABEL = "Add {0} unit(s) of experience";
		public const uint EXPERIENCE_QUANTITY_SMALL = 1000;
		public const uint EXPERIENCE_QUANTITY_MEDIUM = 10000;
		public const uint EXPERIENCE_QUANTITY_LARGE = 100000;

		// Number of units obtained when using the add a large range of materials cheat code.
		private const string CHEAT_ADD_MATERIALS_LABEL = "Add {0} unit(s) of each material (for each rarity)";
		/// <summary>
		/// Added to every rarity and type cell by the materials cheat, and also the per-enemy
		/// multiplier for rift experience in CompleteRiftStage.
		/// </summary>
		public const uint MATERIAL_QUANTITY = 10;
		
        static MightyCheats()
        {
			// Bundles are indexed by the enum's integer value, so the values must run from 0 to
			// count-1; with 20 values, an attribute naming a code whose value is 20 or more
			// reaches the out-of-range throw below.
			int cheatCodeCount = Enum.GetValues(typeof(MightyCheatCode)).Length;

			s_cheatCodeBundleList = new CheatCodeBundle[cheatCodeCount];

			for (int i = 0; i < cheatCodeCount; i++)
			{
				// Every slot gets a bundle with placeholder delegates, so lookups by code never
				// meet a null bundle even for codes no method registers.
				s_cheatCodeBundleList[i] = new CheatCodeBundle();
			}

			Type cheatsType = typeof(MightyCheats);
			// Only private static methods are scanned. A cheat, validation or state method made
			// public or instance is never registered.
			BindingFlags methodFlags = BindingFlags.Static | BindingFlags.NonPublic;

			// GetMethods does not guarantee an order, so if two methods register the same role for
			// one code, which delegate ends up in the bundle is not fixed.
			MethodInfo[] attributedMethodList = cheatsType.GetMethods(methodFlags);
			
			foreach (MethodInfo method in attributedMethodList)
			{
				// AllowMultiple lets one method carry several attributes, e.g.
				// _CanAddQuantityOfSoftCurrency is registered as the validation function of four
				// codes; this inner loop handles each attribute separately.
				foreach (MightyCheatCodeMethodAttribute attribute in method.GetCustomAttributes(typeof(MightyCheatCodeMethodAttribute), true) as MightyCheatCodeMethodAttribute[])
				{
					int cheatCodeIdentifier = (int)attribute.m_cheatCode;
					
					if (cheatCodeIdentifier >= 0 && cheatCodeIdentifier < cheatCodeCount)
					{
						CheatCodeBundle cheatCodeBundle = s_cheatCodeBundleList[cheatCodeIdentifier];

						// The validation flag is tested first, so an attribute with both flags set
						// registers a validation function, not a state function.
						if (attribute.m_isValidationMethod)
						{
							cheatCodeBundle.IsValid = (CheatCodeValidationFunction)Delegate.CreateDelegate(typeof(CheatCodeValidationFunction), method);
						}
						else if (attribute.m_isActiveMethod)
						{
							cheatCodeBundle.IsActive = (CheatCodeIsActiveFunction)Delegate.CreateDelegate(typeof(CheatCodeIsActiveFunction), method);
						}
						else
						{
							// Only the activate registration copies name, group and behavior type,
							// since only the display constructor of the attribute fills them.
							cheatCodeBundle.CheatCode = attribute.m_cheatCode;
							cheatCodeBundle.CheatName = attribute.m_cheatName;
							cheatCodeBundle.CheatGroup = attribute.m_cheatGroup;
							cheatCodeBundle.CheatBehaviorType = attribute.m_cheatBehaviorType;

							cheatCodeBundle.Activate = (CheatCodeActivateMethod)Delegate.CreateDelegate(typeof(CheatCodeActivateMethod), method);
						}
					}
					else
					{
						// Thrown inside the static constructor, this surfaces as a
						// TypeInitializationException on first use of MightyCheats, and the class
						// stays unusable for the rest of the run.
						throw new ArgumentOutOfRangeException("attribute has a m_cheatCode out of range");
					}
				}
			}

			// Resources.Load returns null when no MightyCheatsData asset exists at that path;
			// m_CheatsData then stays null.
			m_CheatsData = Resources.Load<MightyCheatsData>(string.Format("{0}{1}", CHEATS_DATA_RESOURCES_PATH, CHEATS_DATA_FILE_NAME));
        }

		/// <summary>
		/// Activate a given cheat code.
		/// </summary>
		/// /// <param name="cheatCode">Cheat code to activate.</param>
		public static void ActivateCheatCode(MightyCheatCode cheatCode)
		{
			// The try covers both the validation call and the activation, so a throwing validation
			// function is logged the same way as a throwing cheat.
			try
			{
				if (CanActivateCheatCode(cheatCode))
				{
					_ActivateCheatCode(cheatCode);
				}
			}
			catch (Exception exception)
			{
				// Unlike the handlers inside individual cheats, this one appends the stack trace
				// to the logged message.
				Debug.LogError("Cheat code " + cheatCode.ToString() + " raised an exception: " + exception.Message + exception.StackTrace);
			}
		}

		/// <summary>
		/// Can we activate a given cheat code ?
		/// </summary>
		/// /// <param name="cheatCode">Cheat code we need to check.</param>
		public static bool CanActivateCheatCode(MightyCheatCode cheatCode)
		{
			// No bounds check: a value outside the enum's range throws IndexOutOfRangeException
			// here, which ActivateCheatCode catches but a direct caller does not.
			return s_cheatCodeBundleList[(int)cheatCode].IsValid();
		}

		/// <summary>
		/// Returns the internal array itself, so writing a bundle or its delegates through it
		/// changes the registration for every caller.
		/// </summary>
		public static CheatCodeBundle[] CheatCodeBundleList
		{
			get
			{
				return s_cheatCodeBundleList;
			}
		}
		
		/// <summary>
		/// Runs the activate delegate with no validation; ActivateCheatCode checks
		/// CanActivateCheatCode first.
		/// </summary>
		private static void _ActivateCheatCode(MightyCheatCode cheatCode)
		{
			s_cheatCodeBundleList[(int)cheatCode].Activate();
		}

		#region Unlock castles
		// Unlock all Castles and all Quests.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.UnlockAllCastleAllQuest, "Unlock all castles all quests", "Quests")]
		private static void UnlockAllCastleAllQuest()
		{
			// First flag unlocks every quest of each castle; difficulty stays at the first value
			// only.
			UnlockAllCastle(true, false);
		}

		// Unlock all Castles and all Quests for all difficulties.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.UnlockAllCastleAllQuestAllDifficulty, "Unlock all castles, all quests for all difficulties", "Quests")]
		private static void UnlockAllCastleAllQuestAllDifficulty()
		{
			UnlockAllCastle(true, true);
		}

		// Unlock all Castle only.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.UnlockAllCastleAllDifficulty, "Unlock all castles for all difficulties", "Quests")]
		private static void UnlockAllCastleAllDifficulty()
		{
			UnlockAllCastle(false, true);
		}

		/// <summary>
		/// One validation function serves all three unlock codes, each named by its own attribute.
		/// </summary>
		[MightyCheatCodeMethodAttribute(MightyCheatCode.UnlockAllCastleAllQuestAllDifficulty, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.UnlockAllCastleAllQuest, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.UnlockAllCastleAllDifficulty, true)]
		private static bool _CanUnlockCastle()
		{
			// Checks only StoryData; UnlockAllCastle also needs PlayerProfile and
			// SaveManager.Instance.
			return null != SingletonMonoBehaviour<MightyGlobalData>.Instance.StoryData;
		}
		
		/// <summary>
		/// Walks every castle in StoryData, unlocks it if needed, then unlocks a block of quests by
		/// difficulty on the player profile, saves the profile and refreshes the menu if one
		/// exists.
		/// </summary>
		private static void UnlockAllCastle(bool shouldUnlockAllQuest = false, bool shouldUnlockAllDifficulty = false)
		{
			MightyGlobalData gameSettings = SingletonMonoBehaviour<MightyGlobalData>.Instance;
			MightyPlayerProfile playerProfile = gameSettings.PlayerProfile;
			StoryData storyData = gameSettings.StoryData;
			
			for (int castleIndex = 0; castleIndex < storyData.CastleList.Count; castleIndex++)
			{
				CastleData castle = storyData.GetCastle(castleIndex);
				// Already-unlocked castles and quests are skipped, so repeated use only adds what
				// is missing.
				if (!playerProfile.IsStoryCastleUnlocked(castle.CastleId))
				{
					playerProfile.UnlockStoryCastle(castle);
				}

				// Without shouldUnlockAllQuest only quest index 0 is touched.
				int defaultQuestNumber = 1;
				if (shouldUnlockAllQuest)
				{
					defaultQuestNumber = castle.Quests.Count;
				}

				int difficultyNumber = 1;
				if (shouldUnlockAllDifficulty)
				{
					// The cast back to StoryCastleDifficulty below assumes the difficulties are
					// numbered 0 to COUNT-1.
					difficultyNumber = (int)StoryCastleDifficulty.COUNT;
				}

				// With both flags, a castle of 5 quests and a COUNT of 3 gives 15 checks; with
				// neither flag only quest 0 at difficulty 0 is checked.
				for (int questIndex = 0; questIndex < defaultQuestNumber; questIndex++)
				{
					for (int difficultyIndex = 0; difficultyIndex < difficultyNumber; difficultyIndex++)
					{
						if (!playerProfile.IsStoryQuestUnlocked(castle.CastleId, (StoryCastleDifficulty)difficultyIndex, questIndex))
						{
							playerProfile.UnlockStoryQuest(castle.CastleId, (StoryCastleDifficulty)difficultyIndex, questIndex);
						}
					}
				}
			}
			
			// Saved once after all castles are processed rather than per unlock.
			SaveManager.Instance.Save(playerProfile, true);
			
			// Guarded by IsCreated so the cheat also runs in scenes without the menu system.
			if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
			{
				MightyMenuSystem.Instance.UpdateFromPlayerProfile();
			}
		}
		#endregion
		
		#region Quantity of stuff to stash

		// Add 100 stuff to stash.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.Add100StuffsToStash, "Add 100 stuff to stash", "Stash")]
		private static void Add100StuffsToStash()
		{
			// No validation method is registered for this code, so the placeholder allows it
			// whenever it is activated.
			MightyPlayerProfileTools.GenerateRandomStuff(100);

			if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
			{
				MightyMenuSystem.Instance.UpdateFromPlayerProfile();
			}
		}

		// Add ALL stuff visuals to the stash.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddAllStuffVisualsToStash, "Add ALL stuff visuals to stash", "Stash")]
		private static void AddAllStuffVisualsToStash()
		{
			MightyPlayerProfileTools.GenerateAllStuffVisuals();
			
			if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
			{
				MightyMenuSystem.Instance.UpdateFromPlayerProfile();
			}
		}

		/// <summary>
		/// The only validation registered for the visuals cheat; the 100-items cheat above has
		/// none.
		/// </summary>
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddAllStuffVisualsToStash, true)]
		private static bool CanAddAllStuffVisualsToStash()
		{
			return SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile != null;
		}

		// Upgrade all equipped stuff to maximum potential.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.UpgradeAllEquippedStuffToMaxPotential, "Upgrade all equipped stuff to maximum potential", "Stash")]
		private static void UpgradeAllEquippedStuffToMaxPotential()
		{
			// Walks every GearSlot value from Helmet up to but not including Count.
			for (GearSlot gearSlot = GearSlot.Helmet; gearSlot < GearSlot.Count; ++gearSlot)
			{
				Gear gear = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.GetEquippedGear(gearSlot);
				// Empty slots return null and are skipped.
				if (gear != null)
				{
					// The rank is set first, then Upgrade repeats until CanUpgrade reports false,
					// then the affix level is raised.
					gear.RankLevel = gear.GetBestRankUpLevel();
					while (gear.CanUpgrade())
					{
						gear.Upgrade();
					}
					gear.AffixLevel = gear.AffixLevelMax;
					
					// Scores are recomputed once per gear, after all three changes.
					gear.UpdateGearScores();
				}
			}
			
			// Saved once after every slot is processed.
			SaveManager.Instance.Save(SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile, true);

			if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
			{
				MightyMenuSystem.Instance.UpdateFromPlayerProfile();
			}
		}
		#endregion

		#region Quantity of game resources
		#region Soft currency
		// Add a small quantity of soft currency.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddSmallQuantityOfSoftCurrency, "Add {0} unit(s) of soft currency", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { SOFT_CURRENCY_QUANTITY_SMALL })]
		private static void Cheat_AddSmallQuantityOfSoftCurrency()
		{
			AddQuantityOfSoftCurrency(SOFT_CURRENCY_QUANTITY_SMALL);
		}

		// Add a medium quantity of soft currency.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddMediumQuantityOfSoftCurrency, "Add {0} unit(s) of soft currency", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { SOFT_CURRENCY_QUANTITY_MEDIUM })]
		private static void Cheat_AddMediumQuantityOfSoftCurrency()
		{
			AddQuantityOfSoftCurrency(SOFT_CURRENCY_QUANTITY_MEDIUM);
		}
		
		// Add a large quantity of soft currency.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddLargeQuantityOfSoftCurrency, "Add {0} unit(s) of soft currency", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { SOFT_CURRENCY_QUANTITY_LARGE })]
		private static void Cheat_AddLargeQuantityOfSoftCurrency()
		{
			AddQuantityOfSoftCurrency(SOFT_CURRENCY_QUANTITY_LARGE);
		}

		// Add a xlarge quantity of soft currency.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddXLargeQuantityOfSoftCurrency, "Add {0} unit(s) of soft currency", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { SOFT_CURRENCY_QUANTITY_XLARGE })]
		private static void Cheat_AddXLargeQuantityOfSoftCurrency()
		{
			AddQuantityOfSoftCurrency(SOFT_CURRENCY_QUANTITY_XLARGE);
		}

		/// <summary>
		/// One validation function covers all four soft currency codes.
		/// </summary>
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddMediumQuantityOfSoftCurrency, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddLargeQuantityOfSoftCurrency, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddSmallQuantityOfSoftCurrency, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddXLargeQuantityOfSoftCurrency, true)]
		private static bool _CanAddQuantityOfSoftCurrency()
		{
			return SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile != null;
		}
		
		/// <summary>
		/// Each currency wrapper only picks the MightyCurrencyType and forwards to
		/// AddQuantityOfCurrency.
		/// </summary>
		private static void AddQuantityOfSoftCurrency(uint quantityOfSoftCurrency)
		{
			AddQuantityOfCurrency(MightyCurrencyType.Soft, quantityOfSoftCurrency);
		}
		#endregion

		#region Hard currency
		// Add a small quantity of hard currency.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddSmallQuantityOfHardCurrency, "Add {0} unit(s) of hard currency", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { HARD_CURRENCY_QUANTITY_SMALL })]
		private static void Cheat_AddSmallQuantityOfHardCurrency()
		{
			AddQuantityOfHardCurrency(HARD_CURRENCY_QUANTITY_SMALL);
		}

		// Add a medium quantity of hard currency.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddMediumQuantityOfHardCurrency, "Add {0} unit(s) of hard currency", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { HARD_CURRENCY_QUANTITY_MEDIUM })]
		private static void Cheat_AddMediumQuantityOfHardCurrency()
		{
			AddQuantityOfHardCurrency(HARD_CURRENCY_QUANTITY_MEDIUM);
		}
		
		// Add a large quantity of hard currency.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddLargeQuantityOfHardCurrency, "Add {0} unit(s) of hard currency", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { HARD_CURRENCY_QUANTITY_LARGE })]
		private static void Cheat_AddLargeQuantityOfHardCurrency()
		{
			AddQuantityOfHardCurrency(HARD_CURRENCY_QUANTITY_LARGE);
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddSmallQuantityOfHardCurrency, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddLargeQuantityOfHardCurrency, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddMediumQuantityOfHardCurrency, true)]
		private static bool _CanAddQuantityOfHardCurrency()
		{
			return SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile != null;
		}
		
		/// <summary>
		/// Maps hard currency to MightyCurrencyType.Hard.
		/// </summary>
		private static void AddQuantityOfHardCurrency(uint quantityOfHardCurrency)
		{
			AddQuantityOfCurrency(MightyCurrencyType.Hard, quantityOfHardCurrency);
		}
		#endregion

		#region Rift currency
		// Add a small quantity of rift currency.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddSmallQuantityOfRiftCurrency, "Add {0} unit(s) of rift currency", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { RIFT_CURRENCY_QUANTITY_SMALL })]
		private static void Cheat_AddSmallQuantityOfRiftCurrency()
		{
			AddQuantityOfRiftCurrency(RIFT_CURRENCY_QUANTITY_SMALL);
		}

		// Add a medium quantity of rift currency.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddMediumQuantityOfRiftCurrency, "Add {0} unit(s) of rift currency", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { RIFT_CURRENCY_QUANTITY_MEDIUM })]
		private static void Cheat_AddMediumQuantityOfRiftCurrency()
		{
			AddQuantityOfRiftCurrency(RIFT_CURRENCY_QUANTITY_MEDIUM);
		}
		
		// Add a large quantity of rift currency.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddLargeQuantityOfRiftCurrency, "Add {0} unit(s) of rift currency", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { RIFT_CURRENCY_QUANTITY_LARGE })]
		private static void Cheat_AddLargeQuantityOfRiftCurrency()
		{
			AddQuantityOfRiftCurrency(RIFT_CURRENCY_QUANTITY_LARGE);
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddLargeQuantityOfRiftCurrency, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddMediumQuantityOfRiftCurrency, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddSmallQuantityOfRiftCurrency, true)]
		private static bool _CanAddQuantityOfRiftCurrency()
		{
			return SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile != null;
		}
		
		private static void AddQuantityOfRiftCurrency(uint quantityOfRiftCurrency)
		{
			// The rift cheats add MightyCurrencyType.Shard.
			AddQuantityOfCurrency(MightyCurrencyType.Shard, quantityOfRiftCurrency);
		}
		#endregion

		#region Experience
		// Add a small quantity of experience.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddSmallQuantityOfExperience, "Add {0} unit(s) of experience", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { EXPERIENCE_QUANTITY_SMALL })]
		private static void Cheat_AddSmallQuantityOfExperience()
		{
			AddQuantityOfExperience(EXPERIENCE_QUANTITY_SMALL);
		}

		// Add a medium quantity of experience.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddMediumQuantityOfExperience, "Add {0} unit(s) of experience", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { EXPERIENCE_QUANTITY_MEDIUM })]
		private static void Cheat_AddMediumQuantityOfExperience()
		{
			AddQuantityOfExperience(EXPERIENCE_QUANTITY_MEDIUM);
		}
		
		// Add a large quantity of experience.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddLargeQuantityOfExperience, "Add {0} unit(s) of experience", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { EXPERIENCE_QUANTITY_LARGE })]
		private static void Cheat_AddLargeQuantityOfExperience()
		{
			AddQuantityOfExperience(EXPERIENCE_QUANTITY_LARGE);
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddSmallQuantityOfExperience, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddLargeQuantityOfExperience, true)]
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddMediumQuantityOfExperience, true)]
		private static bool _CanAddQuantityOfExperience()
		{
			return SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile != null;
		}
		
		private static void AddQuantityOfExperience(uint quantityOfExperience)
		{
			// Experience goes through RewardExperience rather than a direct write, and only the
			// experience UI is refreshed.
			SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Experience.RewardExperience(quantityOfExperience);

			if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
			{
				MightyMenuSystem.Instance.UpdateExperienceUI();
			}
		}
		#endregion

		#region Materials
		// Add a large range of materials.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddLargeRangeOfMaterials, "Add {0} unit(s) of each material (for each rarity)", "Resources", MightyCheatCodeBehaviorType.Button, new object[] { MATERIAL_QUANTITY })]
		private static void Cheat_AddLargeRangeOfMaterials()
		{
			AddLargeRangeOfMaterials();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.AddLargeRangeOfMaterials, true)]
		private static bool _CanAddLargeRangeOfMaterials()
		{
			return SingletonMonoBehaviour<MightyGlobalData>.IsCreated() && SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile != null;
		}
		
		private static void AddLargeRangeOfMaterials()
		{
			// Materials is read as a two-dimensional array indexed by rarity first, then type.
			uint[,] materials = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.Materials;

			// Bounds come from the array itself, so the loops follow any change in the number of
			// rarities or types; 3 rarities by 4 types gives 12 cells and 120 units in total.
			for (int materialRarity = materials.GetLowerBound(0); materialRarity <= materials.GetUpperBound(0); materialRarity++)
			{
				for (int materialType = materials.GetLowerBound(1); materialType <= materials.GetUpperBound(1); materialType++)
				{
					// In the default unchecked context a cell already within 10 of uint.MaxValue
					// wraps around to a small value.
					materials[materialRarity, materialType] += MATERIAL_QUANTITY;
				}
			}
		}
		#endregion
		#endregion

		#region Dungeon
		// Complete mission.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.CompleteStage, "Complete stage", "Game")]
		private static void CHEAT_CompleteStage()
		{
			// Wrapper so the attribute's activate method stays separate from the CompleteStage
			// logic that CompleteFloor also calls.
			CompleteStage();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.CompleteStage, true)]
		private static bool _CanCompleteStage()
		{
			// Only checks that the game singleton exists; the game mode and systems are checked
			// inside CompleteStage.
			return SingletonMonoBehaviour<MightyBaseGame>.IsCreated();
		}

		// Complete mission without killing enemies.
		private static void CompleteStage()
		{
			try
			{
				MightyBaseGame baseGame = SingletonMonoBehaviour<MightyBaseGame>.Instance;
				
				GameModes gameMode = GameModes.Story;
				// The private m_gameMode must be declared exactly as GameModes, or the helper
				// throws; the Story default is overwritten on success.
				GetInstanceFieldValue<MightyBaseGame, GameModes>(baseGame, "m_gameMode", ref gameMode);
				
				// Modes other than Story and Rift fall through and the cheat does nothing.
				switch (gameMode)
				{
					case GameModes.Story:
					{
						CompleteStoryStage(baseGame);
						break;
					}

					case GameModes.Rift:
					{
						CompleteRiftStage(baseGame);
						break;
					}
				}
			}
			catch (Exception exception)
			{
				// Caught here, so ActivateCheatCode never sees these failures and the log carries
				// only the message.
				Debug.LogError("Cheat code " + MightyCheatCode.CompleteStage.ToString() + " raised an exception: " + exception.Message);
			}
		}

		private static void CompleteStoryStage(MightyBaseGame game)
		{
			// The shared game system singleton must be the story subtype; anything else ends in
			// the InvalidCastException below.
			MightyStoryGameSystem storyGameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance as MightyStoryGameSystem;
			if (storyGameSystem == null)
			{
				throw new InvalidCastException(
					string.Format(
						"[{0}] Game system not of expected type. Instance type: {1}. Game system type: {2}. Expected game system type: {3}.",
						"Cheat",
						game.GetType().Name,
						SingletonMonoBehaviour<WelroLorSystem>.Instance.GetType().Name,
						typeof(MightyStoryGameSystem).Name));
			}

			StoryRewardPack rewardPack = storyGameSystem.RewardPack;
			// The pack is emptied before gathering so it holds only the drops that are still
			// undistributed.
			storyGameSystem.RewardPack.Clear();

			// Every undistributed drop list, whatever its key, is gathered into the pack.
			foreach (System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.List<Drop>> dropPair in storyGameSystem.DropManager.UndistributedDrops)
			{
				System.Collections.Generic.List<Drop> dropList = dropPair.Value;

				for (int dropIndex = 0; dropIndex < dropList.Count; ++dropIndex)
				{
					rewardPack.GatherDrop(dropList[dropIndex]);
				}
			}
			
			List<StoryObjective> objectiveList = storyGameSystem.ObjectiveManager.CurrentObjectives;
			
			// Each current objective is replaced by a copy with no conditions, leaving the
			// original objects untouched.
			for (int objectiveIndex = objectiveList.Count - 1; objectiveIndex >= 0; objectiveIndex--)
			{
				StoryObjective objective = objectiveList[objectiveIndex];
				// The clone is shallow and shares the original's condition list, so a new empty
				// list is assigned instead of clearing the shared one, which would also empty the
				// original.
				StoryObjective clonedObjective = CloneScriptableObject<StoryObjective>(objective);
				List<I_Condition> conditionList = new List<I_Condition>();
				SetInstanceFieldValue<StoryObjective, List<I_Condition>>(clonedObjective, "m_conditionList", conditionList);
				// Removing and inserting at the same index replaces the entry in place, so indices
				// of the objectives still to visit do not shift.
				objectiveList.RemoveAt(objectiveIndex);
				objectiveList.Insert(objectiveIndex, clonedObjective);
			}

			WelroLorModeLogic gameModeFSM = null;
			// The state machine lives in a private field of MightyBaseGame declared exactly as
			// WelroLorModeLogic.
			GetInstanceFieldClassValue<MightyBaseGame, WelroLorModeLogic>(game, "m_gameModeFSM", out gameModeFSM);
			
			StoryModeLogic storyModeLogic = gameModeFSM as StoryModeLogic;
			if (storyModeLogic == null)
			{
				throw new InvalidCastException(
					string.Format(
						"[{0}] Game mode logic not of expected type. Instance type: {1}. Game mode logic type: {2}. Expected game mode logic type: {3}.",
						"Cheat",
						game.GetType().Name,
						gameModeFSM.GetType().Name,
						typeof(StoryModeLogic).Name));
			}

			// Moves the story state machine straight to PrepareEndGame after the rewards and
			// objectives are prepared.
			storyModeLogic.Start(WelroLorStates.PrepareEndGame);

		}
		private static void CompleteRiftStage(MightyBaseGame game)
		{
			MightyRiftGameSystem riftGameSystem = SingletonMonoBehaviour<WelroLorSystem>.Instance as MightyRiftGameSystem;
			if (riftGameSystem == null)
			{
				throw new InvalidCastException(
					string.Format(
						"[{0}] Game system not of expected type. Instance type: {1}. Game system type: {2}. Expected game system type: {3}.",
						"Cheat",
						game.GetType().Name,
						SingletonMonoBehaviour<WelroLorSystem>.Instance.GetType().Name,
						typeof(MightyRiftGameSystem).Name));
			}
			uint defeatedCount = 0;
			// Both private counters must be declared exactly as uint; copying the total into the
			// defeated count records every enemy as defeated.
			GetInstanceFieldValue(riftGameSystem, "m_EnemyCount", ref defeatedCount);
			SetInstanceFieldValue(riftGameSystem, "m_DefeatedEnemyCount", defeatedCount);

			StoryRewardPack rewardPack = riftGameSystem.RewardPack;
			// As in the story path, the pack is cleared before all undistributed drops are
			// gathered.
			rewardPack.Clear();

			foreach (System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.List<Drop>> dropPair in riftGameSystem.DropManager.UndistributedDrops)
			{
				System.Collections.Generic.List<Drop> dropList = dropPair.Value;
				for (int dropIndex = 0; dropIndex < dropList.Count; ++dropIndex)
				{
					rewardPack.GatherDrop(dropList[dropIndex]);
				}
			}

			// Experience is the dungeon's enemy count times MATERIAL_QUANTITY: 25 enemies give
			// 250.
			rewardPack.Experience = (uint)(game.CurrentLevel.Dungeon.EnemyCount * MATERIAL_QUANTITY);
			
			WelroLorModeLogic gameModeFSM = null;
			GetInstanceFieldClassValue<MightyBaseGame, WelroLorModeLogic>(game, "m_gameModeFSM", out gameModeFSM);
			
			RiftModeLogic riftModeLogic = gameModeFSM as RiftModeLogic;
			if (riftModeLogic == null)
			{
				throw new InvalidCastException(
					string.Format(
						"[{0}] Game mode logic not of expected type. Instance type: {1}. Game mode logic type: {2}. Expected game mode logic type: {3}.",
						"Cheat",
						game.GetType().Name,
						gameModeFSM.GetType().Name,
						typeof(RiftModeLogic).Name));
			}

			// Same ending as the story path, through the rift state machine.
			riftModeLogic.Start(WelroLorStates.PrepareEndGame);
		}

		// Complete floor without killing enemies.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.CompleteFloor, "Complete floor", "Game")]
		private static void CHEAT_CompleteFloor()
		{
			CompleteFloor();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.CompleteFloor, true)]
		private static bool _CanCompleteFloor()
		{
			// Same check as the stage cheat; level and floor data are read inside CompleteFloor.
			return SingletonMonoBehaviour<MightyBaseGame>.IsCreated();
		}

		// Complete floor without killing enemies.
		private static void CompleteFloor()
		{
			try
			{
				EmptyMightyLevel currentLevel = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;

				// With 3 floors the last index is 2. Being on that floor completes the whole stage
				// instead.
				int lastFloorIndex = currentLevel.Dungeon.Floors.Count - 1;
				// With no floors lastFloorIndex is -1, so the index comparison picks the teleport
				// branch for any current floor of 0 or more.
				int currentFloor = currentLevel.CurrentFloorIndex;

				if (currentFloor == lastFloorIndex)
				{
					CompleteStage();
				}
				else
				{
					// Throws InvalidCastException if the current level is not a MightyLevel; the
					// catch below logs it.
					MightyLevel level = (MightyLevel)SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;

					// The method is looked up by name on MightyLevel, so an overloaded
					// OnTeleportOutComplete would make GetMethod throw an AmbiguousMatchException.
					MethodInfo method = GetInstanceMethod(level, "OnTeleportOutComplete");
					// new object[1] passes one null argument, so the invoked method must take
					// exactly one parameter that accepts null.
					method.Invoke(level, new object[1]);
					
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.CompleteFloor.ToString() + " raised an exception: " + exception.Message);
			}
		}
		#endregion

		#region Character
		#region Kill
		// Kill floor enemies.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.KillFloorEnemies, "Kill floor enemies", "Game")]
		private static void CHEAT_KillFloorEnemies()
		{
			KillFloorEnemies();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.KillFloorEnemies, true)]
		private static bool _CanKillFloorEnemies()
		{
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated();
		}

		private static void KillFloorEnemies()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;

				Dictionary<ushort, GameCharacter> characterList = null;
				// The private m_characters dictionary must be declared exactly as
				// Dictionary<ushort, GameCharacter>.
				GetInstanceFieldClassValue<WelroLorEntitiesManager, Dictionary<ushort, GameCharacter>>(gameEntitiesManager, "m_characters", out characterList);

				if (characterList == null)
				{
					return;
				}
				
				// One report instance is passed by reference to every hit.
				AttackReport report = new AttackReport();

				// If a Hit call changes the dictionary while it is being enumerated, the foreach
				// throws; the catch logs it and the remaining enemies are not hit.
				foreach (KeyValuePair<ushort, GameCharacter> characterPair in characterList)
				{
					GameCharacter gameCharacter = characterPair.Value;

					// Only characters on the Monster side are hit; the player and summons are left
					// alone.
					if (gameCharacter.TargetComponent.CharacterSide == TargetableSide.Monster)
					{
						// Two hits of float.MaxValue, one physical and one magical, with the other
						// arguments fixed at true, 0 and 0.
						gameCharacter.Hit(
							ActionEffectTypes.Physical,
							float.MaxValue,
							true,
							0,
							0,
							ref report);

						gameCharacter.Hit(
							ActionEffectTypes.Magical,
							float.MaxValue,
							true,
							0,
							0,
							ref report);
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.KillFloorEnemies.ToString() + " raised an exception: " + exception.Message);
			}
		}

		// Kill player.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.KillPlayer, "Kill player", "Game")]
		private static void CHEAT_KillPlayer()
		{
			// No try here: a failure reaches ActivateCheatCode's catch, which logs it with the
			// stack trace.
			AttackReport report = new AttackReport();

			SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer.Hit(
				ActionEffectTypes.Physical,
				float.MaxValue,
				true,
				0,
				0,
				ref report);

			SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer.Hit(
				ActionEffectTypes.Magical,
				float.MaxValue,
				true,
				0,
				0,
				ref report);
		}

		/// <summary>
		/// Only checks that the manager exists; HumanPlayer is not checked.
		/// </summary>
		[MightyCheatCodeMethodAttribute(MightyCheatCode.KillPlayer, true)]
		private static bool _CanKillPlayer()
		{
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated();
		}
		#endregion

		#region Invincible
		// Player can't receive any damages.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.PlayerInvincible, "Invincible player", "Game", MightyCheatCodeBehaviorType.Toggle)]
		private static void CHEAT_PlayerInvincible()
		{
			TogglePlayerInvincibility();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.PlayerInvincible, true)]
		private static bool _CanTogglePlayerInvincibility()
		{
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated();
		}

		/// <summary>
		/// Second constructor with (false, true) registers this as the state function the bundle's
		/// IsActive returns.
		/// </summary>
		[MightyCheatCodeMethodAttribute(MightyCheatCode.PlayerInvincible, false, true)]
		private static bool IsPlayerInvincibilityActive()
		{
			// The singleton and player are read outside the try, so a failure there propagates to
			// whoever called IsActive.
			WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;

			HumanGamePlayer player = gameEntitiesManager.HumanPlayer;

			try
			{
				return IsGameCharacterInvincibilityActive(player);
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.PlayerInvincible.ToString() + " raised an exception: " + exception.Message);
			}

			return false;
		}

		private static void TogglePlayerInvincibility()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				HumanGamePlayer player = gameEntitiesManager.HumanPlayer;

				// The new state is the opposite of whether the invincibility buff is currently on
				// the player.
				bool isInvincibilityActive = !IsGameCharacterInvincibilityActive(player);
				
				SetGameCharacterInvincibility(player, isInvincibilityActive);
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.PlayerInvincible.ToString() + " raised an exception: " + exception.Message);
			}
		}
		
		// Summon can't receive any damages.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.SummonInvincible, "Invincible summon", "Game", MightyCheatCodeBehaviorType.Toggle)]
		private static void CHEAT_SummonInvincible()
		{
			ToggleSummonInvincibility();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.SummonInvincible, true)]
		private static bool _CanToggleSummonInvincibility()
		{
			// Unlike the player checks, this also requires a current summon.
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated() && SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.SummonPlayer != null;
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.SummonInvincible, false, true)]
		private static bool IsSummonInvincibilityActive()
		{
			WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;

			GamePlayer summon = gameEntitiesManager.SummonPlayer;

			try
			{
				return IsGameCharacterInvincibilityActive(summon);
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.SummonInvincible.ToString() + " raised an exception: " + exception.Message);
			}

			return false;
		}

		private static void ToggleSummonInvincibility()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				GamePlayer summon = gameEntitiesManager.SummonPlayer;

				bool isInvincibilityActive = !IsGameCharacterInvincibilityActive(summon);
				
				SetGameCharacterInvincibility(summon, isInvincibilityActive);
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.SummonInvincible.ToString() + " raised an exception: " + exception.Message);
			}
		}

		// Enemies can't receive any damages.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.EnemiesInvincible, "Invincible enemies", "Game", MightyCheatCodeBehaviorType.Toggle)]
		private static void CHEAT_EnemiesInvincible()
		{
			ToggleEnemiesInvincibility();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.EnemiesInvincible, true)]
		private static bool _CanToggleEnemiesInvincibility()
		{
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated();
		}

		/// <summary>
		/// Reports active as soon as any monster carries the invincibility buff.
		/// </summary>
		[MightyCheatCodeMethodAttribute(MightyCheatCode.EnemiesInvincible, false, true)]
		private static bool IsEnemiesInvincibilityActive()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				Dictionary<ushort, GameCharacter> characterList = null;
				GetInstanceFieldClassValue<WelroLorEntitiesManager, Dictionary<ushort, GameCharacter>>(gameEntitiesManager, "m_characters", out characterList);
				
				if (characterList == null)
				{
					return false;
				}

				foreach (KeyValuePair<ushort, GameCharacter> characterPair in characterList)
				{
					GameCharacter gameCharacter = characterPair.Value;

					if (gameCharacter.TargetComponent.CharacterSide == TargetableSide.Monster)
					{
						if (IsGameCharacterInvincibilityActive(gameCharacter))
						{
							return true;
						}
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.EnemiesInvincible.ToString() + " raised an exception: " + exception.Message);
			}

			return false;
		}

		private static void ToggleEnemiesInvincibility()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				Dictionary<ushort, GameCharacter> characterList = null;
				GetInstanceFieldClassValue<WelroLorEntitiesManager, Dictionary<ushort, GameCharacter>>(gameEntitiesManager, "m_characters", out characterList);
				
				if (characterList == null)
				{
					return;
				}

				// Turns invincibility on for all monsters only when none has it; if any one has
				// it, the second loop turns it off for all of them.
				bool isInvincibilityActive = true;

				foreach (KeyValuePair<ushort, GameCharacter> characterPair in characterList)
				{
					GameCharacter gameCharacter = characterPair.Value;

					if (gameCharacter.TargetComponent.CharacterSide == TargetableSide.Monster)
					{
						if (IsGameCharacterInvincibilityActive(gameCharacter))
						{
							isInvincibilityActive = false;
							break;
						}
					}
				}

				// E.g. three monsters with one buffed: isInvincibilityActive is false, all three
				// go through removal, and the two unbuffed ones find nothing to stop.
				foreach (KeyValuePair<ushort, GameCharacter> characterPair in characterList)
				{
					GameCharacter gameCharacter = characterPair.Value;

					if (gameCharacter.TargetComponent.CharacterSide == TargetableSide.Monster)
					{
						SetGameCharacterInvincibility(gameCharacter, isInvincibilityActive);
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.EnemiesInvincible.ToString() + " raised an exception: " + exception.Message);
			}
		}
		#endregion

		#region One Shot Attack		
		// Player one shot attack.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.PlayerOneShotAttack, "Player one shot attack", "Game", MightyCheatCodeBehaviorType.Toggle)]
		private static void CHEAT_PlayerOneShotAttack()
		{
			TogglePlayerOneShotAttack();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.PlayerOneShotAttack, true)]
		private static bool _CanTogglePlayerOneShotAttack()
		{
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.PlayerOneShotAttack, false, true)]
		private static bool IsPlayerOneShotAttackActive()
		{
			WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;

			HumanGamePlayer player = gameEntitiesManager.HumanPlayer;

			try
			{
				return IsGameCharacterOneShotAttackActive(player);
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.PlayerOneShotAttack.ToString() + " raised an exception: " + exception.Message);
			}

			return false;
		}

		private static void TogglePlayerOneShotAttack()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				HumanGamePlayer player = gameEntitiesManager.HumanPlayer;

				// The toggle flips the state reported by the one-shot buff check for the player.
				bool isOneShotAttackActive = !IsGameCharacterOneShotAttackActive(player);
				
				SetGameCharacterOneShotAttack(player, isOneShotAttackActive);
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.PlayerOneShotAttack.ToString() + " raised an exception: " + exception.Message);
			}
		}

		// Summon one shot attack.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.SummonOneShotAttack, "Summon one shot attack", "Game", MightyCheatCodeBehaviorType.Toggle)]
		private static void CHEAT_SummonOneShotAttack()
		{
			ToggleSummonOneShotAttack();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.SummonOneShotAttack, true)]
		private static bool _CanToggleSummonOneShotAttack()
		{
			// Requires a current summon, as the other summon toggles do.
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated() && SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.SummonPlayer != null;
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.SummonOneShotAttack, false, true)]
		private static bool IsSummonOneShotAttackActive()
		{
			WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;

			GamePlayer summon = gameEntitiesManager.SummonPlayer;

			try
			{
				return IsGameCharacterOneShotAttackActive(summon);
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.SummonOneShotAttack.ToString() + " raised an exception: " + exception.Message);
			}

			return false;
		}

		private static void ToggleSummonOneShotAttack()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				GamePlayer summon = gameEntitiesManager.SummonPlayer;

				bool isOneShotAttackActive = !IsGameCharacterOneShotAttackActive(summon);
				
				SetGameCharacterOneShotAttack(summon, isOneShotAttackActive);
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.SummonOneShotAttack.ToString() + " raised an exception: " + exception.Message);
			}
		}
		#endregion

		#region No Skill Cooldown
		// Player no skill cooldown.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.PlayerNoSkillCooldown, "Player no skill cooldown", "Game", MightyCheatCodeBehaviorType.Toggle)]
		private static void CHEAT_PlayerNoSkillCooldown()
		{
			TogglePlayerNoSkillCooldown();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.PlayerNoSkillCooldown, true)]
		private static bool _CanTogglePlayerNoSkillCooldown()
		{
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.PlayerNoSkillCooldown, false, true)]
		private static bool IsPlayerNoSkillCooldownActive()
		{
			WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;

			HumanGamePlayer player = gameEntitiesManager.HumanPlayer;

			try
			{
				return IsGameCharacterNoSkillCooldownActive(player);
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.PlayerNoSkillCooldown.ToString() + " raised an exception: " + exception.Message);
			}

			return false;
		}

		private static void TogglePlayerNoSkillCooldown()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				HumanGamePlayer player = gameEntitiesManager.HumanPlayer;

				List<MightySkill> playerSkills = null;
				// Fetched once and passed to both the state check and the enable or disable call
				// so they work on the same list.
				GetInstanceFieldClassValue<HumanGamePlayer, List<MightySkill>>(player, "m_skills", out playerSkills);

				
				// The state counts as active only when every skill has no cooldown; an empty list
				// reports inactive, so the enable branch runs and does nothing.
				bool isNoSkillCooldownActive = !IsGameCharacterNoSkillCooldownActive(player, playerSkills);

				if (isNoSkillCooldownActive)
				{
					EnableGameCharacterNoSkillCooldown(player, playerSkills);
				}
				else
				{
					// Default cooldowns are taken from the action data of the profile's equipped
					// skills; empty slots stay null and are skipped in
					// DisableGameCharacterNoSkillCooldown.
					SkillData[] skillsData = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.EquippedSkills;

					MightyActionData[] defaultSkillsData = new MightyActionData[skillsData.Length];

					for (int skillIndex = 0; skillIndex < skillsData.Length; ++skillIndex)
					{
						if (skillsData[skillIndex] != null)
						{
							defaultSkillsData[skillIndex] = skillsData[skillIndex].m_action;
						}
					}

					DisableGameCharacterNoSkillCooldown(player, defaultSkillsData, playerSkills);
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.PlayerNoSkillCooldown.ToString() + " raised an exception: " + exception.Message);
			}
		}
		
		// Summon no skill cooldown.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.SummonNoSkillCooldown, "Summon no skill cooldown", "Game", MightyCheatCodeBehaviorType.Toggle)]
		private static void CHEAT_SummonNoSkillCooldown()
		{
			ToggleSummonNoSkillCooldown();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.SummonNoSkillCooldown, true)]
		private static bool _CanToggleSummonNoSkillCooldown()
		{
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated() && SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.SummonPlayer != null;
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.SummonNoSkillCooldown, false, true)]
		private static bool IsSummonNoSkillCooldownActive()
		{
			WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;

			GamePlayer summon = gameEntitiesManager.SummonPlayer;

			try
			{
				return IsGameCharacterNoSkillCooldownActive(summon);
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.SummonNoSkillCooldown.ToString() + " raised an exception: " + exception.Message);
			}

			return false;
		}

		private static void ToggleSummonNoSkillCooldown()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				GamePlayer summon = gameEntitiesManager.SummonPlayer;

				List<MightySkill> summonSkills = null;
				GetInstanceFieldClassValue<GamePlayer, List<MightySkill>>(summon, "m_skills", out summonSkills);

				bool isNoSkillCooldownActive = !IsGameCharacterNoSkillCooldownActive(summon, summonSkills);
				
				if (isNoSkillCooldownActive)
				{
					EnableGameCharacterNoSkillCooldown(summon, summonSkills);
				}
				else
				{
					// The summon's defaults are also read from the player profile's equipped
					// skills.
					SkillData[] skillsData = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.EquippedSkills;

					MightyActionData[] defaultSkillsData = new MightyActionData[skillsData.Length];

					for (int skillIndex = 0; skillIndex < skillsData.Length; ++skillIndex)
					{
						if (skillsData[skillIndex] != null)
						{
							defaultSkillsData[skillIndex] = skillsData[skillIndex].m_action;
						}
					}

					DisableGameCharacterNoSkillCooldown(summon, defaultSkillsData, summonSkills);
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.SummonNoSkillCooldown.ToString() + " raised an exception: " + exception.Message);
			}
		}

		// Enemies no skill cooldown.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.EnemiesNoSkillCooldown, "Enemies no skill cooldown", "Game", MightyCheatCodeBehaviorType.Toggle)]
		private static void CHEAT_EnemiesNoSkillCooldown()
		{
			ToggleEnemiesNoSkillCooldown();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.EnemiesNoSkillCooldown, true)]
		private static bool _CanToggleEnemiesNoSkillCooldown()
		{
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.EnemiesNoSkillCooldown, false, true)]
		private static bool IsEnemiesNoSkillCooldownActive()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				Dictionary<ushort, GameCharacter> characterList = null;
				GetInstanceFieldClassValue<WelroLorEntitiesManager, Dictionary<ushort, GameCharacter>>(gameEntitiesManager, "m_characters", out characterList);
				
				if (characterList == null)
				{
					return false;
				}

				foreach (KeyValuePair<ushort, GameCharacter> characterPair in characterList)
				{
					GameCharacter gameCharacter = characterPair.Value;

					if (gameCharacter.TargetComponent.CharacterSide == TargetableSide.Monster)
					{
						if (IsGameCharacterNoSkillCooldownActive(gameCharacter))
						{
							return true;
						}
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.EnemiesNoSkillCooldown.ToString() + " raised an exception: " + exception.Message);
			}

			return false;
		}

		private static void ToggleEnemiesNoSkillCooldown()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				Dictionary<ushort, GameCharacter> characterList = null;
				GetInstanceFieldClassValue<WelroLorEntitiesManager, Dictionary<ushort, GameCharacter>>(gameEntitiesManager, "m_characters", out characterList);
				
				if (characterList == null)
				{
					return;
				}

				foreach (KeyValuePair<ushort, GameCharacter> characterPair in characterList)
				{
					GameCharacter gameCharacter = characterPair.Value;

					// Unlike the enemy invincibility toggle, each enemy here is toggled on its own
					// state, so mixed states stay mixed after a toggle.
					if (gameCharacter.TargetComponent.CharacterSide != TargetableSide.Monster)
					{
						continue;
					}

					// Monsters that are not Enemy instances are skipped, since the defaults come
					// from Enemy's private data.
					Enemy enemy = gameCharacter as Enemy;
					if (enemy == null)
					{
						continue;
					}
					
					List<MightySkill> enemySkills = null;
					// The m_skills field is looked up on GameCharacter, here and in the shared
					// helpers.
					GetInstanceFieldClassValue<GameCharacter, List<MightySkill>>(gameCharacter, "m_skills", out enemySkills);

					bool isNoSkillCooldownActive = !IsGameCharacterNoSkillCooldownActive(gameCharacter, enemySkills);
			
					if (isNoSkillCooldownActive)
					{
						EnableGameCharacterNoSkillCooldown(gameCharacter, enemySkills);
					}
					else
					{
						EnemyData enemyData = null;
						GetInstanceFieldClassValue<Enemy, EnemyData>(enemy, "m_enemyData", out enemyData);

						// An enemy without data or skill list keeps its current cooldown types.
						if (enemyData == null || enemyData.m_skills == null)
						{
							continue;
						}

						DisableGameCharacterNoSkillCooldown(gameCharacter, enemyData.m_skills, enemySkills);
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.EnemiesNoSkillCooldown.ToString() + " raised an exception: " + exception.Message);
			}
		}
		#endregion
		
		#region No Attack
		// Enemies no attack.
		[MightyCheatCodeMethodAttribute(MightyCheatCode.EnemiesNoAttack, "Enemies no attack", "Game", MightyCheatCodeBehaviorType.Toggle)]
		private static void CHEAT_EnemiesNoAttack()
		{
			ToggleEnemiesNoAttack();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.EnemiesNoAttack, true)]
		private static bool _CanToggleEnemiesNoAttack()
		{
			return SingletonMonoBehaviour<WelroLorEntitiesManager>.IsCreated();
		}

		[MightyCheatCodeMethodAttribute(MightyCheatCode.EnemiesNoAttack, false, true)]
		private static bool IsEnemiesNoAttackActive()
		{
			try
			{
				// Reports active unless some monster's AttackRange variable is non-zero.
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				Dictionary<ushort, GameCharacter> characterList = null;
				GetInstanceFieldClassValue<WelroLorEntitiesManager, Dictionary<ushort, GameCharacter>>(gameEntitiesManager, "m_characters", out characterList);
				
				if (characterList == null)
				{
					return false;
				}

				// Resolved from the first enemy's AI and reused for all of them.
				string attackRangeVariableName = null;
				
				foreach (KeyValuePair<ushort, GameCharacter> characterPair in characterList)
				{
					GameCharacter gameCharacter = characterPair.Value;

					if (gameCharacter.TargetComponent.CharacterSide != TargetableSide.Monster)
					{
						continue;
					}

					Enemy enemy = gameCharacter as Enemy;
					if (enemy == null)
					{
						continue;
					}
					
					CharacterAI enemyAI = null;
					GetInstanceFieldClassValue<Enemy, CharacterAI>(enemy, "m_AI", out enemyAI);
					
					BehaviorTree enemyBehaviorTree = null;
					GetInstanceFieldClassValue<CharacterAI, BehaviorTree>(enemyAI, "m_bt", out enemyBehaviorTree);

					if (attackRangeVariableName == null)
					{
						// Reads a static string field named AttackRange of a non-public nested
						// class SharedVariableNames of CharacterAI.
						GetInstanceStaticClassFieldValue<CharacterAI, string>(enemyAI, "SharedVariableNames", "AttackRange", ref attackRangeVariableName);
					}
					
					// An enemy whose tree lacks the variable, or has it as another type, is
					// skipped.
					SharedFloat attackRange = enemyBehaviorTree.GetVariable(attackRangeVariableName) as SharedFloat;
					
					if (attackRange == null)
					{
						continue;
					}
					
					// One non-zero range is enough to report inactive.
					if (attackRange.Value != 0)
					{
						return false;
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.EnemiesNoAttack.ToString() + " raised an exception: " + exception.Message);
			}

			// Also reached with no monsters, with no AttackRange variables, or after a logged
			// exception, so all of these report active.
			return true;
		}

		private static void ToggleEnemiesNoAttack()
		{
			try
			{
				WelroLorEntitiesManager gameEntitiesManager = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance;
				
				Dictionary<ushort, GameCharacter> characterList = null;
				GetInstanceFieldClassValue<WelroLorEntitiesManager, Dictionary<ushort, GameCharacter>>(gameEntitiesManager, "m_characters", out characterList);
				
				if (characterList == null)
				{
					return;
				}
				
				// The target state is the opposite of the group state, so every enemy gets the
				// same result: range 0, or its default.
				bool isNoAttackActive = !IsEnemiesNoAttackActive();
				string attackRangeVariableName = null;

				foreach (KeyValuePair<ushort, GameCharacter> characterPair in characterList)
				{
					GameCharacter gameCharacter = characterPair.Value;

					if (gameCharacter.TargetComponent.CharacterSide != TargetableSide.Monster)
					{
						continue;
					}

					Enemy enemy = gameCharacter as Enemy;
					if (enemy == null)
					{
						continue;
					}
					
					CharacterAI enemyAI = null;
					GetInstanceFieldClassValue<Enemy, CharacterAI>(enemy, "m_AI", out enemyAI);
					
					BehaviorTree enemyBehaviorTree = null;
					GetInstanceFieldClassValue<CharacterAI, BehaviorTree>(enemyAI, "m_bt", out enemyBehaviorTree);

					if (attackRangeVariableName == null)
					{
						GetInstanceStaticClassFieldValue<CharacterAI, string>(enemyAI, "SharedVariableNames", "AttackRange", ref attackRangeVariableName);
					}
					
					SharedFloat attackRange = enemyBehaviorTree.GetVariable(attackRangeVariableName) as SharedFloat;
					
					if (attackRange == null)
					{
						continue;
					}
					
					if (isNoAttackActive)
					{
						// A range of 0 is the value IsEnemiesNoAttackActive reads as active.
						attackRange.Value = 0;
					}
					else
					{
						// Fallback used when an enemy has no m_enemyData; otherwise the enemy
						// data's m_attackRange is restored.
						float defaultAttackRange = 3;

						EnemyData enemyData = null;
						GetInstanceFieldClassValue<Enemy, EnemyData>(enemy, "m_enemyData", out enemyData);

						if (enemyData != null)
						{
							defaultAttackRange = enemyData.m_attackRange;
						}
						
						attackRange.Value = defaultAttackRange;
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Cheat code " + MightyCheatCode.EnemiesNoAttack.ToString() + " raised an exception: " + exception.Message);
			}
		}
		#endregion
		#endregion
		
		/// <summary>
		/// Shared by all currency cheats: adds to the profile's resources and refreshes the
		/// currency UI if the menu exists.
		/// </summary>
		private static void AddQuantityOfCurrency(MightyCurrencyType currencyType, uint quantityOfCurrency)
		{
			// CurrencyCount is rejected with a warning and nothing is added.
			if (currencyType == MightyCurrencyType.CurrencyCount)
			{
				Debug.LogWarningFormat("[Cheat] Invalid currency type.");
			}
			else
			{
				SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.AddCurrency(currencyType, quantityOfCurrency);
				
				if (SingletonMonoBehaviour<MightyMenuSystem>.IsCreated())
				{
					MightyMenuSystem.Instance.UpdateCurrencyUI();
				}
			}
		}

		/// <summary>
		/// Guards on the cheats asset and its invincibility buff, then adds or removes that buff
		/// through SetGameCharacterBuff.
		/// </summary>
		private static void SetGameCharacterInvincibility(GameCharacter gameCharacter, bool shouldBeInvincible)
		{
			if (m_CheatsData == null || m_CheatsData.InvincibilityBuffData == null)
			{
				Debug.LogWarningFormat("[Cheat] No cheat data or reference to \"Invincibility Buff Data\" in cheat data. Won't start invincibility cheat.");
			}
			else
			{
				SetGameCharacterBuff(gameCharacter, m_CheatsData.InvincibilityBuffData, shouldBeInvincible);
			}
		}

		/// <summary>
		/// With no asset or buff data this reports inactive, so the toggles then attempt to enable,
		/// which only warns.
		/// </summary>
		private static bool IsGameCharacterInvincibilityActive(GameCharacter gameCharacter, List<BuffData> gameCharacterBuffs = null)
		{
			if (m_CheatsData == null || m_CheatsData.InvincibilityBuffData == null)
			{
				return false;
			}
			else
			{
				return IsGameCharacterBuffActive(gameCharacter, m_CheatsData.InvincibilityBuffData, gameCharacterBuffs);
			}
		}

		/// <summary>
		/// Same pattern as invincibility, using the asset's one-shot attack buff.
		/// </summary>
		private static void SetGameCharacterOneShotAttack(GameCharacter gameCharacter, bool shouldOneShotAttack)
		{
			if (m_CheatsData == null || m_CheatsData.OneShotAttackBuffData == null)
			{
				Debug.LogWarningFormat("[Cheat] No cheat data or reference to \"One Shot Attack Buff Data\" in cheat data. Won't start one shot attack cheat.");
			}
			else
			{
				SetGameCharacterBuff(gameCharacter, m_CheatsData.OneShotAttackBuffData, shouldOneShotAttack);
			}
		}

		private static bool IsGameCharacterOneShotAttackActive(GameCharacter gameCharacter, List<BuffData> gameCharacterBuffs = null)
		{
			if (m_CheatsData == null || m_CheatsData.OneShotAttackBuffData == null)
			{
				return false;
			}
			else
			{
				return IsGameCharacterBuffActive(gameCharacter, m_CheatsData.OneShotAttackBuffData, gameCharacterBuffs);
			}
		}

		/// <summary>
		/// For each skill with a cooldown, swaps in a copy of its action data with
		/// CooldownType.None; skills already without cooldown are left as they are.
		/// </summary>
		private static void EnableGameCharacterNoSkillCooldown(GameCharacter gameCharacter, List<MightySkill> gameCharacterSkills = null)
		{
			if (gameCharacterSkills == null)
			{
				// The skill list is read from the character only when the caller did not pass one.
				GetInstanceFieldClassValue<GameCharacter, List<MightySkill>>(gameCharacter, "m_skills", out gameCharacterSkills);
			}

			if (gameCharacterSkills == null)
			{
				return;
			}

			for (int skillIndex = 0; skillIndex < gameCharacterSkills.Count; ++skillIndex)
			{
				MightySkill mightySkill = gameCharacterSkills[skillIndex];

				MightyActionData mightySkillData = null;
				// The private m_data field of the skill's action must be declared exactly as
				// MightyActionData.
				GetInstanceFieldClassValue<MightyCharacterAction, MightyActionData>(mightySkill.SkillAction, "m_data", out mightySkillData);
				
				if (mightySkillData.m_cooldownType != CooldownType.None)
				{
					// The copy is changed and written back instead of the original data object,
					// which stays untouched for anything else that refers to it.
					MightyActionData clonedMightySkillData = CloneScriptableObject<MightyActionData>(mightySkillData);
					clonedMightySkillData.m_cooldownType = CooldownType.None;
					SetInstanceFieldValue<MightyCharacterAction, MightyActionData>(mightySkill.SkillAction, "m_data", clonedMightySkillData);
					// Called with 0 after each swap.
					mightySkill.SkillAction.DecreaseCooldown(0);
				}
			}
		}

		/// <summary>
		/// For each skill without a cooldown, copies the cooldown type back from the default action
		/// data with the same effect; skills with no matching default keep no cooldown.
		/// </summary>
		private static void DisableGameCharacterNoSkillCooldown(GameCharacter gameCharacter, MightyActionData[] gameCharacterDefaultSkillsData, List<MightySkill> gameCharacterSkills = null)
		{
			if (gameCharacterSkills == null)
			{
				GetInstanceFieldClassValue<GameCharacter, List<MightySkill>>(gameCharacter, "m_skills", out gameCharacterSkills);
			}

			if (gameCharacterSkills == null)
			{
				return;
			}

			for (int skillIndex = 0; skillIndex < gameCharacterSkills.Count; ++skillIndex)
			{
				MightySkill mightySkill = gameCharacterSkills[skillIndex];

				MightyActionData mightySkillData = null;
				GetInstanceFieldClassValue<MightyCharacterAction, MightyActionData>(mightySkill.SkillAction, "m_data", out mightySkillData);
				
				// Skills that already have a cooldown type are not touched.
				if (mightySkillData.m_cooldownType == CooldownType.None)
				{
					MightyActionData defaultSkillData = null;

					for (int defaultSkillIndex = 0; defaultSkillIndex < gameCharacterDefaultSkillsData.Length; ++defaultSkillIndex)
					{
						MightyActionData currentDefaultSkillData = gameCharacterDefaultSkillsData[defaultSkillIndex];

						if (currentDefaultSkillData == null)
						{
							continue;
						}
						
						// Defaults are matched on m_effect, and the first match in the array is
						// used.
						if (mightySkillData.m_effect == currentDefaultSkillData.m_effect)
						{
							defaultSkillData = currentDefaultSkillData;
							break;
						}
					}
					
					if (defaultSkillData == null)
					{
						continue;
					}

					// Written onto the data object currently in the action, which is the copy made
					// by EnableGameCharacterNoSkillCooldown when that ran first.
					mightySkillData.m_cooldownType = defaultSkillData.m_cooldownType;
					mightySkill.SkillAction.DecreaseCooldown(0);
				}
			}
		}

		/// <summary>
		/// True only when the character has at least one skill and none of them has a cooldown
		/// type.
		/// </summary>
		private static bool IsGameCharacterNoSkillCooldownActive(GameCharacter gameCharacter, List<MightySkill> gameCharacterSkills = null)
		{
			if (gameCharacterSkills == null)
			{
				GetInstanceFieldClassValue<GameCharacter, List<MightySkill>>(gameCharacter, "m_skills", out gameCharacterSkills);
			}

			if (gameCharacterSkills == null || gameCharacterSkills.Count == 0)
			{
				return false;
			}

			for (int skillIndex = 0; skillIndex < gameCharacterSkills.Count; ++skillIndex)
			{
				MightySkill mightySkill = gameCharacterSkills[skillIndex];

				// Reads the action's ActionCooldownType property rather than its m_data field.
				if (mightySkill.SkillAction.ActionCooldownType != CooldownType.None)
				{
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Adds a new buff built from the given effect, or removes one existing buff that matches
		/// it, using the component's private buff list and StopBuff method.
		/// </summary>
		private static void SetGameCharacterBuff(GameCharacter gameCharacter, BuffEffect buffActionEffect, bool shouldActivateBuff)
		{
			List<BuffData> playerBuffs = null;
			// The private m_buffs list must be declared exactly as List<BuffData> on
			// CharacterBuffComponent.
			GetInstanceFieldClassValue<CharacterBuffComponent, List<BuffData>>(gameCharacter.BuffComponent, "m_buffs", out playerBuffs);

			if (!shouldActivateBuff)
			{
				// The search runs from the end, so the most recently added matching buff is the
				// one stopped.
				for (int buffIndex = playerBuffs.Count - 1; buffIndex >= 0; --buffIndex)
				{
					BuffData currentPlayerBuff = playerBuffs[buffIndex];

					// A buff counts as this cheat's when both its effects data and its VFX array
					// compare equal to the asset's.
					if ((currentPlayerBuff.BuffEffectsData == buffActionEffect.m_buffEffectsData) &&
					    (currentPlayerBuff.BuffVfxArray == buffActionEffect.m_buffVfxArray))
					{
						// StopBuff is private and called by reflection with the buff and its
						// index; the break means one call stops at most one matching buff.
						MethodInfo method = GetInstanceMethod<CharacterBuffComponent>(gameCharacter.BuffComponent, "StopBuff");
						object[] args = new object[] { currentPlayerBuff, buffIndex };
						method.Invoke(gameCharacter.BuffComponent, args);
						break;
					}
				}
			}
			else
			{
				// Built from the asset's effects data, duration and VFX array with
				// BuffDurationType.Seconds and false as the last argument.
				BuffData invincibilityBuffData = new BuffData(
					buffActionEffect.m_buffEffectsData,
					buffActionEffect.m_duration,
					buffActionEffect.m_buffVfxArray,
					BuffDurationType.Seconds,
					false);

				gameCharacter.StartBuff(invincibilityBuffData);
			}
		}

		/// <summary>
		/// Uses the same effects-data and VFX-array match as the removal in SetGameCharacterBuff.
		/// </summary>
		private static bool IsGameCharacterBuffActive(GameCharacter gameCharacter, BuffEffect buffActionEffect, List<BuffData> gameCharacterBuffs = null)
		{
			if (gameCharacterBuffs == null)
			{
				// The buff list is read from the component only when the caller did not pass one.
				GetInstanceFieldClassValue<CharacterBuffComponent, List<BuffData>>(gameCharacter.BuffComponent, "m_buffs", out gameCharacterBuffs);
			}

			if (gameCharacterBuffs == null)
			{
				return false;
			}

			for (int buffIndex = 0; buffIndex < gameCharacterBuffs.Count; ++buffIndex)
			{
				BuffData buffData = gameCharacterBuffs[buffIndex];

				if ((buffData.BuffEffectsData == buffActionEffect.m_buffEffectsData) &&
				    (buffData.BuffVfxArray == buffActionEffect.m_buffVfxArray))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Variant for reference types: sets the out value to null before the lookup, since the
		/// shared helper takes the value by ref and C# requires an out parameter to be assigned.
		/// </summary>
		private static void GetInstanceFieldClassValue<T, U>(T instance, string fieldName, out U fieldValue)
			where U : class
		{
			fieldValue = null;
			GetInstanceFieldValue<T, U>(instance, fieldName, ref fieldValue);
		}

		private static void GetInstanceFieldValue<T, U>(T instance, string fieldName, ref U fieldValue)
		{
			// Only non-public instance fields are searched; a public field of that name is not
			// found.
			const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.NonPublic;

			// Looked up on the compile-time type T, not the runtime type of instance, and GetField
			// does not return private fields declared in a base class of T.
			FieldInfo field = typeof(T).GetField(fieldName, BINDING_FLAGS);

			if (field == null)
			{
				throw new ArgumentNullException(
					string.Format(
						"[{0}] Unknown field. Instance type: {1}. Field name: {2}.",
						"Cheat",
						instance.GetType().Name,
						fieldName));
			}

			// The field's declared type must equal U exactly: a field of type List<MightySkill>
			// read as IList<MightySkill> throws here.
			if (field.FieldType != typeof(U))
			{
				throw new InvalidCastException(
					string.Format(
						"[{0}] Field not of expected type. Instance type: {1}. Field name: {2}. Field type: {3}. Expected field type: {4}.",
						"Cheat",
						instance.GetType().Name,
						fieldName,
						field.FieldType.Name,
						typeof(U).Name));
			}

			fieldValue = (U)field.GetValue(instance);
		}

		/// <summary>
		/// Writes a non-public instance field by name, with the same lookup on T and the same exact
		/// type check as the reader above.
		/// </summary>
		private static void SetInstanceFieldValue<T, U>(T instance, string fieldName, U fieldValue)
		{
			const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.NonPublic;

			FieldInfo field = typeof(T).GetField(fieldName, BINDING_FLAGS);
			
			if (field == null)
			{
				throw new ArgumentNullException(
					string.Format(
						"[{0}] Unknown field. Instance type: {1}. Field name: {2}.",
						"Cheat",
						instance.GetType().Name,
						fieldName));
			}

			if (field.FieldType != typeof(U))
			{
				throw new InvalidCastException(
					string.Format(
						"[{0}] Field not of expected type. Instance type: {1}. Field name: {2}. Field type: {3}. Expected field type: {4}.",
						"Cheat",
						instance.GetType().Name,
						fieldName,
						field.FieldType.Name,
						typeof(U).Name));
			}

			field.SetValue(instance, fieldValue);
		}

		private static MethodInfo GetInstanceMethod<T>(T instance, string methodName)
		{
			const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.NonPublic;

			// Looks up a non-public instance method on T by name only, so arguments are not used
			// to choose among overloads.
			MethodInfo method = typeof(T).GetMethod(methodName, BINDING_FLAGS);

			if (method == null)
			{
				throw new ArgumentNullException(
					string.Format(
						"[{0}] Unknown method. Instance type: {1}. Method name: {2}.",
						"Cheat",
						instance.GetType().Name,
						methodName));
			}
			
			return method;
		}

		/// <summary>
		/// GetNestedType with BindingFlags.NonPublic alone finds only non-public nested types, so a
		/// public nested class of that name returns null.
		/// </summary>
		private static Type GetInstanceStaticClassType<T>(T instance, string className)
		{
			const BindingFlags BINDING_FLAGS = BindingFlags.NonPublic;

			Type instanceStaticClassType = typeof(T).GetNestedType(className, BINDING_FLAGS);
			
			return instanceStaticClassType;
		}

		private static void GetInstanceStaticClassFieldClassValue<T, U>(T instance, string className, string fieldName, out U fieldValue)
			where U : class
		{
			fieldValue = null;
			GetInstanceStaticClassFieldValue<T, U>(instance, className, fieldName, ref fieldValue);
		}

		/// <summary>
		/// Reads a field of a non-public nested class of T by name, throwing when the class or
		/// field is missing or the field's type is not exactly U.
		/// </summary>
		private static void GetInstanceStaticClassFieldValue<T, U>(T instance, string className, string fieldName, ref U fieldValue)
		{
			Type instanceStaticClassType = GetInstanceStaticClassType(instance, className);
			
			if (instanceStaticClassType == null)
			{
				throw new ArgumentNullException(
					string.Format(
						"[{0}] Unknown static class. Instance type: {1}. Static class name: {2}.",
						"Cheat",
						instance.GetType().Name,
						className));
			}
			
			// GetField without flags searches only public fields, instance or static.
			FieldInfo field = instanceStaticClassType.GetField(fieldName);

			if (field == null)
			{
				throw new ArgumentNullException(
					string.Format(
						"[{0}] Unknown field. Instance type: {1}. Field name: {2}.",
						"Cheat",
						instanceStaticClassType.Name,
						fieldName));
			}

			if (field.FieldType != typeof(U))
			{
				throw new InvalidCastException(
					string.Format(
						"[{0}] Field not of expected type. Instance type: {1}. Field name: {2}. Field type: {3}. Expected field type: {4}.",
						"Cheat",
						instanceStaticClassType.Name,
						fieldName,
						field.FieldType.Name,
						typeof(U).Name));
			}

			// For a static field GetValue ignores the object passed, so instance here only
			// supplies the outer type.
			fieldValue = (U)field.GetValue(instance);
		}

		/// <summary>
		/// Shallow copy into a fresh instance: field values are copied, so reference-type fields of
		/// the clone point at the same objects as the original's.
		/// </summary>
		private static T CloneScriptableObject<T>(T instance)
			where T : ScriptableObject
		{
			T scriptableObject = ScriptableObject.CreateInstance<T>();

			Type instanceType = typeof(T);

			#region Instance fields
			// Public instance fields include those inherited from base classes, so they are all
			// copied in this one pass.
			FieldInfo[] publicFieldList = instanceType.GetFields(
				BindingFlags.Public |
				BindingFlags.Instance);
			
			foreach (FieldInfo field in publicFieldList)
			{
				field.SetValue(scriptableObject, field.GetValue(instance));
			}
			#endregion
			
			#region Base type fields
			// Each class's own private fields, down to the engine's ScriptableObject, whose
			// fields tie the object to its engine side and are never copied.
			do
			{
				// NonPublic with DeclaredOnly returns only this level's non-public fields, so no
				// field is copied twice with the public pass above.
				FieldInfo[] privateFieldList = instanceType.GetFields(
					BindingFlags.NonPublic |
					BindingFlags.Instance |
					BindingFlags.DeclaredOnly);
			
				foreach (FieldInfo field in privateFieldList)
				{
					field.SetValue(scriptableObject, field.GetValue(instance));
				}

				// Moves one level up the hierarchy; the loop ends at ScriptableObject or at the
				// top of the chain.
				instanceType = instanceType.BaseType;
			}
			while (instanceType != null && instanceType != typeof(ScriptableObject));
			#endregion

			return scriptableObject;
		}

		/// <summary>
		/// Marks the methods the static constructor registers; one method may carry it several
		/// times, once for each code it serves.
		/// </summary>
		[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
		private sealed class MightyCheatCodeMethodAttribute : Attribute
		{
			/// <summary>
			/// Fields filled by the two constructors: the display constructor sets both flags false
			/// and fills the name, group and behavior type, while the flag constructor sets only
			/// the code and the flags.
			/// </summary>
			public MightyCheatCode m_cheatCode;
			public bool m_isValidationMethod;
			public bool m_isActiveMethod;
			public string m_cheatName;
			public string m_cheatGroup;
			public MightyCheatCodeBehaviorType m_cheatBehaviorType;

			/// <summary>
			/// Display constructor for activate methods; group defaults to "Global" and behavior to
			/// Button when left out.
			/// </summary>
			public MightyCheatCodeMethodAttribute(MightyCheatCode cheatCode, string cheatName, string cheatGroup = "Global", MightyCheatCodeBehaviorType cheatBehaviorType = MightyCheatCodeBehaviorType.Button, object[] cheatNameParams = null)
			{
				m_cheatCode = cheatCode;
				m_isValidationMethod = false;
				m_isActiveMethod = false;
				m_cheatGroup = cheatGroup;
				m_cheatBehaviorType = cheatBehaviorType;

				if (cheatNameParams == null)
				{
					m_cheatName = cheatName;
				}
				else
				{
					// Fills the name's placeholders with the parameters, e.g. "Add {0} unit(s) of
					// each material (for each rarity)" with 10 becomes "Add 10 unit(s) of each
					// material (for each rarity)".
					m_cheatName = string.Format(cheatName, cheatNameParams);
				}
			}

			/// <summary>
			/// Flag constructor: (code, true) registers a validation function and (code, false,
			/// true) a state function; name and group stay null, and the static constructor never
			/// reads them for these roles.
			/// </summary>
			public MightyCheatCodeMethodAttribute(MightyCheatCode cheatCode, bool isValidateFunction, bool isActiveMethod = false)
			{
				m_cheatCode = cheatCode;
				m_isValidationMethod = isValidateFunction;
				m_isActiveMethod = isActiveMethod;
			}
		}
	}
}
