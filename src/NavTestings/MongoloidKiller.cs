using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Rendavio;

namespace NavTestings
{
	/// <summary>
	/// Destroys each agent object 0.8 seconds after it enters the trigger, and takes it out of the
	/// wall's count first.
	/// </summary>
	public class MongoloidKiller : MonoBehaviour {

		public WallActivator m_WallActivator;

		private Dictionary<GameObject, float> m_GameObjectsToKill = new Dictionary<GameObject, float>();

		private void OnTriggerEnter(Collider other)
		{
			// if is mongoloid
			if (other.GetComponent<NavMeshAgent>())
			{
				// try insert
				GameObject theMongoloid = other.gameObject;
				// An object already counting down keeps its timer when it enters again.
				if (!m_GameObjectsToKill.ContainsKey(theMongoloid))
				{
					m_GameObjectsToKill.Add(theMongoloid, 0.8f);
				}
			}
		}

		private void Update()
		{
			// iterate and kill mongoloiz
			for (int i = m_GameObjectsToKill.Count; i > 0; i--)
			{
				// get the element to process
				GameObject currentGo = m_GameObjectsToKill.ElementAt(i-1).Key;
				float currentTimedown = m_GameObjectsToKill[currentGo];

				currentTimedown -= Time.deltaTime;
				if (currentTimedown > 0)
				{
					// just update time remaining
					m_GameObjectsToKill[currentGo] = currentTimedown;
				}
				else
				{
					// destroy element: is the child of the Navmesh AGENT; destroy it to remove the mongoloid
					m_GameObjectsToKill.Remove(currentGo);

					// The wall must drop the object before it is destroyed, or its occupant list
					// keeps a destroyed entry.
					m_WallActivator.RemoveMongoloid(currentGo);

					Destroy(currentGo);
				}
			}
		}
	}
}
