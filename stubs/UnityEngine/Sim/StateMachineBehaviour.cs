// Stand-in for the Unity engine: StateMachineBehaviour, the script attached to an Animator state.
namespace UnityEngine
{
    /// <summary>
    /// Called by the Animator that plays the state it is attached to (see RuntimeAnimatorController).
    /// Each Animator has its own copies of its controller's behaviours.
    /// </summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        // Sub-state machines are not modelled: the stand-in's controllers are one flat state list, so this is never called.
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
        }
    }
}
