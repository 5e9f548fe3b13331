/*
 * Calls StateComplete on every state update while the animator float ActionNormTime is at least 1.
 */
using UnityEngine;

namespace WelroLor {   
    public sealed class ActionStateCompleteNotifier : StateCompleteNotifier
    {
        private string targetParameter = "ActionNormTime";

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (animator.GetFloat(targetParameter) >= 1f) {
                StateComplete();
            }
        }
    }
}
