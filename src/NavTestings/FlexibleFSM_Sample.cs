using UnityEngine;

using Rendavio;


namespace NavTestings
{
	/// <summary>
	/// Sample FSM that waits 3 seconds, attacks, and goes to Wait after the third attack.
	/// </summary>
	public class FlexibleFSM_Sample : FlexibleFSM {

		int attackCountdown = 3;
		
		public FlexibleFSM_Sample()
		{
			InitializeSampleFSM();
		}
		
		void InitializeSampleFSM()
		{
			// States come from the enum, so the OnEnter and OnUpdate methods must match its member
			// names.
			CreateStatesFromEnum(typeof(FlexibleFSM_SampleStates));
			
			this.InitialState = (int)FlexibleFSM_SampleStates.PrepareAttack;
		}
		
		void OnUpdatePrepareAttack()
		{
			// after 3 seconds we should attack
			if (this.ElapsedTimeInState > 3f)
			{
				this.State = (int)FlexibleFSM_SampleStates.Attack;
			}
		}
		
		void OnEnterAttack()
		{
			// count down the attacks
			attackCountdown--;
			// The countdown starts at 3 and is never reset, so Wait follows the third attack.
			if (attackCountdown <= 0)
			{
				// sample thing... after 3 attacks, go to Wait
				this.State = (int)FlexibleFSM_SampleStates.Wait;
			}
			else {
				this.State = (int)FlexibleFSM_SampleStates.PrepareAttack;
			}
		}
		
		private enum FlexibleFSM_SampleStates
		{
			PrepareAttack,
			Attack,
			Wait
		}
		
	}
	
	
	
}
