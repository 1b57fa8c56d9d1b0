// Stand-in for the Unity engine: Input, the keyboard and mouse state of the current frame, set by the
// host or a test before the frame runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        /// <summary>The mouse wheel's turn this frame (y: positive away from the player); back to zero after the frame.</summary>
        public static Vector2 mouseScrollDelta;

        /// <summary>Presses or releases a key (mouse button n is KeyCode.Mouse0 + n) from this frame on.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed && held.Remove(key)) up.Add(key);
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            SetKey(KeyCode.Mouse0 + button, pressed);
        }

        /// <summary>Ends the frame: presses and releases are no longer new.</summary>
        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            mouseScrollDelta = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
    }

    // The keys the game names. The mouse buttons come last, as Input counts on from Mouse0.
    public enum KeyCode
    {
        Tab, Escape, H, M,
        Alpha1, Alpha2, Alpha3, Alpha4,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1
    }
}
