/*
 * Parses material IDs into a type and an element, marks some material types as universal and gives
 * each type a rarity. GearRankUpRecipe lists the materials required for a rank up and adds their
 * counts into a resources pack, in a cell indexed by type and element.
 */
using System;
using System.Text.RegularExpressions;

namespace WelroLor
{
	public class GearMaterial
	{
		MaterialType m_type;
		MaterialElement m_element;

		public MaterialType Type => m_type;

	    public MaterialElement Element => m_element;

	    /// <summary>
	    /// The first group is greedy, so the split falls at the last underscore:
	    /// "Materials_A_1_Universal" gives type "A_1" and element "Universal".
	    /// </summary>
	    static Regex s_materialRegex = new Regex(@"Materials_(\S+)_(\S+)");

		public static bool GetMaterialDataFromID(string materialID, out MaterialType materialType, out MaterialElement materialElement)
	    {
		    var matches = s_materialRegex.Matches(materialID);
		    // These defaults are returned when the ID does not match.
		    materialType = MaterialType.A_1;
		    materialElement = MaterialElement.Universal;
		    if (matches.Count == 0)
			    return false;
		    var groupCollection = matches[0].Groups;
		    string type = groupCollection[1].Value;
		    string element = groupCollection[2].Value;
		    try
		    {
			    materialType = (MaterialType) Enum.Parse(typeof(MaterialType), type);
		    }
		    catch (System.ArgumentException)
		    {
			    throw new ArgumentException(string.Format("Wrong format for id {0} : unknown material type {1}", materialID, type));
		    }

		    try
		    {
			    materialElement = (MaterialElement) Enum.Parse(typeof(MaterialElement), element);
		    }
		    catch (System.ArgumentException)
		    {
			    throw new ArgumentException(string.Format("Wrong format for id {0} : unknown material element {1}", materialID, element));
		    }
		    return true;
	    }

	    public static bool IsUniversal( MaterialType type )
	    {
		    switch ( type )
		    {
			    case MaterialType.A_2:
			    case MaterialType.C_1:
			    case MaterialType.C_2:
			    case MaterialType.C_3:
			    case MaterialType.C_4:
			    case MaterialType.D_2:
			    case MaterialType.E_2:
				    return true;
			    default:
				    return false;
		    }
	    }

	    /// <summary>
	    /// Rarity runs from 1 to 5, and types not listed get 0.
	    /// </summary>
	    public static int GetRarity(MaterialType type)
	    {
		    switch (type)
		    {
			    case MaterialType.A_1:
			    case MaterialType.A_2:
				    return 5;
				case MaterialType.B_1:
					return 1;
		    case MaterialType.B_2:
					return 2;
				case MaterialType.B_3:
					return 3;
				case MaterialType.B_4:
					return 4;
				case MaterialType.B_5:
					return 5;
				case MaterialType.C_1:
					return 2;
				case MaterialType.C_2:
					return 3;
				case MaterialType.C_3:
					return 4;
				case MaterialType.C_4:
					return 5;
				case MaterialType.D_1:
					return 3;
				case MaterialType.D_2:
					return 5;
				case MaterialType.E_1:
					return 4;
				case MaterialType.E_2:
					return 5;
				default:
				    return 0;
		    }
	    }
	 
	}
	
	public struct GearRankUpRecipe
	{
		
		public struct RankUpRecipeMaterialDescription
		{
			public MaterialType m_materialType;
			public MaterialElement m_materialElement;
			public uint m_materialCount;
			
			/// <summary>
			/// The count is parsed before the ID. A non-matching ID throws InvalidCastException,
			/// and an unknown type or element name throws ArgumentException from
			/// GetMaterialDataFromID.
			/// </summary>
			public RankUpRecipeMaterialDescription(string materialID, string materialCount)
			{
				if (!uint.TryParse(materialCount, out m_materialCount))
				{
					throw new System.Exception(string.Format("could not parse materialCount {0} to uint, for materialID {1}", materialCount, materialID));
				}

				if (!GearMaterial.GetMaterialDataFromID(materialID, out m_materialType, out m_materialElement))
				{
					throw new System.InvalidCastException(string.Format("MaterialID \"{0}\" could not be parsed correctly.", materialID));
				}
			}
		}

		public RankUpRecipeMaterialDescription[] m_requiredMaterials;

		/// <summary>
		/// Counts accumulate, so two entries with the same type and element, of 3 and 2, add 5 to
		/// that cell.
		/// </summary>
		public void AddToResourcesPack(ref MightyResourcesPack costPack)
		{
			for (int i = 0; i < m_requiredMaterials.Length; i++)
			{
				costPack.Materials[(int)m_requiredMaterials[i].m_materialType, (int)m_requiredMaterials[i].m_materialElement] += m_requiredMaterials[i].m_materialCount;
			}
		}
	}



	public class NewItemSystemNotImplementedException : NotImplementedException {}
}
