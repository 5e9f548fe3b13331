/*
 * Holds targetable entities in lists keyed by the exact side value they registered with, and picks
 * the best one for a requester using a caller-supplied scoring rule. Searches match keys bitwise
 * against the requested side, but registration and removal use the key as given, so an entity must
 * be unregistered with its registration side.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public class TargetManager
    {

		public TargetManager()
		{
			m_targettableEntities = new Dictionary<int, List<Targetable>>();
		}

		public Dictionary<int, List<Targetable> > TargetableEntities
		{
			get
			{
				return m_targettableEntities;
			}
		}

		public Targetable GetTarget(Transform entity, int side, TargetRule rule)
		{
			float bestValue = float.PositiveInfinity;
			Targetable result = null;

			foreach(int key in m_targettableEntities.Keys)
			{
				if((key & side) != 0)
				{
					List<Targetable> targetables = m_targettableEntities[key];

					for(int j = 0; j < targetables.Count; j++)
					{
						Targetable currentTarget = targetables[j];
						if(currentTarget.IsTargetable())
						{
							// Lower scores win, and PriorityFactor scales the rule's value: a rule
							// score of 16 with factor 0.5 gives 8, which beats another target
							// scoring 10 at factor 1.
							float value = rule(entity, currentTarget) * currentTarget.PriorityFactor;

							// Scores at or below -1 are rejected, and the strict less-than keeps
							// the first candidate on a tie; null is returned when nothing
							// qualifies.
							if(value > -1 && value < bestValue)
							{
								bestValue = value;
								result = currentTarget;
							}
						}
					}
				}
			}
			return result;
		}

		public void RegisterTargettable(Targetable targettable, int side)
		{
			if(!m_targettableEntities.ContainsKey(side))
			{
				m_targettableEntities[side] = new List<Targetable>();
			}

			if(!m_targettableEntities[side].Contains(targettable))
			{
				m_targettableEntities[side].Add(targettable);
			}
			else
			{
				Debug.LogWarning("Trying to insert a targettable entity that is already in the list");
			}
		}

		public void UnregisterTargettable(Targetable targettable, int side)
		{
			if(m_targettableEntities.ContainsKey(side) && m_targettableEntities[side].Contains(targettable))
			{
				m_targettableEntities[side].Remove(targettable );
			}
			else
			{
				Debug.LogWarning("Trying to remove a targettable entity that is not in the list");
			}
		}

		public void ClearTargettableEntities()
		{
			m_targettableEntities.Clear();
		}

		private Dictionary<int, List<Targetable> > m_targettableEntities;

    }
}
