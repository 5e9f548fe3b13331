using System;
using System.Collections.Generic;
using UnityEngine;

using Rendavio;

namespace NavTestings
{
	/// <summary>
	/// Shows the wall while any agent is inside the trigger and starts its hide animation when the
	/// last one leaves.
	/// </summary>
	public class WallActivator : MonoBehaviour {

		public GameObject m_Wall;

		private List<GameObject> m_GameObjectsInside = new List<GameObject>();

		private void OnTriggerEnter(Collider other)
		{
			// if is mongoloid
			if (other.GetComponent<NavMeshAgent>())
			{
				// try insert
				GameObject theMongoloid = other.gameObject;
				// A list with a Contains check keeps each object at most once, so one exit is
				// enough to remove it.
				if (!m_GameObjectsInside.Contains(theMongoloid))
				{
					m_GameObjectsInside.Add(theMongoloid);
				}

				// show the wall
				m_Wall.SetActive(true);
			}
		}

		private void OnTriggerExit(Collider other)
		{
			// if is mongoloid
			if (other.GetComponent<NavMeshAgent>())
			{
				RemoveMongoloid(other.gameObject);
			}
		}

		/// <summary>
		/// Also called by MongoloidKiller for objects destroyed while inside, since those never
		/// raise an exit.
		/// </summary>
		public void RemoveMongoloid(GameObject go)
		{
			// remove the object
			m_GameObjectsInside.Remove(go);

			// hide wall if this list is empty
			if (m_GameObjectsInside.Count == 0)
			{
				// animate the disappearance of the wall
				m_Wall.GetComponent<Animator>().SetBool ("ShouldHide", true);
				// These flags drive the same animator that NavBigWallFSM watches to turn the wall
				// off.
				m_Wall.GetComponent<Animator>().SetBool ("ShouldShow", false);
			}
		}

	}
}
