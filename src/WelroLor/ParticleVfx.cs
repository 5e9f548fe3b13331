/*
 * Wraps the ParticleSystem on the same object as a VFX component. The system is fetched in Start,
 * so the other methods need Start to have run. Attach snaps the effect to the target's origin.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class ParticleVfx : MonoBehaviourExtended, VfxComponentBase
	{
		private ParticleSystem m_particleSystem;
		public bool ResetOnPlay = true;

		public void Start()
		{
			m_particleSystem = this.GetComponent<ParticleSystem>();
		}

		public void ActivateVFX()
		{
			// With ResetOnPlay, particles already on screen are cleared so a replay starts fresh;
			// otherwise Play continues the running system.
			if (m_particleSystem.isPlaying && ResetOnPlay)
			{
				m_particleSystem.Clear();
				m_particleSystem.Stop();
			}
			m_particleSystem.Play();
		}

		public void EndVfx()
		{
			m_particleSystem.Stop();
		}

		public GameObject GetGameObject()
		{
			return gameObject;
		}
		
		public void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor)
		{
			// Bounds and offset are ignored. Passing false keeps the zeroed local position, so the
			// effect sits at the target's origin.
			transform.localPosition = Vector3.zero;
			transform.SetParent(attachmentTransform, false);
		}
		
		public void Detach()
		{
			transform.SetParent(WelroLorEntitiesManager.Instance.transform, true);
		}
	}
}
