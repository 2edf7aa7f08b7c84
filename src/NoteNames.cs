using System;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// Note names ("C4", "C#4") for the game's pitches. Pitch y = 0 is C4 and every 13.75 units
    /// is one semitone, so 165 is an octave. The gameplay piano's key index i sounds (i - 22)
    /// semitones from C4: index 0 is D2, 22 is C4, 35 is C#5.
    /// </summary>
    public static class NoteNames
    {
        const float UnitsPerSemitone = 13.75f;
        const int PianoIndexOfC4 = 22;

        static readonly string[] Names = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        /// <summary>
        /// Rounds to the nearest semitone, so a pitch between two notes is named by the closer one.
        /// </summary>
        public static string FromY(float y)
        {
            return FromSemitones((int)Math.Round(y / UnitsPerSemitone, MidpointRounding.AwayFromZero));
        }

        public static string FromPianoIndex(int index)
        {
            return FromSemitones(index - PianoIndexOfC4);
        }

        /// <summary>
        /// Floor division keeps notes below C4 in the right octave: -1 is B3, -12 is C3.
        /// </summary>
        static string FromSemitones(int semitones)
        {
            int octave = (int)Math.Floor(semitones / 12.0);
            int pitchClass = semitones - octave * 12;
            return Names[pitchClass] + (4 + octave);
        }
    }
}
