using System.Reflection;
using HarmonyLib;
using TromboneChampAccessibility.Handlers;
using UnityEngine;

namespace TromboneChampAccessibility.Patches
{
    // While a Level Select sub-mode is open, the game's Update() is skipped so that
    // a Select/Cancel press cannot back out of Level Select. btntimer is still
    // counted down here so its cooldown keeps advancing.

    [HarmonyPatch(typeof(LevelSelectController), "Update")]
    public static class LevelSelectUpdatePatch
    {
        /// <summary>
        /// Cached on first use so the reflective lookup of btntimer happens once, not every frame.
        /// </summary>
        private static FieldInfo _btntimerField;

        public static bool Prefix(LevelSelectController __instance)
        {
            if (!ModSettings.AccessibilityEnabled)
                return true;

            // Consume any ESC we intercepted in the sub-mode close handler this frame,
            // so the game's own ESC-to-main-menu logic also sees it as handled.
            if (LevelSelectHandler.ConsumeEscapeForThisFrame)
            {
                // The flag is cleared so only one frame of Update is skipped per intercepted ESC.
                LevelSelectHandler.ConsumeEscapeForThisFrame = false;
                return false; // skip Update — ESC was already consumed by sub-mode close
            }
            if (EscapeGuard.Consumed) return false; // a key the handler consumed this frame (popup, leaderboard) is not the game's too
            // Enforce complete input lockdown while the Collection tile is opening
            if (LevelSelectHandler.IsCollectionOpenInputGuardActive)
            {
                return false;
            }

            // Freeze Level Select input while Leaderboard tile is transitioning to avoid aggressive backing out
            if (LevelSelectHandler.IsLeaderboardInputGuardActive(__instance))
            {
                return false;
            }

            // With no sub-mode open, the game's Update runs normally.
            if (!LevelSelectHandler.IsSubModeActive)
                return true;

            // Decrement btntimer manually so its internal cooldown still advances.
            if (_btntimerField == null)
                _btntimerField = AccessTools.Field(typeof(LevelSelectController), "btntimer");

            if (_btntimerField != null)
            {
                float deltaTime = Time.deltaTime;
                float timer = (float)_btntimerField.GetValue(__instance);
                // A timer already at or below zero is left untouched, so a finished cooldown is
                // never written back.
                if (timer > 0f)
                {
                    timer -= deltaTime;
                    // Clamped so one long frame cannot push the cooldown negative; for example
                    // 0.01 minus a 0.05 deltaTime gives 0, not -0.04.
                    if (timer < 0f) timer = 0f;
                    _btntimerField.SetValue(__instance, timer);
                }
            }

            return false; // block rest of Update() — Left/Right repeaters and back press all inside
        }
    }
}
