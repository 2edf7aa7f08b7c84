using UnityEngine;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// Lets us tell which ESC press was already consumed by the accessibility mod, so the game's
    /// own ESC bindings (pause toggles etc.) don't also fire on the same frame.
    /// </summary>
    public static class EscapeGuard
    {
        /// <summary>
        /// -1 never equals Time.frameCount, so the first Consume() succeeds and Consumed starts
        /// false.
        /// </summary>
        static int _consumedFrame = -1;

        /// <summary>One-shot guard: returns true only the first time it's called within a given
        /// frame, then false for the rest of the frame.</summary>
        public static bool Consume()
        {
            int f = Time.frameCount;
            if (_consumedFrame == f)
                return false;
            _consumedFrame = f;
            return true;
        }

        /// <summary>
        /// Checks without claiming: true only after Consume() has already succeeded this frame.
        /// </summary>
        public static bool Consumed => _consumedFrame == Time.frameCount;
    }
}
