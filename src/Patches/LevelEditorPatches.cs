using HarmonyLib;
using UnityEngine;

namespace TromboneChampAccessibility.Patches
{
    // ========== FREEPLAY BACKGROUND ==========
    // Native runs only when the full background's second child holds more than ten objects.
    [HarmonyPatch(typeof(BGController), "toggleFreeplayBG")]
    public static class BGControllerFreeplayBackgroundPatch
    {
        public static bool Prefix(BGController __instance)
        {
            // A missing background object blocks the native call instead of letting it run.
            if (__instance == null || __instance.fullbgobject == null) return false;
            try
            {
                Transform bgtransform = __instance.fullbgobject.transform;
                return bgtransform != null
                    && bgtransform.childCount > 1
                    && bgtransform.GetChild(1) != null
                    && bgtransform.GetChild(1).childCount > 10;
            }
            catch { return false; }
        }
    }

    // ========== LEVEL EDITOR INPUT ==========
    // Native input parsing is skipped when the handler takes over; otherwise
    // native shortcuts are announced after they ran.
    [HarmonyPatch(typeof(LevelEditorController), "parseInput")]
    public static class LevelEditorInputPatch
    {
        private static bool _nativeInputRan;
        private static LevelEditorController.editorstates _stateBeforeInput;

        public static bool Prefix(LevelEditorController __instance)
        {
            // Captured before native parsing so the announcement can compare against the state
            // prior to the shortcut.
            _stateBeforeInput = __instance != null
                ? __instance.current_editor_state
                : LevelEditorController.editorstates.lockedin;

            _nativeInputRan = !Handlers.LevelEditorHandler.ShouldSuppressNativeEditorInput(__instance);
            // The Postfix reads this flag, so suppressed frames announce nothing.
            return _nativeInputRan;
        }

        public static void Postfix(LevelEditorController __instance)
        {
            if (_nativeInputRan)
                Handlers.LevelEditorHandler.AnnounceNativeEditorShortcut(__instance, _stateBeforeInput);
        }
    }
}
