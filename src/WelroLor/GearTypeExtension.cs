/*
 * Only TwoHandsHammer counts as a two-handed weapon.
 */
namespace WelroLor
{
	public static class GearTypeExtension
	{
		public static bool IsTwoHandsWeapon(this GearType t)
		{
			return t == GearType.TwoHandsHammer;
		}
	}
}
