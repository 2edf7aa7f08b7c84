/*
 * Two Harmony prefixes on the level editor controller. One skips the editor's mouse parsing
 * whenever the level-editor handler asks for it. The other changes what the load button does. A
 * prefix returning false skips the original method; returning true lets it run.
 */
using HarmonyLib;
using UnityEngine;

namespace TromboneChampAccessibility.Patches
{
    [HarmonyPatch(typeof(LevelEditorController), "parseMouseInput")]
    public static class LevelEditorMouseInputPatch
    {
        public static bool Prefix(LevelEditorController __instance)
        {
            return !TromboneChampAccessibility.Handlers.LevelEditorHandler.ShouldSuppressEditorMouseInput(__instance);
        }
    }

    [HarmonyPatch(typeof(LevelEditorController), "clickLoad")]
    public static class LevelEditorLoadGuardPatch
    {
        /// <summary>
        /// When any of the four lists has entries, the game's private showModal is invoked with
        /// UNLOAD_LEVEL and the original clickLoad is skipped. Otherwise loading proceeds directly.
        /// </summary>
        public static bool Prefix(LevelEditorController __instance)
        {
            if (__instance == null)
                return true;

            // The unload/load modal is a UX prompt. The editor can legitimately
            // have an empty current level with no file loaded yet; never let that
            // generic modal guard kill the nested accessible Load list.
            bool hasLiveLists = (__instance.list_allnotes != null && __instance.list_allnotes.Count > 0)
                             || (__instance.list_alllyrics != null && __instance.list_alllyrics.Count > 0)
                             || (__instance.list_allbgevents != null && __instance.list_allbgevents.Count > 0)
                             || (__instance.list_allimprovzones != null && __instance.list_allimprovzones.Count > 0);
            if (!hasLiveLists)
                return true;

            // If the method lookup fails or the call throws, the exception is swallowed and the
            // original clickLoad runs.
            try
            {
                var showModal = typeof(LevelEditorController).GetMethod("showModal", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (showModal != null)
                {
                    showModal.Invoke(__instance, new object[] { LevelEditorController.modal_actions.UNLOAD_LEVEL });
                    return false;
                }
            }
            catch
            {
            }

            return true;
        }
    }
}
