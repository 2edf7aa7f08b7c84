using System.Collections.Generic;
using System.Reflection;
using DavyKager;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Loads the mod once per test process, the way MelonLoader does; each test starts with nothing spoken.</summary>
    public abstract class ModTest
    {
        static ModTest()
        {
            MelonHost.LoadMod(typeof(TromboneChampAccessibility.AccessibilityMod).Assembly);
        }

        protected ModTest()
        {
            Tolk.Spoken.Clear();
        }

        protected static List<string> Spoken => Tolk.Spoken;

        protected static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Engine.Frame();
        }

        protected static void Tap(params KeyCode[] keys) => Engine.Tap(keys);

        protected static bool Said(string part) => Spoken.Exists(s => s.Contains(part));

        /// <summary>Exactly these lines were spoken since the last check.</summary>
        protected static void Heard(params string[] lines)
        {
            Assert.Equal(lines, Spoken.ToArray());
            Spoken.Clear();
        }

        // ---- reflection on the game's and the mod's non-public members ----

        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        protected static void Set(object o, string field, object value) => o.GetType().GetField(field, Any).SetValue(o, value);
        protected static object Get(object o, string field) => o.GetType().GetField(field, Any).GetValue(o);
        protected static void Call(object o, string method, params object[] args) => o.GetType().GetMethod(method, Any).Invoke(o, args);

        // ---- scene layout ----

        /// <summary>A new object under parent, at world position (x, y).</summary>
        protected static GameObject Obj(string name, GameObject parent = null, bool active = true, float y = 0, float x = 0)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform);
            go.transform.position = new Vector3(x, y, 0);
            go.SetActive(active);
            return go;
        }

        /// <summary>A Text showing text, on an object named after it.</summary>
        protected static Text Txt(string text, GameObject parent = null, bool active = true)
        {
            var t = Obj(text, parent, active).AddComponent<Text>();
            t.text = text;
            return t;
        }
    }
}
