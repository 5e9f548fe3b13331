using System.Collections.Generic;
using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Input hub. ManualUpdate reads the engine's touches (or the left mouse button when no
    /// finger is down) and sends each input to every registered controllable as pressed, then
    /// held or moved every update while it lasts, then released. Positions are screen pixels;
    /// time stamps are Time.realtimeSinceStartup.
    /// </summary>
    public class ControlManager : Singleton<ControlManager>
    {
        /// <summary>
        /// The mouse stands for one finger; its id is kept clear of the touch ids.
        /// </summary>
        private const int c_mouseInputId = 100;

        /// <summary>
        /// Screen density used when the device reports none (Android's baseline density).
        /// </summary>
        private const float c_defaultDpi = 160f;

        private const float c_cmPerInch = 2.54f;

        private readonly List<IControllable> m_controllables = new List<IControllable>();

        // Inputs pressed while unlocked, with their last position; only these get the later
        // notifications, so a finger already down when the lock is lifted is ignored.
        private readonly Dictionary<int, Vector2> m_activeInputs = new Dictionary<int, Vector2>();

        private bool m_lock;

        /// <summary>
        /// While locked no input is dispatched. Locking drops the inputs in progress and tells
        /// every controllable to reset.
        /// </summary>
        public bool Lock
        {
            get { return m_lock; }
            set
            {
                if (value && !m_lock)
                {
                    m_activeInputs.Clear();
                    foreach (IControllable controllable in new List<IControllable>(m_controllables))
                    {
                        controllable.ResetInputs();
                    }
                }
                m_lock = value;
            }
        }

        /// <summary>
        /// Starts over: no controllable, no input in progress, unlocked.
        /// </summary>
        public void Initialize()
        {
            m_controllables.Clear();
            m_activeInputs.Clear();
            m_lock = false;
        }

        /// <summary>
        /// Adding one already registered does nothing.
        /// </summary>
        public void AddControllable(IControllable controllable)
        {
            if (controllable != null && !m_controllables.Contains(controllable))
            {
                m_controllables.Add(controllable);
            }
        }

        public void RemoveControllable(IControllable controllable)
        {
            m_controllables.Remove(controllable);
        }

        public void ManualUpdate()
        {
            if (m_lock)
            {
                return;
            }

            float timeStamp = Time.realtimeSinceStartup;

            if (Input.touchCount > 0)
            {
                for (int i = 0; i < Input.touchCount; ++i)
                {
                    Touch touch = Input.GetTouch(i);
                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                            Press(touch.fingerId, touch.position, timeStamp);
                            break;
                        case TouchPhase.Moved:
                        case TouchPhase.Stationary:
                            Track(touch.fingerId, touch.position, timeStamp);
                            break;
                        case TouchPhase.Ended:
                        case TouchPhase.Canceled:
                            Release(touch.fingerId, touch.position, timeStamp);
                            break;
                    }
                }
                return;
            }

            Vector2 mousePosition = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                Press(c_mouseInputId, mousePosition, timeStamp);
            }
            else if (Input.GetMouseButton(0))
            {
                Track(c_mouseInputId, mousePosition, timeStamp);
            }
            else if (m_activeInputs.ContainsKey(c_mouseInputId))
            {
                // The button is up again: the press ends where the pointer is now.
                Release(c_mouseInputId, mousePosition, timeStamp);
            }
        }

        /// <summary>
        /// Converts a pixel position (or offset) into centimetres on the screen.
        /// </summary>
        public static Vector2 GetCmPosition(Vector2 pixelPosition)
        {
            float dpi = Screen.dpi > 0f ? Screen.dpi : c_defaultDpi;
            return pixelPosition * (c_cmPerInch / dpi);
        }

        private void Press(int inputId, Vector2 position, float timeStamp)
        {
            m_activeInputs[inputId] = position;
            foreach (IControllable controllable in new List<IControllable>(m_controllables))
            {
                controllable.NotifyInputPressed(inputId, position, timeStamp);
            }
        }

        /// <summary>
        /// Moved when the position changed since the last update, held otherwise.
        /// </summary>
        private void Track(int inputId, Vector2 position, float timeStamp)
        {
            Vector2 lastPosition;
            if (!m_activeInputs.TryGetValue(inputId, out lastPosition))
            {
                return;
            }

            bool moved = lastPosition != position;
            m_activeInputs[inputId] = position;
            foreach (IControllable controllable in new List<IControllable>(m_controllables))
            {
                if (moved)
                {
                    controllable.NotifyInputMoved(inputId, position, timeStamp);
                }
                else
                {
                    controllable.NotifyInputHeld(inputId, position, timeStamp);
                }
            }
        }

        private void Release(int inputId, Vector2 position, float timeStamp)
        {
            if (!m_activeInputs.Remove(inputId))
            {
                return;
            }

            foreach (IControllable controllable in new List<IControllable>(m_controllables))
            {
                controllable.NotifyInputReleased(inputId, position, timeStamp);
            }
        }
    }
}
