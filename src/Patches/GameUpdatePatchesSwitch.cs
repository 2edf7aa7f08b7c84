/*
 * Harmony patches hand control of GameControllerSwitch note input, player movement and Update to
 * GameplaySwitchHandler. The handler can veto native movement and the native Update. Each frame it
 * prepares state before the native Update and advances its input frame afterward.
 */
using HarmonyLib;
using UnityEngine;

namespace TromboneChampAccessibility.Patches
{
    // ========== AUTO-PLAY / AUTO-TOOT (Switch mode: GameControllerSwitch.isNoteButtonPressed) ==========
    [HarmonyPatch(typeof(GameControllerSwitch), "isNoteButtonPressed")]
    public static class GameControllerSwitchTootPatch
    {
        public static void Postfix(GameControllerSwitch __instance, ref bool __result)
        {
            Handlers.GameplaySwitchHandler.ApplyTootPostfix(__instance, ref __result);
        }
    }

    // ========== SWITCH PLAYER MOVEMENT ==========
    // Only for players whose scene controller is a GameControllerSwitch;
    // the handler decides whether native movement runs.
    [HarmonyPatch(typeof(PlayerController), "doMovementControl")]
    public static class SwitchPlayerMovementPatch
    {
        public static bool Prefix(PlayerController __instance)
        {
            if (!ModSettings.AccessibilityEnabled || __instance == null) return true;
            if (__instance.scenevariables == null) return true;
            // This is an exact type comparison, so subclasses of GameControllerSwitch keep native
            // movement.
            if (__instance.scenevariables.GetType() != typeof(GameControllerSwitch)) return true;

            return Handlers.GameplaySwitchHandler.ApplyMovementPrefix(__instance);
        }
    }

    // ========== SWITCH GAME UPDATE ==========
    [HarmonyPatch(typeof(GameControllerSwitch), "Update")]
    public static class GameControllerSwitchUpdatePatch
    {
        public static bool Prefix(GameControllerSwitch __instance)
        {
            // When native Update is suppressed, PrepareUpdate is not called, and the postfix still
            // runs.
            if (Handlers.GameplaySwitchHandler.ShouldSuppressNativeUpdate(__instance)) return false;
            Handlers.GameplaySwitchHandler.PrepareUpdate(__instance);
            return true;
        }

        public static void Postfix(GameControllerSwitch __instance)
        {
            Handlers.GameplaySwitchHandler.AdvanceInputFrame(__instance);
        }
    }
}
