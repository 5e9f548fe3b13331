/*
 * Static entry point that fetches the shared TargetManager from the WelroLorEntitiesManager
 * singleton and forwards each call to it, casting the TargetableSide enum to the int keys the
 * manager uses. Side matching is bitwise: a registered list qualifies when its key shares any bit
 * with the requested side.
 */
using System.Collections.Generic;
using UnityEngine;


namespace WelroLor
{
	public static class MightyTargetManager
	{

		public static TargetManager Instance
		{
			get
			{
				return Rendavio.SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.TargetManager;
			}
		}

		public static void AppendTargetableEntities(TargetableSide eSide, List<Targetable> targets)
		{
			// Throws rather than creating a list, because results are appended to whatever the
			// caller's list already holds.
			if(targets == null)
			{
				throw new System.Exception("targets must be defined!");
			}
			int side = (int)eSide;
			foreach(int key in Instance.TargetableEntities.Keys)
			{
				if((key & side) != 0)
				{
					targets.AddRange(Instance.TargetableEntities[key]);
				}
			}
		}

		public static Targetable GetTarget(Transform entity, TargetableSide eSide, TargetRule rule)
		{
			return Instance.GetTarget(entity, (int)eSide, rule);
		}

		public static void RegisterTargetable(Targetable targettable, TargetableSide eSide)
		{
			Instance.RegisterTargettable(targettable, (int)eSide);
		}

		public static void UnregisterTargetable(Targetable targettable, TargetableSide eSide)
		{
			Instance.UnregisterTargettable(targettable, (int)eSide);
		}

		public static void ClearTargettableEntities()
		{
			Instance.ClearTargettableEntities();
		}

	}
}
