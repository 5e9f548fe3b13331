// Stand-in for the Unity engine: Input (static state the host or a test sets; edges last one frame) and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Mouse0 = 323,
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
    }

    // SetKey/SetMouseButton change a key's state; GetKeyDown/GetKeyUp (and the mouse forms) report the change
    // during the next frame and are cleared when that frame ends. SetTouches gives the touches of the next frame only.
    public sealed class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static Gyroscope s_gyro = new Gyroscope();
        private static Touch[] s_touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }

        public static bool multiTouchEnabled { get; set; } = true;

        public static Gyroscope gyro
        {
            get { return s_gyro; }
        }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && s_held.Add(key))
            {
                s_down.Add(key);
            }
            else if (!pressed && s_held.Remove(key))
            {
                s_up.Add(key);
            }
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            SetKey(KeyCode.Mouse0 + button, pressed);
        }

        public static int touchCount
        {
            get { return s_touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        public static void SetTouches(params Touch[] touches)
        {
            s_touches = touches != null ? (Touch[])touches.Clone() : new Touch[0];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_up.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return s_held.Contains(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_down.Contains(KeyCode.Mouse0 + button);
        }

        internal static void EndFrame()
        {
            // Touches last a single frame in this stub; in Unity a finger that stays down keeps
            // showing in touchCount and GetTouch every frame until it ends, so a test must set it
            // again.
            s_touches = new Touch[0];
            s_down.Clear();
            s_up.Clear();
        }

        internal static void ResetInput()
        {
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_gyro = new Gyroscope();
            s_touches = new Touch[0];
            mousePosition = new Vector3(0f, 0f, 0f);
            multiTouchEnabled = true;
        }
    }
}
