// Stand-in for UnityEngine's Input, Time, Cursor and Debug.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool anyKey => held.Count > 0;
        public static Vector3 mousePosition => Engine.MousePosition;
        /// <summary>The characters typed this frame, from the keys that went down.</summary>
        public static string inputString { get; internal set; } = "";
        /// <summary>
        /// An axis that was never set gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        /// <summary>
        /// Returns the same value as GetAxis, whereas Unity's GetAxis smooths keyboard and joystick
        /// input and only GetAxisRaw returns it unsmoothed.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static string[] GetJoystickNames() => (string[])(Engine.JoystickNames ?? new string[0]).Clone();

        internal static void Apply(List<(KeyCode key, bool down)> changes)
        {
            down.Clear();
            up.Clear();
            foreach (var (key, isDown) in changes)
            {
                if (isDown && held.Add(key)) down.Add(key);
                if (!isDown && held.Remove(key)) up.Add(key);
            }
            bool shift = held.Contains(KeyCode.LeftShift) || held.Contains(KeyCode.RightShift);
            var sb = new StringBuilder();
            foreach (var (key, isDown) in changes)
            {
                if (!isDown || !down.Contains(key)) continue;
                if (key >= KeyCode.A && key <= KeyCode.Z) sb.Append((char)((shift ? 'A' : 'a') + (key - KeyCode.A)));
                else if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) sb.Append((char)('0' + (key - KeyCode.Alpha0)));
                else if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) sb.Append((char)('0' + (key - KeyCode.Keypad0)));
                else if (key == KeyCode.Backspace) sb.Append('\b');
                else if (key == KeyCode.Return || key == KeyCode.KeypadEnter) sb.Append('\n');
                else if (key >= KeyCode.Space && key <= KeyCode.Tilde && key != KeyCode.Delete) sb.Append((char)key);
            }
            inputString = sb.ToString();
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }
}
