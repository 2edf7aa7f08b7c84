using System;
using MelonLoader;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// The one way the mod speaks. Text is handed to the screen reader through Tolk without
    /// interrupting, so several calls in one frame are heard in the order they were made.
    /// </summary>
    public static class ScreenReader
    {
        /// <summary>
        /// Queues the text behind whatever is being spoken. Null or empty text is skipped. A failing
        /// screen-reader bridge is logged and never reaches the handler that spoke.
        /// </summary>
        public static void SayQueued(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            try
            {
                DavyKager.Tolk.Output(text, false);
            }
            catch (Exception ex)
            {
                MelonLogger.Msg($"[ScreenReader] Output failed: {ex.Message}");
            }
        }
    }
}
