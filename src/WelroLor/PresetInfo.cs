/*
 * Describes one environment preset: per-category lists of prefab elements, a tile-size reference,
 * an albedo texture and a light rotation. GetElements maps an alias to its list, and GetElement
 * picks an entry with a fallback to the first. InstanciatePrefab then draws a rotation from the
 * allowed cardinal directions and a prefab, weighted among alternatives when there are any. It
 * instantiates that prefab and assigns materials from the data manager. ApplyPreset pushes the
 * texture and the light rotation into the scene.
 */
using UnityEngine;
using Rendavio;
using System.Collections.Generic;

namespace WelroLor
{

	[System.Serializable]
	public class PresetInfo : MightyScriptableObject
	{

		/// <summary>
		/// One weighted choice. RangeStart is the running probability total through this slot, and
		/// GetRandomAlternative reads it as the exclusive upper bound of the slot's range.
		/// </summary>
		private struct RndSlot
		{
			public GameObject Prefab;
			public int RangeStart;
		}

		/// <summary>
		/// Texture property that ApplyPreset sets to AlbedoTexture on every environment material.
		/// </summary>
		private const string s_albedoUniform = "_MainTex";

		public PresetSoundData PresetSoundData;
		public Texture2D AlbedoTexture;
		public Quaternion LightOrientation;
		public GameObject TileSizeReference;
		public GameObject GroundBase;
		public GameObject Door;
		public List<PresetElement> FloorElements;
		public List<PresetElement> BridgeElements;
		public List<PresetElement> BridgeStartElements;
		public List<PresetElement> BridgeCliffElements;
		public List<PresetElement> CliffElements;
		public List<PresetElement> WallElements;
		public List<PresetElement> WallDeepElements;
		public List<PresetElement> PillarElements;
		public List<PresetElement> PillarDeepElements;
		public List<PresetElement> DeepElements;
		public List<PresetElement> RoofElements;
		public List<PresetElement> PropElements;
		public List<PresetElement> LandmarkElements;
		public List<PresetElement> DestructibleElements;
		public List<PresetElement> TeleportElements;
		public List<PresetElement> AnimatedElements;

		/// <summary>
		/// Yaw rotations about the world up axis in 90-degree steps, with North as the identity.
		/// GetOrientation picks from these.
		/// </summary>
		private static readonly Dictionary<OrientationConstraint, Quaternion> CardinalQuaternions =
			new Dictionary<OrientationConstraint, Quaternion>
		{
			{ OrientationConstraint.North, Quaternion.AngleAxis(0.0f, Vector3.up) },
			{ OrientationConstraint.East, Quaternion.AngleAxis(90.0f, Vector3.up) },
			{ OrientationConstraint.South, Quaternion.AngleAxis(180.0f, Vector3.up) },
			{ OrientationConstraint.West, Quaternion.AngleAxis(270.0f, Vector3.up) }
		};

		/// <summary>
		/// Gives every category list an empty instance, so a newly created preset has no null
		/// lists.
		/// </summary>
		public PresetInfo()
		{
			this.FloorElements = new List<PresetElement>();
			this.BridgeElements = new List<PresetElement>();
			this.BridgeStartElements = new List<PresetElement>();
			this.BridgeCliffElements = new List<PresetElement>();
			this.CliffElements = new List<PresetElement>();
			this.WallElements = new List<PresetElement>();
			this.WallDeepElements = new List<PresetElement>();
			this.PillarElements = new List<PresetElement>();
			this.PillarDeepElements = new List<PresetElement>();
			this.DeepElements = new List<PresetElement>();
			this.RoofElements = new List<PresetElement>();
			this.PropElements = new List<PresetElement>();
			this.LandmarkElements = new List<PresetElement>();
			this.DestructibleElements = new List<PresetElement>();
			this.TeleportElements = new List<PresetElement>();
			this.AnimatedElements = new List<PresetElement>();
		}

		public static void ApplyMaterials(MightyDataManager dataManager, PresetElement element, GameObject go)
		{
			PresetInfo.ApplyMaterials(dataManager, element.MaterialAlias, element.Caster, go);
		}

		/// <summary>
		/// Assigns the alias's cast or no-cast material to each renderer under go according to its
		/// name. A name ending in "_top" always gets the cast material; otherwise a name containing
		/// "shadow" gets null, and any other renderer follows caster. With caster false, "wall_top"
		/// gets the cast material, "wall_shadow" gets none and "wall" gets the no-cast one.
		/// sharedMaterial is set directly, so no per-renderer material copy is made.
		/// </summary>
		public static void ApplyMaterials(MightyDataManager dataManager, MightyMaterialAlias materialAlias, bool caster, GameObject go)
		{
			Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
			Material castMaterial = dataManager.GetMaterialFromAlias(materialAlias, true);
			Material noCastMaterial = dataManager.GetMaterialFromAlias(materialAlias, false);

			foreach (Renderer renderer in renderers)
			{
				Material materialToApply = null;
				if (renderer.name.EndsWith("_top"))
				{
					materialToApply = castMaterial;
				}
				else if (!renderer.name.Contains("shadow"))
				{
					materialToApply = caster ? castMaterial : noCastMaterial;
				}

				renderer.sharedMaterial = materialToApply;
			}
		}

		/// <summary>
		/// Renderer.bounds is a world-space box, so the size is that of the first MeshRenderer
		/// found on or under TileSizeReference, as currently placed and scaled. It is read again on
		/// every call.
		/// </summary>
		public Vector3 GetTileSize()
		{
			MeshRenderer meshRenderer = TileSizeReference.GetComponentInChildren<MeshRenderer>();
			return meshRenderer.bounds.size;
		}

		/// <summary>
		/// The grid's y maps to world z and height is zero. A tile of x 2 and z 3 with size (4, 5)
		/// gives (8, 0, 15).
		/// </summary>
		public Vector3 ToAbsoluteSize(IntVector2 size)
		{
			Vector3 tileSize = GetTileSize();
			return new Vector3(tileSize.x * size.x, 0.0f, tileSize.z * size.y);
		}

		public Vector3 ToAbsolutePosition(Vector3 position)
		{
			Vector3 tileSize = GetTileSize();
			return Mighty.Tools.Utils.VectorUtils.multiply(tileSize, position);
		}

		/// <summary>
		/// Resolves the element with GetElement's fallback, picks its rotation, then picks its
		/// prefab: a weighted random choice when alternatives exist, otherwise the main prefab.
		/// Materials are applied only when an object was created. Null comes back when no element
		/// or prefab was found.
		/// </summary>
		public GameObject InstanciatePrefab(MightyDataManager dataManager, EnvironmentAliases alias, int index, Vector3 position, Quaternion orientation, bool defaultIfInvalid = true)
		{
			PresetElement element = GetElement(alias, index, defaultIfInvalid);
			GameObject prefab = null;
			GameObject result = null;

			if (element != null)
			{
				{
					Quaternion applyOrientation = GetOrientation(element, orientation);

					if ((element.AlternativeElements != null) && (element.AlternativeElements.Count > 0))
					{
						prefab = GetRandomAlternative(element);
					}
					else if (element.Prefab != null)
					{
						prefab = element.Prefab;
					}

					if (prefab != null)
					{
						result = ObjectHelpers.InstanciatePrefab(prefab, position, applyOrientation);
					}
				}
			}

			if (result != null)
			{
				ApplyMaterials(dataManager, element, result);
			}

			return result;
		}

		/// <summary>
		/// None returns the caller's rotation unchanged. Otherwise each cardinal flag set on the
		/// element adds its rotation, and one is drawn uniformly, because the integer Random.Range
		/// excludes its upper bound. For North | South, 0 and 180 degrees each come up half the
		/// time.
		/// </summary>
		private static Quaternion GetOrientation(PresetElement element, Quaternion orientation)
		{
			if (element.OrientationConstraint == OrientationConstraint.None)
			{
				return orientation;
			}

			List<OrientationConstraint> constraintList = new List<OrientationConstraint>();
			List<Quaternion> orientationList = new List<Quaternion>();

			if ((element.OrientationConstraint & OrientationConstraint.North) == OrientationConstraint.North)
			{
				constraintList.Add(OrientationConstraint.North);
				orientationList.Add(CardinalQuaternions[OrientationConstraint.North]);
			}

			if ((element.OrientationConstraint & OrientationConstraint.East) == OrientationConstraint.East)
			{
				constraintList.Add(OrientationConstraint.East);
				orientationList.Add(CardinalQuaternions[OrientationConstraint.East]);
			}

			if ((element.OrientationConstraint & OrientationConstraint.South) == OrientationConstraint.South)
			{
				constraintList.Add(OrientationConstraint.South);
				orientationList.Add(CardinalQuaternions[OrientationConstraint.South]);
			}

			if ((element.OrientationConstraint & OrientationConstraint.West) == OrientationConstraint.West)
			{
				constraintList.Add(OrientationConstraint.West);
				orientationList.Add(CardinalQuaternions[OrientationConstraint.West]);
			}

			int index = Random.Range(0, constraintList.Count);
			return orientationList[index];
		}

		/// <summary>
		/// Comparison in the shape List.Sort takes, ordering alternatives by ascending Probability.
		/// </summary>
		private static int SortByProba(PresetAlternativeElement left, PresetAlternativeElement right)
		{
			return left.Probability.CompareTo(right.Probability);
		}

		/// <summary>
		/// Alternatives are laid out in list order with the main prefab last, and each slot ends at
		/// the running total. With alternative weights 10 and 30 and MainProbability 60, the bounds
		/// are 10, 40 and 100. A draw from 0-99 then picks the first alternative for 0-9, the
		/// second for 10-39 and the main prefab for 40-99. If all weights are zero, the draw is 0,
		/// no bound exceeds it, and null comes back.
		/// </summary>
		private static GameObject GetRandomAlternative(PresetElement element)
		{
			int size = element.AlternativeElements.Count + 1;
			List<RndSlot> sortedList = new List<RndSlot>(size);
			int sum = element.MainProbability;

			for (int i = 0; i < element.AlternativeElements.Count; i++)
			{
				sum += element.AlternativeElements[i].Probability;
			}

			int rangeStart = 0;
			for (int i = 0; i < element.AlternativeElements.Count; i++)
			{
				rangeStart += element.AlternativeElements[i].Probability;

				sortedList.Add
				(
					new RndSlot
					{
						Prefab = element.AlternativeElements[i].Prefab,
						RangeStart = rangeStart
					}
				);
			}

			sortedList.Add
			(
				new RndSlot
				{
					Prefab = element.Prefab,
					RangeStart = rangeStart + element.MainProbability
				}
			);

			int random = Random.Range(0, sum);

			for (int i = 0; i < sortedList.Count; i++)
			{
				if (random < sortedList[i].RangeStart)
				{
					return sortedList[i].Prefab;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the element's main prefab only; alternatives and orientation constraints play no
		/// part here.
		/// </summary>
		public GameObject GetPrefab(EnvironmentAliases alias, int index, bool defaultIfInvalid = true)
		{
			PresetElement element = GetElement(alias, index, defaultIfInvalid);
			GameObject result = null;

			if (element != null)
			{
				result = element.Prefab;
			}

			return result;
		}

		/// <summary>
		/// An in-range index picks that element. With defaultIfInvalid, an out-of-range index or an
		/// element without a prefab falls back to element 0, which may itself lack one. On three
		/// elements, index 7 gives element 0, or null when defaultIfInvalid is false. An empty list
		/// gives null.
		/// </summary>
		public PresetElement GetElement(EnvironmentAliases alias, int index, bool defaultIfInvalid = true)
		{
			List<PresetElement> elements = GetElements(alias);
			PresetElement result = null;

			if ((index > -1) && (index < elements.Count))
			{
				result = elements[index];
			}

			if (defaultIfInvalid)
			{
				if (elements.Count > 0)
				{
					if ((result == null) || (result.Prefab == null))
					{
						result = elements[0];
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Null and unmapped aliases count as zero.
		/// </summary>
		public int GetElementCount(EnvironmentAliases alias)
		{
			List<PresetElement> elements = GetElements(alias);

			return (elements != null) ? elements.Count : 0;
		}

		/// <summary>
		/// Returns the preset's own list, not a copy, so changes made through it change the preset.
		/// EnvironmentAliases.Null and any unlisted value give null.
		/// </summary>
		public List<PresetElement> GetElements(EnvironmentAliases alias)
		{
			switch (alias)
			{
			case EnvironmentAliases.Null:
				return null;
			case EnvironmentAliases.Floor:
				return FloorElements;
			case EnvironmentAliases.Cliff:
				return CliffElements;
			case EnvironmentAliases.Bridge:
				return BridgeElements;
			case EnvironmentAliases.BridgeStart:
				return BridgeStartElements;
			case EnvironmentAliases.BridgeCliff:
				return BridgeCliffElements;
			case EnvironmentAliases.Wall:
				return WallElements;
			case EnvironmentAliases.WallDeep:
				return WallDeepElements;
			case EnvironmentAliases.Pillar:
				return PillarElements;
			case EnvironmentAliases.PillarDeep:
				return PillarDeepElements;
			case EnvironmentAliases.Deep:
				return DeepElements;
			case EnvironmentAliases.Roof:
				return RoofElements;
			case EnvironmentAliases.Prop:
				return PropElements;
			case EnvironmentAliases.Landmark:
				return LandmarkElements;
			case EnvironmentAliases.Destructible:
				return DestructibleElements;
			case EnvironmentAliases.Teleport:
				return TeleportElements;
			case EnvironmentAliases.Animated:
				return AnimatedElements;
			default:
				return null;
			}
		}

		/// <summary>
		/// Finds the first element whose prefab name matches name in a case-sensitive ordinal
		/// comparison. Elements without a prefab are skipped, and -1 means no match or no list.
		/// </summary>
		public int FindElementIndexFromName(EnvironmentAliases alias, string name)
		{
			List<PresetElement> elements = GetElements(alias);
			int index = -1;

			if (elements != null)
			{
				for (int i = 0; i < elements.Count; i++)
				{
					GameObject prefab = elements[i].Prefab;

					if ((prefab != null) && prefab.name.Equals(name))
					{
						index = i;
						break;
					}
				}
			}


			return index;
		}

		public void ApplyPreset()
		{
			{
				// The texture goes onto each non-null material in the data manager's list, so
				// every renderer sharing those materials changes with it.
				List<Material> allEnvironmentMaterials = SingletonMonoBehaviour<MightyDataManager>.Instance.GetAllEnvironmentMaterials();

				foreach (Material material in allEnvironmentMaterials)
				{
					if (material != null)
					{
						material.SetTexture(s_albedoUniform, AlbedoTexture);
					}
				}
			}

			// Only the first directional light that Light.GetLights returns is rotated. With none,
			// an error is logged and the texture change still stands.
			Light[] directionalLights = Light.GetLights(LightType.Directional, 0);

			if (directionalLights != null && directionalLights.Length > 0)
			{
				directionalLights[0].transform.rotation = LightOrientation;
			}
			else
			{
				Debug.LogError("No directional light found in the scene !");
			}
		}
	}

}
