using System.Collections.Generic;
using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// IControllable that records every input from press to release in m_recordedInputs, so
    /// subclasses can read where and when each one started. Subclasses call the base methods to
    /// keep the records up to date.
    /// </summary>
    public class Controllable : IControllable
    {
        protected Dictionary<int, TapInput> m_recordedInputs = new Dictionary<int, TapInput>();

        public virtual void NotifyInputPressed(int inputId, Vector2 position, float timeStamp)
        {
            m_recordedInputs[inputId] = new TapInput(inputId, position, timeStamp);
        }

        public virtual void NotifyInputHeld(int inputId, Vector2 position, float timeStamp)
        {
            UpdateRecord(inputId, position, timeStamp);
        }

        public virtual void NotifyInputMoved(int inputId, Vector2 position, float timeStamp)
        {
            UpdateRecord(inputId, position, timeStamp);
        }

        public virtual void NotifyInputReleased(int inputId, Vector2 position, float timeStamp)
        {
            m_recordedInputs.Remove(inputId);
        }

        public virtual void ResetInputs()
        {
            m_recordedInputs.Clear();
        }

        public virtual void NotifySwipeInput(Vector3 worldDirection)
        {
        }

        /// <summary>
        /// Turns a screen move into a ground-plane direction as seen from the main camera: up on
        /// screen is the camera's flattened forward, right is its flattened right. Without a main
        /// camera the screen axes map to world X and Z.
        /// </summary>
        public Vector3 ConvertMove2DTo3D(Vector2 move)
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return new Vector3(move.x, 0f, move.y);
            }

            Vector3 forward = camera.transform.forward;
            forward.y = 0f;
            forward.Normalize();
            Vector3 right = camera.transform.right;
            right.y = 0f;
            right.Normalize();

            return right * move.x + forward * move.y;
        }

        private void UpdateRecord(int inputId, Vector2 position, float timeStamp)
        {
            TapInput input;
            if (m_recordedInputs.TryGetValue(inputId, out input))
            {
                m_recordedInputs[inputId] = input.MovedTo(position, timeStamp);
            }
        }
    }
}
