using MelonLoader;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// Diagnostics to the MelonLoader log. Each call is one formatted line, nothing more, because
    /// some run often (LogState on every FreePlay snap).
    /// </summary>
    public static class DebugLogger
    {
        public static void Log(LogCategory category, string message)
        {
            MelonLogger.Msg($"[{category}] {message}");
        }

        public static void Log(LogCategory category, string source, string message)
        {
            MelonLogger.Msg($"[{category}] [{source}] {message}");
        }

        /// <summary>A key the player pressed and what the mod did with it.</summary>
        public static void LogInput(string key, string action)
        {
            MelonLogger.Msg($"[Input] {key}: {action}");
        }

        public static void LogState(string message)
        {
            MelonLogger.Msg($"[State] {message}");
        }
    }
}
