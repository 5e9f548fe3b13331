/*
 * Maps typed keys (enum values or an integer slot) to string property names and reads or writes
 * those properties through the string indexer of the owning profile, with each sealed subclass
 * supplying its own naming scheme.
 */
using UnityEngine;
using System;

namespace WelroLor
{
	/// <summary>
	/// Owner must be assigned before any indexing. The getter casts whatever the profile stores to
	/// ValueType, so a stored value of another type throws InvalidCastException.
	/// </summary>
	public abstract class Accessor<IndexType, ValueType>
	{
		public MightyOnlineProfile Owner;
		
		public abstract string GetPropertyName( IndexType index );
		
		public virtual ValueType this[IndexType index]
		{
			get{ return ( ValueType )Owner[GetPropertyName( index )]; }
			set{ Owner[GetPropertyName( index )] = value; }
		}
	}

	public sealed class MaterialsAccessor : Accessor<MaterialType, string>
	{
		public static string PropertyName( MaterialType index )
		{
			// The key is the enum's ToString, so an undefined numeric value yields its digits
			// after the prefix instead of a member name.
			return "Material_" + index.ToString();
		}
		
		public override string GetPropertyName( MaterialType index )
		{
			return PropertyName( index );
		}
	}
	
	public sealed class EquipedGearAccessor : Accessor<GearSlot, string>
	{
		public static string PropertyName( GearSlot index )
		{
			return "GearSlots_" + index.ToString();
		}
		
		public override string GetPropertyName( GearSlot index )
		{
			return PropertyName( index );
		}
	}
	
	public sealed class StashedGearAccessor : Accessor<int, string>
	{
		public static string PropertyName( int index )
		{
			// The "000" format pads to at least three digits without truncating: 7 gives
			// "StashedGear_007", 1234 gives "StashedGear_1234" and -5 gives "StashedGear_-005".
			return string.Format("StashedGear_{0:000}", index);
		}
		
		public override string GetPropertyName( int index )
		{
			return PropertyName( index );
		}
		
		public override string this[ int index ]
		{
			get{ return string.Empty; }
			set{ }
		}
	}

	public sealed class GameStatsAccessor : Accessor<GameStats, float>
	{
		public static string PropertyName( GameStats index )
		{
			// Enum.GetName returns null for a value with no member, and concatenating null leaves
			// the bare key "Stat_".
			return "Stat_" + Enum.GetName( typeof(GameStats), index );
		}
		
		public override string GetPropertyName( GameStats index )
		{
			return PropertyName( index );
		}
		
		/// <summary>
		/// These shortcuts build the key inline with the same "Stat_" prefix instead of going
		/// through the indexer, and cast the stored value to float in the same way.
		/// </summary>
		public float STR { get{ return (float)Owner["Stat_" + "STR"]; } set{ Owner["Stat_" + "STR"] = value; } }
		public float CHC { get{ return (float)Owner["Stat_" + "CHC"]; } set{ Owner["Stat_" + "CHC"] = value; } }
		public float CHD { get{ return (float)Owner["Stat_" + "CHD"]; } set{ Owner["Stat_" + "CHD"] = value; } }
		public float HP { get{ return (float)Owner["Stat_" + "HP"]; } set{ Owner["Stat_" + "HP"] = value; } }
		public float DEF { get{ return (float)Owner["Stat_" + "DEF"]; } set{ Owner["Stat_" + "DEF"] = value; } }
		public float BLOCK { get{ return (float)Owner["Stat_" + "BLOCK"]; } set{ Owner["Stat_" + "BLOCK"] = value; } }
	}
}
