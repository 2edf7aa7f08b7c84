using HarmonyLib;

/// <summary>
/// Harmony patch on CollectionChooser.Update() that suppresses the chooser's native input
/// while the collection-open input guard is active.
/// </summary>
[HarmonyPatch(typeof(CollectionChooser), "Update")]
public static class CollectionChooserUpdatePatch
{
    /// <summary>
    /// Returning false skips the chooser's own Update while the guard is on, so keys for the mod
    /// don't also move the native chooser.
    /// </summary>
    public static bool Prefix()
    {
        if (!TromboneChampAccessibility.ModSettings.AccessibilityEnabled) return true;

        if (!TromboneChampAccessibility.Handlers.LevelSelectHandler.IsCollectionOpenInputGuardActive) return true;

        // Skip original while the guard is active
        return false;
    }
}

/// <summary>
/// Blocks the game's clickPlay while the collection-open input guard is active.
/// </summary>
[HarmonyPatch(typeof(LevelSelectController), "clickPlay")]
public static class LevelSelectClickPlayPatch
{
    /// <summary>
    /// Blocks Play only while the guard is on; with accessibility off the game always runs
    /// normally.
    /// </summary>
    public static bool Prefix()
    {
        if (!TromboneChampAccessibility.ModSettings.AccessibilityEnabled) return true;
        return !TromboneChampAccessibility.Handlers.LevelSelectHandler.IsCollectionOpenInputGuardActive;
    }
}
