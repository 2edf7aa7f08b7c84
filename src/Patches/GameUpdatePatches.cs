/*
 * Harmony patches change the game's input handling while ModSettings.AccessibilityEnabled is on. A
 * postfix on isNoteButtonPressed swaps the toot result for state kept in GameplayHandler. A
 * LoadScene prefix sends one points scene load to level select. Update prefixes on several scene
 * controllers swallow Enter or Escape so the native code does not also act on them. The Escape
 * patches share EscapeGuard: whichever prefix handles a press consumes it, and later prefixes that
 * see it consumed skip their native Update. The GameController Update prefix and postfix wrap each
 * native frame with GameplayHandler's auto-correct calls.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TromboneChampAccessibility.Patches
{
    // ========== AUTO-PLAY / AUTO-TOOT (non-Switch) ==========
    [HarmonyPatch(typeof(GameController), "isNoteButtonPressed")]
    public static class AutoPlayTootPatch
    {
        /// <summary>
        /// Runs after the native check and overwrites its result. Auto-play wins outright; if its
        /// controller is null, the native result stands.
        /// </summary>
        public static void Postfix(ref bool __result)
        {
            if (!ModSettings.AccessibilityEnabled) return;

            if (Handlers.GameplayHandler.IsAutoPlayActive)
            {
                var ctrl = Handlers.GameplayHandler.ActiveAutoTootController;
                if (ctrl != null)
                    __result = ctrl.isTooting;
            }
            else
            {
                // Free play replaces the native result with the keyboard state first, so
                // auto-correct, checked next, can still override it.
                if (Handlers.GameplayHandler.IsFreePlayActive)
                {
                    __result = Handlers.GameplayHandler.IsKeyboardPlaying;
                }

                if (Handlers.GameplayHandler.IsAutoCorrectActive)
                {
                    bool lHeld, rHeld;
                    Handlers.GameplayHandler.GetAutoCorrectPianoState(out lHeld, out rHeld);
                    // Only left held gives true; right held, with or without left, gives false;
                    // neither held leaves the earlier value untouched.
                    if (lHeld || rHeld) __result = !rHeld && lHeld;
                }
            }
        }
    }

    // ========== SKIP POINTSCENE (main GameController) ==========
    [HarmonyPatch(typeof(SceneManager), "LoadScene", new System.Type[] { typeof(string) })]
    public static class AutoPlaySceneSkipPatch
    {
        // Only the string overload of LoadScene is patched; changing the ref argument changes the
        // scene the real call loads. Clearing the flag limits this to one redirect each time it is
        // set.
        public static void Prefix(ref string sceneName)
        {
            if (!ModSettings.AccessibilityEnabled) return;
            if (sceneName == "points" && Handlers.GameplayHandler.SkipPointsScene)
            {
                DebugLogger.LogState("AutoPlay: redirecting " + sceneName + " -> levelselect");
                sceneName = "levelselect";
                Handlers.GameplayHandler.SkipPointsScene = false;
            }
        }
    }

    // ========== HANDLE ESCAPE BEFORE NATIVE ==========
    [HarmonyPatch(typeof(CardSceneController), "Update")]
    public static class CardSceneControllerUpdatePatch
    {
        /// <summary>
        /// Returning false skips the whole native Update for this frame. Any exception is swallowed
        /// and falls through to the native Update.
        /// </summary>
        public static bool Prefix(CardSceneController __instance)
        {
            if (!ModSettings.AccessibilityEnabled) return true;
            if (!Input.GetKeyDown(KeyCode.Escape)) return true;
            // Another prefix already handled this Escape press, so the native Update must not act
            // on it as well.
            if (EscapeGuard.Consumed) return false;
            try
            {
                if (__instance.confirmcanvasobj != null && __instance.confirmcanvasobj.activeSelf)
                {
                    EscapeGuard.Consume();
                    __instance.clickConfirmationCancel();
                    return false;
                }
                // An open unlock window has nothing to call, so Escape is only consumed and native
                // Update skipped.
                if (__instance.unlockwindowscript != null && __instance.unlockwindowscript.screenopen)
                {
                    EscapeGuard.Consume();
                    return false;
                }
            }
            catch { }
            return true;
        }
    }

    [HarmonyPatch(typeof(TootVesselSceneScript), "Update")]
    public static class TootVesselSceneScriptUpdatePatch
    {
        public static bool Prefix(TootVesselSceneScript __instance)
        {
            if (!ModSettings.AccessibilityEnabled) return true;
            if (!Input.GetKeyDown(KeyCode.Escape)) return true;
            if (EscapeGuard.Consumed) return false;
            try
            {
                // The popup counts as open when its first child is active; the childCount test
                // keeps GetChild from throwing on an empty popup.
                if (__instance.popupobj != null && __instance.popupobj.transform.childCount > 0
                    && __instance.popupobj.transform.GetChild(0).gameObject.activeSelf)
                {
                    EscapeGuard.Consume();
                    __instance.clickPopUpNo();
                    return false;
                }
                var chest = __instance.chestscript;
                if ((chest != null && chest.screenopen) ||
                    (__instance.btn_cont_dialogue != null && __instance.btn_cont_dialogue.activeSelf))
                {
                    EscapeGuard.Consume();
                    return false;
                }
            }
            catch { }
            return true;
        }
    }

    [HarmonyPatch(typeof(TootVesselPostGameScript), "Update")]
    public static class TootVesselPostGameEscapePatch
    {
        public static bool Prefix(TootVesselPostGameScript __instance)
        {
            if (!ModSettings.AccessibilityEnabled || !Input.GetKeyDown(KeyCode.Escape)) return true;
            if (EscapeGuard.Consumed) return false;
            try
            {
                if (__instance.popupobj != null && __instance.popupobj.transform.childCount > 0
                    && __instance.popupobj.transform.GetChild(0).gameObject.activeSelf)
                {
                    EscapeGuard.Consume();
                    __instance.clickPopUpNo();
                    return false;
                }
                // activeInHierarchy is used, so a panel hidden by an inactive parent counts as
                // closed.
                if (__instance.card_grid_panel != null && __instance.card_grid_panel.activeInHierarchy)
                {
                    EscapeGuard.Consume();
                    return false;
                }
            }
            catch { }
            return true;
        }
    }

    [HarmonyPatch(typeof(PointSceneController), "Update")]
    public static class PointSceneControllerUpdatePatch
    {
        public static bool Prefix()
        {
            if (!ModSettings.AccessibilityEnabled) return true;
            // Pressing Enter skips the entire native Update for that frame, not just its Enter
            // handling.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                return false;
            return true;
        }
    }

    [HarmonyPatch(typeof(CharSelectController_new), "Update")]
    public static class CharSelectControllerUpdatePatch
    {
        public static bool Prefix()
        {
            if (!ModSettings.AccessibilityEnabled) return true;
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)
                || Input.GetKeyDown(KeyCode.Escape))
                return false;
            return true;
        }
    }

    [HarmonyPatch(typeof(SimpleFileBrowser.FileBrowserFileOperationConfirmationPanel), "LateUpdate")]
    public static class FileBrowserConfirmationPanelInputPatch
    {
        public static bool Prefix()
        {
            // Native LateUpdate is skipped only while both the accessibility setting is on and the
            // file browser is open.
            return !ModSettings.AccessibilityEnabled || !SimpleFileBrowser.FileBrowser.IsOpen;
        }
    }

    [HarmonyPatch(typeof(SimpleFileBrowser.FileBrowserAccessRestrictedPanel), "LateUpdate")]
    public static class FileBrowserAccessRestrictedPanelInputPatch
    {
        public static bool Prefix()
        {
            return !ModSettings.AccessibilityEnabled || !SimpleFileBrowser.FileBrowser.IsOpen;
        }
    }

    // ========== AUTO-CORRECT FRAME HANDLING ==========
    [HarmonyPatch(typeof(GameController), "Update")]
    public static class GameControllerUpdatePatch
    {
        /// <summary>
        /// Unlike the other patches, this prefix is not gated on the setting; the handler is always
        /// called.
        /// </summary>
        public static void Prefix(GameController __instance)
        {
            Handlers.GameplayHandler.ApplyAutoCorrectPrefix(__instance);
        }

        public static void Postfix(GameController __instance)
        {
            if (!ModSettings.AccessibilityEnabled) return;
            Handlers.GameplayHandler.AutoCorrectAdvanceFrame();
        }
    }
}
