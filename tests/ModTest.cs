using System.Collections.Generic;
using DavyKager;
using MelonLoader;
using UnityEngine;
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
    }
}
