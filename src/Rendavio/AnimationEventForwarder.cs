/*
 * Relays each animation event received on this object to the IAnimationEventListener components of
 * the Listeners objects, in array order, using references resolved once in Start.
 */
using UnityEngine;

namespace Rendavio
{
	public class AnimationEventForwarder : MonoBehaviour, IAnimationEventListener
	{
		public GameObject[] Listeners;

		private IAnimationEventListener[] m_iListeners;

		private void Start()
		{
			// Cache the interface
			int listenerCount = Listeners.Length;
			m_iListeners = new IAnimationEventListener[listenerCount];
			for (int i = 0; i < listenerCount; ++i)
			{
				// GetComponent yields null when the object has no listener, and that case is
				// turned into an exception naming the object.
				m_iListeners[i] = Listeners[i].GetComponent<IAnimationEventListener>();
				if (m_iListeners[i] == null)
				{
					throw new System.Exception("no IAnimationEventListener found on " + Listeners[i].name);
				}
			}
		}

		public void OnAnimationEvent(string eventName)
		{
			foreach (var listener in m_iListeners)
			{
				listener.OnAnimationEvent(eventName);
			}
		}
	}
}
