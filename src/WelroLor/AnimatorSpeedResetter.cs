/*
 * Resets playback speed to 1 whenever the animator enters a state that carries this behaviour, so
 * a speed changed earlier does not carry over; update and exit do nothing.
 */
using UnityEngine;

namespace WelroLor {
    public class AnimatorSpeedResetter : StateMachineBehaviour {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.speed = 1;
        }

        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {

        }

        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {

        }
    }
}
