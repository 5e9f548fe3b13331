using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Spreads the projectiles evenly across a cone centered on the aim angle, with both edges
	/// included.
	/// </summary>
	public class AI_ProjectileEmitterBehavior_ConicalEmission : AI_ProjectileEmitterBehavior 
	{
		public uint m_ProjectileCount = 2;
		public float m_ConeAngle = 90.0f;
		
		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// For example, 3 projectiles in a 90 degree cone give 45 degree steps at -45, 0 and
			// 45.
			float step = m_ProjectileCount > 1 ? m_ConeAngle / (m_ProjectileCount - 1) : 0.0f;
			float rotationOffset = m_ProjectileCount > 1 ? m_ProjectileEmitterAngle-m_ConeAngle * 0.5f : m_ProjectileEmitterAngle;
			ProjectileEmitter emitter = animator.gameObject.GetComponent<ProjectileEmitter>();
			for (int i=0; i<m_ProjectileCount; ++i)
			{
				emitter.EmitProjectile(
					m_ProjectilePoolElement, 
					velocity: m_ProjectileVelocity,
					angle: rotationOffset + i * step);
			}
		}
	}
}
