// Stand-in for the engine's player loop, driven by the host: Engine.Frame, keys, mouse buttons, axes and joysticks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<(KeyCode, bool)> pending = new List<(KeyCode, bool)>();

        /// <summary>MelonLoader's per-frame hook; raised each frame before the behaviours' Update.</summary>
        public static event Action OnFrame;

        /// <summary>Returned by Input.GetJoystickNames().</summary>
        public static string[] JoystickNames { get; set; } = new string[0];

        /// <summary>Returned by Input.mousePosition.</summary>
        public static Vector3 MousePosition { get; set; }

        public static void Press(params KeyCode[] keys) { foreach (KeyCode k in keys) pending.Add((k, true)); }

        public static void Release(params KeyCode[] keys) { foreach (KeyCode k in keys) pending.Add((k, false)); }

        public static void Tap(params KeyCode[] keys) { Press(keys); Frame(); Release(keys); Frame(); }

        public static void SetAxis(string name, float value) => Input.axes[name] = value;

        /// <summary>Mouse button 0, 1, 2... (KeyCode.Mouse0 + button); takes effect at the next Frame like a key.</summary>
        public static void SetMouseButton(int button, bool down) => pending.Add((KeyCode.Mouse0 + button, down));

        /// <summary>One engine frame: time, input, OnFrame, Start/Update/LateUpdate, then the audio pass.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            var changes = pending.ToList();
            pending.Clear();
            Input.Apply(changes);

            OnFrame?.Invoke();

            MonoBehaviour[] behaviours = MonoBehaviour.all.ToArray();
            foreach (MonoBehaviour mb in behaviours)
                if (mb.live && !mb.IsDead && !mb.started) { mb.started = true; mb.Call("Start"); }
            foreach (MonoBehaviour mb in behaviours)
                if (mb.live && !mb.IsDead && mb.started) mb.Call("Update");
            foreach (MonoBehaviour mb in behaviours)
                if (mb.live && !mb.IsDead && mb.started) mb.Call("LateUpdate");

            AudioSource.MixAll();
        }
    }
}
