/*
 * Turns horizontal drag input into spinning a target around its up axis, with momentum. The input
 * callbacks lock onto the first pressed input id and add its x movement into m_move. ManualUpdate
 * runs once per frame: it converts that movement into speed, or slows toward zero when there was
 * none, and passes the frame's angle to the target. Assigning ControlledTarget stops the old
 * target, starts the new one and drops the current input.
 */
namespace WelroLor
{
    using UnityEngine;
    using Rendavio;

    [System.Serializable]
    public class MightyRotationController : IControllable
    {
        /// <summary>
        /// Start and Stop bracket the period during which the target receives RotateAroundUp calls.
        /// </summary>
        public interface IMRCTarget
        {
            void StartControlledRotation();
            void RotateAroundUp(float angle);
            void StopControlledRotation();
        }

        [System.NonSerialized]
        MightyRotationController.IMRCTarget m_controlledTarget;
        public IMRCTarget ControlledTarget
        {
            get
            {
                return m_controlledTarget;
            }
            set
            {
                // The old target is stopped even when the same target is assigned again, and it is
                // then restarted.
                if (m_controlledTarget != null)
                {
                    m_controlledTarget.StopControlledRotation();
                }

                m_controlledTarget = value;
                
                if (m_controlledTarget != null)
                {
                    m_controlledTarget.StartControlledRotation();
                }

                ResetInputs();
            }
        }

        [SerializeField]
        float m_acceleration = 1000;
        [SerializeField]
        float m_deceleration = 2000;

        // This allows to reverse controls (-1 by default)
        float m_orientationSign = -1;

        bool m_isControlling;
        int m_currentControlInput;
        float m_lastInputX;

        float m_move;
        float m_speed;

        public void ManualUpdate()
        {
            if (ControlledTarget == null) { return; }

            float timeDelta = Time.deltaTime;
            if (Mathf.Abs(m_move) > 0)
            {
                // Convert move into speed if moving
                float speedDelta = m_move / timeDelta;
                m_move = 0;

                // Apply the acceleration while moving
                speedDelta *= Mathf.Deg2Rad * m_orientationSign * m_acceleration / Screen.width;
                m_speed += speedDelta;
            }
            else
            {
                // Mathf.Sign returns 1 for zero, so a stopped speed is pushed slightly negative.
                // The sign check below then sets it back to 0, so deceleration never overshoots
                // past zero.
                float oldSpeedValue = Mathf.Sign(m_speed);

                // Else decelerate without inverting orientation
                m_speed += oldSpeedValue * (-1) * m_deceleration * timeDelta;
                if (Mathf.Sign(m_speed) != oldSpeedValue)
                {
                    m_speed = 0;
                }
            }

            m_controlledTarget.RotateAroundUp(m_speed * timeDelta);
        }

        void OnMoved(float x)
        {
            // Only the change since the last reported x is added, so several moves in one frame
            // add up to that frame's total drag.
            float deltaX = x - m_lastInputX;
            m_lastInputX = x;

            m_move += deltaX;
        }

        public void NotifyInputPressed(int inputId, Vector2 position, float timeStamp)
        {
            // A second input is ignored while one is already driving the rotation.
            if (m_isControlling) { return; }
            if (ControlledTarget == null) { return; }

            m_isControlling = true;
            m_currentControlInput = inputId;

            m_lastInputX = position.x;
        }

        public void NotifyInputHeld(int inputId, Vector2 position, float timeStamp)
        {
            if (!m_isControlling) { return; }
            if (m_currentControlInput != inputId) { return; }
        }

        public void NotifyInputMoved(int inputId, Vector2 position, float timeStamp)
        {
            if (!m_isControlling) { return; }
            if (m_currentControlInput != inputId) { return; }

            OnMoved(position.x);
        }

        public void NotifyInputReleased(int inputId, Vector2 position, float timeStamp)
        {
            if (!m_isControlling) { return; }
            if (m_currentControlInput != inputId) { return; }

            // The release position counts as a final move before control ends; the speed built up
            // so far keeps decaying in ManualUpdate.
            OnMoved(position.x);

            ResetInputs();
        }

        public void ResetInputs()
        {
            m_isControlling = false;
        }
    }
}
