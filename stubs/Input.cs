// Stand-in of the Unity engine: Input (axes held by the host, keys pressed for one frame) and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static HashSet<KeyCode> pending = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>
        /// An axis the host never set reads 0 here, where Unity throws an ArgumentException for an
        /// axis missing from the input settings.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);

        /// <summary>True in a frame where a key or a mouse button went down.</summary>
        public static bool anyKeyDown => down.Count > 0;

        internal static void SetAxis(string axisName, float value) => axes[axisName] = value;
        internal static void Press(KeyCode key) => pending.Add(key);

        internal static void BeginFrame()
        {
            (down, pending) = (pending, down);
            pending.Clear();
        }

        internal static void EndFrame() => down.Clear();

        internal static void Reset()
        {
            axes.Clear();
            pending.Clear();
            down.Clear();
        }
    }
}
