// A stand-in for Unity's engine: input as the host sets it, the screen and the clock.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { W, A, S, D, Space, LeftShift, RightShift, LeftControl }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        // The host's hooks: what is held, pressed and moved in the coming frames.
        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode> ();
        public static readonly bool[] mouseButtons = new bool[3];
        public static float mouseX, mouseY;
        public static Touch[] touches = new Touch[0];

        /// <summary>
        /// Always the screen centre here; in Unity it follows the pointer.
        /// </summary>
        public static Vector3 mousePosition => new Vector3 (Screen.width / 2, Screen.height / 2, 0);

        public static bool GetKey (KeyCode key) => keys.Contains (key);

        public static bool GetMouseButton (int button) => mouseButtons[button];

        public static float GetAxis (string axisName) {
            switch (axisName) {
                // Jumps straight to -1, 0 or 1 here, whereas Unity's default axes ease toward it
                // over several frames.
                case "Horizontal": return (GetKey (KeyCode.D) ? 1 : 0) - (GetKey (KeyCode.A) ? 1 : 0);
                case "Vertical": return (GetKey (KeyCode.W) ? 1 : 0) - (GetKey (KeyCode.S) ? 1 : 0);
                case "Mouse X": return mouseX;
                default: return mouseY;
            }
        }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime = 1 / 60f;
    }
}
