using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Tells the emitter that the sequence is over when its animator sub-state machine exits.
	/// </summary>
	public class AI_ProjectileEmitterState : StateMachineBehaviour
	{
		override public void OnStateMachineExit(Animator animator, int stateMachinePathHash)
		{
			ProjectileEmitter layerAnimControl = animator.gameObject.GetComponent<ProjectileEmitter>();
			layerAnimControl.OnSequenceEnded();
		}
	}
}
