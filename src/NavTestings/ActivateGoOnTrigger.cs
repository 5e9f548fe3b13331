using UnityEngine;

using Rendavio;
using WelroLor;

namespace NavTestings
{
	/// <summary>
	/// Turns a chosen object on when a Targetable whose side matches the filter enters this
	/// trigger.
	/// </summary>
	public class ActivateGoOnTrigger : MonoBehaviour {

		public GameObject m_gameObjectToActivate;
		public TargetableSide m_sideFilter;

		private void OnTriggerEnter(Collider other)
		{
			Targetable targetable = other.GetComponent<Targetable>(); 

			// check filter
			if (null == targetable)
			{
				return;
			}
			// Side is used as a bit mask, so any shared bit passes and a filter of zero lets
			// nothing through.
			if ((targetable.Side & m_sideFilter) == 0)
			{
				return;
			}

			m_gameObjectToActivate.SetActive(true);
		}

	}
}
