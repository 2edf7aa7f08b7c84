namespace TromboneChampAccessibility
{
    /// <summary>
    /// The mod's switches. All start on; the main class flips them from the keyboard and speaks the
    /// new state.
    /// </summary>
    public static class ModSettings
    {
        /// <summary>Master switch: off, every handler and patch leaves the game to itself.</summary>
        public static bool AccessibilityEnabled { get; set; } = true;

        /// <summary>Lyrics are spoken during a song.</summary>
        public static bool LyricsEnabled { get; set; } = true;

        /// <summary>The note reader speaks the coming notes during a song.</summary>
        public static bool NoteReaderEnabled { get; set; } = true;

        /// <summary>Each piano key played speaks its note name.</summary>
        public static bool PianoNoteAnnounceEnabled { get; set; } = true;
    }
}
