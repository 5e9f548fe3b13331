using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Fires one projectile along the aim angle when the animator state is entered.
	/// </summary>
	public class AI_ProjectileEmitterBehavior_SingleEmission : AI_ProjectileEmitterBehavior
	{
		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			ProjectileEmitter layerAnimControl = animator.gameObject.GetComponent<ProjectileEmitter>();
			layerAnimControl.EmitProjectile(
				m_ProjectilePoolElement, 
				velocity: m_ProjectileVelocity,
				angle: m_ProjectileEmitterAngle);

		}
	}

}
