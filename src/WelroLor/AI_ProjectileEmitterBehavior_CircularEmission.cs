using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Fires the projectiles at even angles around a full circle.
	/// </summary>
	public class AI_ProjectileEmitterBehavior_CircularEmission : AI_ProjectileEmitterBehavior
	{
		public uint m_ProjectileCount = 2;
		public bool m_MagnetTowardDirection = true;

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// For example, 4 projectiles give a 90 degree step.
			float step = 360.0f / m_ProjectileCount;
			float rotationOffset = m_ProjectileEmitterAngle;
			if (!m_MagnetTowardDirection)
			{
				// A half step offset points the shots either side of the aim angle, not along it.
				rotationOffset += step * 0.5f;
			}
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
