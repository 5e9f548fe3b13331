using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Shared settings for the projectile emission behaviors that sit on animator states.
	/// </summary>
	public class AI_ProjectileEmitterBehavior : StateMachineBehaviour
	{
		public float m_ProjectileEmitterAngle = 0;
		public string m_ProjectilePoolElement = string.Empty;	// needs to be set to look for the right object pool and element
		public float m_ProjectileVelocity = 100.0f;

	}
}
