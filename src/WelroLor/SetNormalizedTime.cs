/*
 * An animator state behaviour that stretches a state's playback to a requested duration and
 * publishes a rescaled progress value for other parameters and a callback. On entry it reads
 * duration parameters from the Animator, adjusts animator.speed, computes a factor that maps clip
 * time to action time, and clears the action flags. On each update it writes the scaled progress
 * and, when the state is cancellable, opens the move, act and roll flags once progress passes
 * thresholds that are also read from the Animator. On exit it resets the progress and the flags.
 */
using WelroLor;
using UnityEngine;

namespace WelroLor
{
    public class SetNormalizedTime : StateMachineBehaviour
    {
        [SerializeField]string m_stateName;
        NormTimeUpdateDelegate m_animLengthCb;
        NormTimeUpdateDelegate m_updateFct;

        //Parameters used
        [SerializeField]
        string targetParameter = "ActionNormTime"; // Normalized Time
        /// <summary>
        /// Names of Animator parameters read or written here; the controller using this behaviour
        /// is expected to define them.
        /// </summary>
        string actionDurationParameter = "ActionDuration";
        string animationDurationParameter = "AnimationDuration";
        float normTimeFactor = 1.0f;
        string canMove = "CanMove";
        string canAct = "CanAct";
        string canRoll = "CanRoll";
        string isCancellable = "IsCancellable";
        string moveCancelAvailableTime = "MoveCancelAvailableTime";
        string actCancelAvailableTime = "ActCancelAvailableTime";
        string rollCancelLockedTimeStart = "RollCancelLockedTimeStart";
        string rollCancelLockedTimeEnd = "RollCancelLockedTimeEnd";
        string action = "Action";

        bool canBeCanceled = true;

        public string StateName { get { return m_stateName; } }
        public NormTimeUpdateDelegate UpdateFunction { set { m_updateFct = value; } }
        public NormTimeUpdateDelegate AnimLengthFunction { set { m_animLengthCb = value; } }

        // OnStateEnter is called before OnStateEnter is called on any state inside this state machine.
        // Called each time a state starts (ie switch to other state/layer)
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Sampled once on entry, so a change to IsCancellable during the state takes effect
            // only the next time the state is entered.
            canBeCanceled = animator.GetBool(isCancellable);

            animator.SetBool(action, false);
            animator.SetBool(canMove, false);
            animator.SetBool(canAct, false);
            animator.SetBool(canRoll, false);

            float animDuration = animator.GetFloat(animationDurationParameter);
            if(animDuration > 0.0f)
            {
                // Rescales the current speed so one clip pass lasts animDuration: a clip length of
                // 2 at speed 1 with AnimationDuration 4 gives speed 0.5.
                animator.speed = (stateInfo.length * animator.speed) / animDuration;
            }
            else
            {
                animator.speed = 1.0f;
            }

            normTimeFactor = 1.0f;
            float actionDuration = animator.GetFloat(actionDurationParameter);
            if (actionDuration > 0.0f)
            {
                // Progress is measured against the action duration rather than the clip. Clip
                // length 2 with ActionDuration 1 gives factor 2, so progress reaches 1 halfway
                // through the clip.
                normTimeFactor = (float)stateInfo.length / actionDuration;
            }

            if (m_animLengthCb != null)
            {
                // Reports the state's length as given by stateInfo, not the requested durations.
                m_animLengthCb(stateInfo.length);
            }

        }

        // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Abs keeps the published parameter non-negative, while the callback below gets the
            // signed value.
            float normTime = Mathf.Abs(stateInfo.normalizedTime * normTimeFactor);
            animator.SetFloat(targetParameter, normTime);

            if (m_updateFct != null)
            {
                m_updateFct(stateInfo.normalizedTime * normTimeFactor);
            }

            // Once progress reaches 1 the flags stop changing and keep their last values until
            // exit.
            if (canBeCanceled && normTime < 1.0f)
            {
                if(normTime > animator.GetFloat(moveCancelAvailableTime))
                {
                    animator.SetBool(canMove, true);
                }
                if (normTime > animator.GetFloat(actCancelAvailableTime))
                {
                    animator.SetBool(canAct, true);
                }
                // Rolling is allowed outside the locked window. With start 0.3 and end 0.6,
                // progress 0.2 or 0.7 sets CanRoll true and progress 0.45 sets it false.
                if (normTime > animator.GetFloat(rollCancelLockedTimeEnd) || normTime < animator.GetFloat(rollCancelLockedTimeStart))
                {
                    animator.SetBool(canRoll, true);
                }
                else
                {
                    animator.SetBool(canRoll, false);
                }
            }
        }

        // OnStateExit is called before OnStateExit is called on any state inside this state machine
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Resetting on exit stops this state's progress and flags from carrying over into the
            // next state.
            animator.SetFloat(targetParameter, 0.0f);
            animator.SetBool(canMove, false);
            animator.SetBool(canAct, false);
            animator.SetBool(canRoll, false);
        }
    }
}
