// Stand-in for UnityEngine Input, KeyCode, Cursor, CursorLockMode, CursorMode (UnityEngine.InputLegacyModule / CoreModule).
// No device is attached: everything reads idle unless a caller sets state with SetKey / SetAxis / mousePosition.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        /// <summary>
        /// Nothing in this class writes to these tables, so GetKey and GetKeyDown are always false
        /// and GetAxis is always 0. Unity reads live devices, and GetAxis throws an
        /// ArgumentException for an axis name that is not set up in the input settings.
        /// </summary>
        static readonly Dictionary<KeyCode, bool> keys = new Dictionary<KeyCode, bool>();
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => keys.TryGetValue(key, out bool p) && p;
        public static bool GetKeyDown(KeyCode key) => downFrame.TryGetValue(key, out int f) && f == Time.frameCount;
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static Vector3 mousePosition { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>Not in Unity: the last cursor image, hotspot and mode given to SetCursor.</summary>
        public static Texture2D currentTexture { get; private set; }
        public static Vector2 currentHotspot { get; private set; }
        public static CursorMode currentMode { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            currentTexture = texture; currentHotspot = hotspot; currentMode = cursorMode;
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
}
