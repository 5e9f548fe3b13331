using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public static class MightyPlayerProfileTools
    {
		#region Public methods

		/// <summary>
		/// Generates X random drops (with random elements), generating random visuals too if needed 
		/// </summary>
		public static void GenerateRandomStuff(int count, MightyPlayerProfile PlayerProfile = null, System.Random RNG = null)
		{
			// With no profile given, gear is added to the global player profile's stash.
			if (PlayerProfile == null)
			{
				PlayerProfile = Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
			}

			if (RNG == null)
			{
				// Seeded from the current time, so two runs without an explicit RNG give different
				// gear.
				RNG = new System.Random(System.DateTime.Now.GetHashCode());
			}

			List<GearType> availables = new List<GearType>();
			// The two loops together cover every type from Helmet up to Gear_LENGTH, excluding
			// Gear_LENGTH itself.
			for (GearType index = GearType.Helmet; index < GearType.OneHandSword; index++)
			{
				availables.Add(index);
			}

			for (GearType index = GearType.OneHandSword; index < GearType.Gear_LENGTH; index++)
			{
				availables.Add(index);
			}

			for (int index = 0; index < count; index++)
			{
				try
				{
					// Generate random elements (in first bytes)
					byte[] data = new byte[4];
					RNG.NextBytes(data);

					// The pick is biased once availables.Count doesn't divide 256, so lower
					// indices come up slightly more often.
					int gearId = data[0] % availables.Count;
					GearType gt = availables[gearId];

					StuffVisual drop_visual = null;

					// Rank
					byte ilvl = (byte)(1 + data[1] % Singleton<GearSystemData>.Instance.BestRankMax);
					byte level = (byte)(data[1] % (Singleton<GearSystemData>.Instance.AffixLevelMax + 1));
					// data[2] is never read.
					GearElement ge = (GearElement)(data[3] % ((int)GearElement.Count));

					GearDrop gd = new GearDrop(gt, ilvl, level, ge, DropRarity.Common);

					Gear gc = Singleton<GearGenerator>.Instance.GenerateNewGear(gd, RNG, out drop_visual, null);

					PlayerProfile.Stash.AddStuffToStash(gc);
				}
				catch (System.Exception e)
				{
					Debug.LogError("Drop generation raised the following exception : " + e.Message + e.StackTrace);
				}
			}
		}

		/// <summary>
		/// Generates ALL stuff visuals instances from all possible types, ranks and elements
		/// </summary>
		public static void GenerateAllStuffVisuals()
		{
			List<GearType> availables = new List<GearType>();
			for (GearType index = GearType.Helmet; index < GearType.OneHandSword; index++)
			{
				availables.Add(index);
			}

			for (GearType index = GearType.OneHandSword; index < GearType.Gear_LENGTH; index++)
			{
				availables.Add(index);
			}

			// For each elements and for each possible RANK, retrieve all visuals and use GenerateNewGear to create a new instance for each of them (stored in stash)
			for (GearElement e = GearElement.Neutral; e < GearElement.Count; e++)
			{
				for (byte rank = 1; rank <= Singleton<GearSystemData>.Instance.BestRankMax; rank++)
				{
					foreach (GearType gt in availables)
					{
						List<string> visGuids = Singleton<GearGenerator>.Instance.GetStuffVisualGUIDsInRange(gt, rank, e, null);
						if (visGuids != null)
						{
							foreach (string g in visGuids)
							{
								StuffVisual visual = Singleton<GearGenerator>.Instance.GetStuffVisualFromGUID(g);
								// Fixed arguments mean every generated item shares the same
								// quality and level; only rank, type, visual and element vary.
								Gear gc = GearGenerator.GenerateNewGear(0.5f, rank, 0, gt, g, e);

								Rendavio.SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Stash.AddStuffToStash(gc);
							}
						}
					}
				}
			}
		}

		#endregion Public methods
	}
}
