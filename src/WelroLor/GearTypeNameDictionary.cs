/*
 * Looks up display names keyed by the GearType's int value. A missing entry logs a warning and
 * falls back to the enum's name.
 */
using System.Collections.Generic;

namespace WelroLor
{
	public class GearTypeNameDictionary : Dictionary<int, string>
	{
		public string GetTypeName(GearType gearType)
		{
			string returnValue;
			if (!this.TryGetValue((int)gearType, out returnValue))
			{
				global::Debug.LogWarning("No entry in GearTypeNameDictionary for GearType \"" + gearType + "\", returning GearType's string value.", null);
				return gearType.ToString();
			}

			return returnValue;
		}
	}
}
