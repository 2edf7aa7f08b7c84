// Stand-in for MelonLoader's loader: loads a mod assembly, applies its Harmony patches and calls its hooks.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelonLoader
{
    public static class MelonHost
    {
        static readonly Dictionary<Assembly, MelonMod> Loaded = new Dictionary<Assembly, MelonMod>();

        public static MelonMod LoadMod(Assembly asm)
        {
            if (Loaded.TryGetValue(asm, out MelonMod mod)) return mod;
            MelonInfoAttribute info = asm.GetCustomAttribute<MelonInfoAttribute>()
                ?? throw new InvalidOperationException(asm.GetName().Name + " has no MelonInfo attribute");
            mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            Loaded[asm] = mod;
            new HarmonyLib.Harmony(info.Name + " " + asm.GetName().Name).PatchAll(asm);
            // Only three hooks are driven here; MelonLoader also calls others, such as
            // OnLateUpdate and OnSceneWasInitialized.
            mod.OnInitializeMelon();
            SceneManager.sceneLoaded += (scene, mode) => mod.OnSceneWasLoaded(scene.buildIndex, scene.name);
            Engine.OnFrame += mod.OnUpdate;
            return mod;
        }
    }
}
