namespace TromboneChampAccessibility
{
    /// <summary>
    /// The one way the mod speaks. Text is handed to the screen reader through Tolk without
    /// interrupting, so several calls in one frame are heard in the order they were made.
    /// </summary>
    public static class ScreenReader
    {
        /// <summary>Queues the text behind whatever is being spoken. Null or empty text is skipped.</summary>
        public static void SayQueued(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            DavyKager.Tolk.Output(text, false);
        }
    }
}
