/*
 * Reads the game controller's note list through reflection, turns it into notes sorted by start
 * beat and groups them into short phrases, then drives three outputs each frame: a triangle guide
 * tone that plays the note due two beats ahead, a click on each of the last whole beats before a
 * target note, and a spoken phrase summary on F4. Init must run first, because it caches the
 * reflected fields, takes the tempo, builds notes and phrases and creates both audio sources.
 * Update and OnAudioFilterRead share only _targetFreq and _targetOn: Update writes them, and the
 * audio callback glides toward them. The note data is rebuilt whenever the controller's leveldata
 * list is replaced by another list object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// Note-Reader für den Switch-Port: spielt die kommende Melodie als Führungston
    /// (Dreieckswelle, folgt auch Slides) und zählt die Schläge vor dem nächsten
    /// Einsatz mit einem Klick an. F4 liest die aktuelle Phrase vor.
    /// </summary>
    public class SwitchNoteReader : MonoBehaviour
    {
        /// <summary>
        /// Set only at the end of Init, and cleared in OnDestroy only while it still points to this
        /// instance.
        /// </summary>
        public static SwitchNoteReader Instance { get; private set; }

        /// <summary>
        /// Stays null until Init runs, and Update returns at once while it is null.
        /// </summary>
        private GameControllerSwitch _gc;
        private AudioSource _guideSource;    // held guide-tone source, always running
        private AudioSource _beatSource;     // separate AudioSource for countdown tick
        private AudioClip _beatClip;

        // Reflection-cached fields
        private FieldInfo _leveldataField;
        /// <summary>
        /// Any of these can be null if GetField finds no matching field; every read checks for null
        /// and falls back to 0 or false.
        /// </summary>
        private FieldInfo _tempoField;
        private FieldInfo _noteoffsetField;
        private FieldInfo _latencyOffsetField;
        private FieldInfo _pausedField;
        private FieldInfo _quittingField;

        // ---- note/phrase data ----
        private class NoteInfo
        {
            /// <summary>
            /// Beats come straight from the leveldata rows. Y is the game's pitch value, with 165
            /// units per octave as used in FrequencyForNote, and pshift is the slide distance added
            /// to startY.
            /// </summary>
            public float startBeat;
            public float durBeats;
            public float endBeat;
            public float startY;
            public float endY;
            public float pshift;
        }
        private class PhraseInfo
        {
            /// <summary>
            /// Both indices are inclusive and point into _notes.
            /// </summary>
            public int startNoteIndex;
            public int endNoteIndex;
        }

        /// <summary>
        /// Sorted by startBeat after each build; the phrases cover it in order with no gaps.
        /// </summary>
        private readonly List<NoteInfo> _notes = new List<NoteInfo>();
        private readonly List<PhraseInfo> _phrases = new List<PhraseInfo>();
        /// <summary>
        /// Compared by reference only, so a new list object triggers a rebuild but edits made
        /// inside the same list do not.
        /// </summary>
        private List<float[]> _lastLeveldata;

        /// <summary>
        /// Kept at 120 BPM only when the tempo field is missing or not positive.
        /// </summary>
        private float _tempo = 120f;
        /// <summary>
        /// Cursor carried between frames so FindActiveNoteIndex walks only a few steps; -1 means
        /// before the first note.
        /// </summary>
        private int _activeNoteIndex = -1;

        // ---- countdown state ----
        // Die letzten 4 Schläge vor dem nächsten gespielten Ton. Wer auf den Noten-
        // Reader hört, braucht diesen Takt damit er weiß wann er pusten soll.
        private int _lastCountdownBeat = int.MinValue;
        /// <summary>
        /// Once true, no ticks play until a tempo change or a leveldata rebuild picks a new target.
        /// </summary>
        private bool _countdownDone;

        // ---- intent tone state ----
        private const float HintLeadBeats = 2f;

        private float _targetFreq;
        private bool _targetOn;
        /// <summary>
        /// Defaults to 0, so the first countdown aims at the first note; it is re-chosen on a tempo
        /// change and reset to 0 on a rebuild.
        /// </summary>
        private int _countdownTargetNoteIndex;
        /// <summary>
        /// These three belong to the audio callback: frequency and amplitude glide toward the
        /// targets, and phase stays in [0, 1).
        /// </summary>
        private float _currentFreq;
        private float _amp;
        private float _phase;

        private const float ReferenceFreq = 261.6256f; // y=0 → C4, y=165 → eine Oktave höher
        private const float GuideVolume = 0.35f;       // volle Amplitude der Intent-Note
        private const float BeatVolume = 0.5f;
        private const int SampleRate = 44100;
        /// <summary>
        /// Phrase split rules: a gap of more than 0.75 beats, 8 notes, or 4 beats since the
        /// phrase's first note starts a new phrase.
        /// </summary>
        private const float PhraseGapBeats = 0.75f;
        private const int MaxPhraseNotes = 8;
        private const float MaxPhraseBeats = 4f;

        // Ab dieser Länge (in Schlägen) gilt eine Note als gehalten.
        private const float HoldThreshold = 1f;
        // Vier Vorlaufschläge vor dem Einsatz.
        private const int CountdownBeats = 4;

        // ---- public API ----

        public void Init(GameControllerSwitch gc)
        {
            _gc = gc;
            CacheReflection();

            // A zero, negative or missing tempo keeps the 120 BPM default.
            float switchBpm = _tempoField != null ? (float)_tempoField.GetValue(gc) : 0f;
            if (switchBpm > 0f)
            {
                _tempo = switchBpm;
            }

            // Notes are built before the audio sources exist, and Instance is set last, after
            // setup has finished.
            BuildNotesAndPhrases();
            SetupAudio();

            Instance = this;
        }

        // ---- reflection setup ----

        private void CacheReflection()
        {
            // NonPublic is included so private controller fields can be read too.
            const BindingFlags Flags =
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            Type gcType = typeof(GameControllerSwitch);

            // These names must match the controller's fields exactly; a mismatch leaves the field
            // null and its value reads as 0 or false.
            _leveldataField = gcType.GetField("leveldata", Flags);
            _tempoField = gcType.GetField("tempo", Flags);
            _noteoffsetField = gcType.GetField("noteoffset", Flags);
            _latencyOffsetField = gcType.GetField("latency_offset", Flags);
            _pausedField = gcType.GetField("paused", Flags);
            _quittingField = gcType.GetField("quitting", Flags);
        }

        // ---- note / phrase building ----

        private void BuildNotesAndPhrases()
        {
            // Each row is read as [start beat, length, start Y, pitch shift, end Y]; rows with
            // fewer than two values are skipped, and a missing end Y falls back to start Y.
            var rawList = _leveldataField?.GetValue(_gc) as List<float[]>;
            _lastLeveldata = rawList;
            _notes.Clear();
            _phrases.Clear();

            if (rawList == null) return;

            foreach (var raw in rawList)
            {
                if (raw == null || raw.Length < 2) continue;

                var note = new NoteInfo();
                note.startBeat = raw[0];
                note.durBeats = raw.Length > 1 ? raw[1] : 0f;
                note.startY = raw.Length > 2 ? raw[2] : 0f;
                note.pshift = raw.Length > 3 ? raw[3] : 0f;
                note.endY = raw.Length > 4 ? raw[4] : note.startY;
                // A zero or negative length becomes 0.015 beats so endBeat stays above startBeat
                // and the note can still be found as active.
                if (note.durBeats <= 0f) note.durBeats = 0.015f;
                note.endBeat = note.startBeat + note.durBeats;
                _notes.Add(note);
            }

            // The cursor walk and FindNextNoteIndex rely on ascending start beats.
            _notes.Sort((a, b) => a.startBeat.CompareTo(b.startBeat));
            BuildPhrases();
        }

        /// <summary>
        /// Walks the sorted notes once and closes the current phrase before note i when a split
        /// rule holds. Example: five 0.5-beat notes at beats 0 to 4 have gaps of 0.5, but at i = 4
        /// the span from beat 0 reaches 4, so notes 0–3 form one phrase.
        /// </summary>
        private void BuildPhrases()
        {
            _phrases.Clear();
            if (_notes.Count == 0) return;

            int phraseStart = 0;
            for (int i = 1; i < _notes.Count; i++)
            {
                // Overlapping notes give a negative gap, which never splits a phrase.
                float gap = _notes[i].startBeat - _notes[i - 1].endBeat;
                int phraseNotes = i - phraseStart;
                float phraseBeats = _notes[i].startBeat - _notes[phraseStart].startBeat;

                if (gap > PhraseGapBeats || phraseNotes >= MaxPhraseNotes || phraseBeats >= MaxPhraseBeats)
                {
                    _phrases.Add(new PhraseInfo
                    {
                        startNoteIndex = phraseStart,
                        endNoteIndex = i - 1
                    });
                    phraseStart = i;
                }
            }

            // The last open phrase is added here, so a non-empty note list gives at least one
            // phrase.
            _phrases.Add(new PhraseInfo
            {
                startNoteIndex = phraseStart,
                endNoteIndex = _notes.Count - 1
            });
        }

        // ---- audio setup (guide tone + countdown) ----

        private void SetupAudio()
        {
            // Guide-Tone: stille Endlos-Schleife als Träger, der eigentliche Ton wird
            // in OnAudioFilterRead erzeugt.
            _guideSource = gameObject.AddComponent<AudioSource>();
            _guideSource.playOnAwake = false;
            _guideSource.loop = true;
            _guideSource.spatialBlend = 0f;
            _guideSource.volume = 1f;
            {
                // One second of silence on loop keeps the source playing, so Unity keeps calling
                // OnAudioFilterRead on this GameObject, where the real samples are written.
                AudioClip silent = AudioClip.Create("guide_silent", SampleRate, 1, SampleRate, false);
                silent.SetData(new float[SampleRate], 0);
                _guideSource.clip = silent;
            }
            _guideSource.Play();

            // Schlag-Ton für den Countdown
            GameObject beatObj = new GameObject("TromboneChampAccessibility.Beat");
            // The tick lives on a child GameObject, away from this object's filter, which
            // overwrites every sample with the guide tone.
            beatObj.transform.SetParent(transform, false);
            _beatSource = beatObj.AddComponent<AudioSource>();
            _beatSource.playOnAwake = false;
            _beatSource.spatialBlend = 0f;
            _beatSource.volume = BeatVolume;
            // 880 Hz for 0.05 s gives 2205 samples at 44100 Hz.
            _beatClip = CreateTriangleTick(880f, 0.05f);
        }

        /// <summary>Kurzer Dreieck-Klick mit weicher Ein- und Ausblendung.</summary>
        private static AudioClip CreateTriangleTick(float freq, float duration)
        {
            // At least one sample, even for a tiny duration.
            int n = Mathf.Max(1, (int)(SampleRate * duration));
            float[] data = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / SampleRate;
                float ph = freq * t;
                // ph − floor(ph + 0.5) runs from −0.5 to 0.5, so the result is a triangle from −1
                // to 1: ph = 0 gives −1, and ph = 0.5 gives 1.
                float tri = 2f * Mathf.Abs(2f * (ph - Mathf.Floor(ph + 0.5f))) - 1f;
                // Ramps linearly over 5 ms at both ends to avoid clicks; at t = 0 the value is 0.
                float env = Mathf.Min(1f, t / 0.005f, (duration - t) / 0.005f);
                if (env < 0f) env = 0f;
                data[i] = tri * 0.5f * env;
            }

            AudioClip c = AudioClip.Create("tick_tri_" + ((int)freq), n, 1, SampleRate, false);
            c.SetData(data, 0);
            return c;
        }

        // ---- per-frame update ----

        private bool IsActive()
        {
            return ModSettings.AccessibilityEnabled;
        }

        private float GetTrackTime()
        {
            // Music time in seconds minus the controller's note offset and latency offset; returns
            // 0 with no controller or no track.
            if (_gc == null || _gc.musictrack == null) return 0f;

            float noteOffset = _noteoffsetField != null ? (float)_noteoffsetField.GetValue(_gc) : 0f;
            float latencyOffset = _latencyOffsetField != null ? (float)_latencyOffsetField.GetValue(_gc) : 0f;
            return _gc.musictrack.time - noteOffset - latencyOffset;
        }

        public void Update()
        {
            // Skips the frame when there is no controller, or when there are no notes and the
            // leveldata list is still the same object.
            if (_gc == null || (_notes.Count == 0 && (_leveldataField?.GetValue(_gc) as List<float[]>) == _lastLeveldata)) return;

            // While the reader is off, paused, quitting or the music is stopped, the target is
            // cleared so the audio callback fades out; the countdown state is kept.
            if (!IsActive() || GetBool(_pausedField) || GetBool(_quittingField) ||
                _gc.musictrack == null || !_gc.musictrack.isPlaying)
            {
                _targetOn = false;
                _targetFreq = 0f;
                return;
            }

            // Detect leveldata replacement.
            var currentData = _leveldataField?.GetValue(_gc) as List<float[]>;
            // On a new list, both cursors and the countdown are reset, since old indices mean
            // nothing in the new note list.
            if (currentData != _lastLeveldata)
            {
                BuildNotesAndPhrases();
                _activeNoteIndex = -1;
                _countdownTargetNoteIndex = 0;
                _countdownDone = false;
                _lastCountdownBeat = int.MinValue;
                if (_notes.Count == 0) { _targetOn = false; _targetFreq = 0f; return; }
            }

            // Detect tempo change; the tempo is rechecked every frame.
            float currentBpm = _tempoField != null ? (float)_tempoField.GetValue(_gc) : 0f;
            bool tempoChanged = false;
            // The 0.01 BPM tolerance ignores float noise; a real change re-targets the countdown.
            if (currentBpm > 0f && Math.Abs(currentBpm - _tempo) > 0.01f)
            {
                _tempo = currentBpm;
                tempoChanged = true;
            }

            // Track time in seconds converted to beats.
            float trackBeats = GetTrackTime() * _tempo / 60f;

            // Example: at 120 BPM and 3 s, trackBeats is 6 and intentBeat is 8, so the tone plays
            // the note due at beat 8 one second early.
            float intentBeat = trackBeats + HintLeadBeats;

            if (ModSettings.NoteReaderEnabled)
            {
                int noteIdx = FindActiveNoteIndex(intentBeat);
                // A miss writes −1 back to the cursor, so the next search walks again from the
                // first note.
                _activeNoteIndex = noteIdx;

                if (noteIdx >= 0)
                {
                    _targetFreq = FrequencyForNote(noteIdx, intentBeat);
                    _targetOn = true;
                }
                else
                {
                    _targetFreq = 0f;
                    _targetOn = false;
                }
            }
            else
            {
                _targetOn = false;
                _targetFreq = 0f;
            }

            // The countdown and F4 use the real track position, not the two-beat lead.
            UpdateCountdown(trackBeats, tempoChanged);

            HandleF4(trackBeats);
        }

        /// <summary>
        /// The first loop moves forward to the last note starting at or before beat, and the second
        /// steps back if time went backwards; the index is returned only if beat lies inside
        /// [startBeat, endBeat).
        /// </summary>
        private int FindActiveNoteIndex(float beat)
        {
            while (_activeNoteIndex + 1 < _notes.Count && _notes[_activeNoteIndex + 1].startBeat <= beat)
                _activeNoteIndex++;
            while (_activeNoteIndex >= 0 && _notes[_activeNoteIndex].startBeat > beat)
                _activeNoteIndex--;

            if (_activeNoteIndex >= 0 && _activeNoteIndex < _notes.Count)
            {
                var note = _notes[_activeNoteIndex];
                if (beat >= note.startBeat && beat < note.endBeat)
                    return _activeNoteIndex;
            }
            return -1;
        }

        /// <summary>
        /// Progress runs from 0 to 1 across the note. Example: startY 0, pshift 165, halfway
        /// through gives y = 82.5 and about 370 Hz.
        /// </summary>
        private float FrequencyForNote(int idx, float beat)
        {
            var note = _notes[idx];
            float progress = note.durBeats > 0.001f
                ? Mathf.Clamp01((beat - note.startBeat) / note.durBeats)
                : 0f;

            float y = note.startY;
            if (Mathf.Abs(note.pshift) > 0.001f)
                y = note.startY + EaseInOutVal(progress, 0f, note.pshift, 1f);

            return ReferenceFreq * Mathf.Pow(2f, y / 165f);
        }

        /// <summary>
        /// Quadratic ease-in-out: b at t = 0, b + c at t = d. With t = 0.5, c = 165 and d = 1, t
        /// becomes 1 and the result is 82.5.
        /// </summary>
        private static float EaseInOutVal(float t, float b, float c, float d)
        {
            t /= d / 2f;
            if (t < 1f) return c / 2f * t * t + b;
            t--;
            return -c / 2f * (t * (t - 2f) - 1f) + b;
        }

        // ---- countdown ----

        private void UpdateCountdown(float trackBeats, bool tempoChanged)
        {
            // Bei Tempowechsel das Ziel neu bestimmen: die nächste Note ab der aktuellen Position.
            if (tempoChanged)
            {
                // −1 means no note lies ahead, which ends the countdown.
                _countdownTargetNoteIndex = FindNextNoteIndex(trackBeats);
                _countdownDone = _countdownTargetNoteIndex < 0;
                _lastCountdownBeat = int.MinValue;
                if (_countdownDone) return;
            }
            if (_countdownDone || _countdownTargetNoteIndex >= _notes.Count) return;

            float targetNoteBeat = _notes[_countdownTargetNoteIndex].startBeat;
            // Example: a target at beat 10.5 gives a start of 6.5, so rangeStart is 6 and rangeEnd
            // is 10, and ticks fall on whole beats 6, 7, 8 and 9.
            float countdownStart = Mathf.Max(0f, targetNoteBeat - CountdownBeats);

            // Once the target note is reached, the countdown stays finished until a new target is
            // chosen.
            if (trackBeats >= targetNoteBeat)
            {
                _countdownDone = true;
                return;
            }

            int currentWhole = Mathf.FloorToInt(trackBeats);
            int rangeStart = Mathf.FloorToInt(countdownStart);
            int rangeEnd = Mathf.FloorToInt(targetNoteBeat);

            if (currentWhole >= rangeStart && currentWhole < rangeEnd &&
                currentWhole != _lastCountdownBeat)
            {
                // Remembering the beat plays one tick per whole beat, however many frames fall
                // inside it.
                _lastCountdownBeat = currentWhole;
                _beatSource.PlayOneShot(_beatClip);
            }
        }

        /// <summary>
        /// Linear scan for the first note starting at or after beat; −1 if there is none.
        /// </summary>
        private int FindNextNoteIndex(float beat)
        {
            for (int i = 0; i < _notes.Count; i++)
                if (_notes[i].startBeat >= beat) return i;
            return -1;
        }

        // ---- F4 ----

        private void HandleF4(float trackBeats)
        {
            // Checked only on frames where Update gets this far, so F4 does nothing while the
            // music is paused or stopped.
            if (!Input.GetKeyDown(KeyCode.F4)) return;

            // Picks the first phrase whose last note has not yet ended; after the final phrase it
            // returns the last one, and with no phrases it returns −1.
            int phraseIdx = FindPhraseForBeat(trackBeats);
            if (phraseIdx < 0) return;

            string text = FormatPhrase(phraseIdx);
            if (!string.IsNullOrEmpty(text))
                ScreenReader.SayQueued(text);
        }

        private int FindPhraseForBeat(float beat)
        {
            for (int i = 0; i < _phrases.Count; i++)
            {
                var phrase = _phrases[i];
                float phraseEndBeat = _notes[phrase.endNoteIndex].endBeat;
                if (beat < phraseEndBeat) return i;
            }
            return _phrases.Count - 1;
        }

        private string FormatPhrase(int phraseIndex)
        {
            if (phraseIndex < 0 || phraseIndex >= _phrases.Count) return null;

            var phrase = _phrases[phraseIndex];
            var parts = new List<string>();
            for (int i = phrase.startNoteIndex; i <= phrase.endNoteIndex; i++)
                parts.Add(FormatNote(_notes[i]));

            // Notes are joined with a full-width comma, and the note count is added only when an
            // even subdivision is found.
            string noteList = string.Join("，", parts.ToArray());
            string text = Loc.Get("notereader_phrase", noteList);

            string subdivision = DetectSubdivision(phrase);
            if (!string.IsNullOrEmpty(subdivision))
                text += "，" + subdivision + "，" + Loc.Get("notereader_note_count", parts.Count);

            return text;
        }

        private string FormatNote(NoteInfo n)
        {
            string name = NoteNames.FromY(n.startY);

            // A slide is named by its start and end notes; both slides and plain notes lasting at
            // least HoldThreshold beats get their beat count added.
            if (Mathf.Abs(n.pshift) > 0.001f)
            {
                string endName = NoteNames.FromY(n.endY);
                if (n.durBeats >= HoldThreshold)
                    return Loc.Get("notereader_slide", name, endName) + " " + Loc.BeatCount(n.durBeats);
                return Loc.Get("notereader_slide", name, endName);
            }

            if (n.durBeats >= HoldThreshold)
                return name + " " + Loc.BeatCount(n.durBeats);
            return name;
        }

        /// <summary>
        /// Needs at least three notes, all spaced like the first pair within 0.02 beats. Example:
        /// starts at 0, 0.5 and 1.0 give spans of 0.5, which map to the eighth-note text.
        /// </summary>
        private string DetectSubdivision(PhraseInfo p)
        {
            int count = p.endNoteIndex - p.startNoteIndex + 1;
            if (count < 3) return null;

            float firstSpan = _notes[p.startNoteIndex + 1].startBeat - _notes[p.startNoteIndex].startBeat;
            // A near-zero first span, as with stacked notes, means no rhythm can be named.
            if (firstSpan <= 0.01f) return null;

            for (int i = p.startNoteIndex + 1; i < p.endNoteIndex; i++)
            {
                float span = _notes[i + 1].startBeat - _notes[i].startBeat;
                if (Mathf.Abs(span - firstSpan) > 0.02f) return null;
            }

            if (Mathf.Abs(firstSpan - 0.25f) < 0.02f) return Loc.Get("notereader_sixteenth");
            if (Mathf.Abs(firstSpan - 0.5f) < 0.02f) return Loc.Get("notereader_eighth");
            if (Mathf.Abs(firstSpan - 1f) < 0.02f) return Loc.Get("notereader_quarter");
            if (Mathf.Abs(firstSpan - 2f) < 0.02f) return Loc.Get("notereader_half");

            return null;
        }

        // ---- audio generation ----

        private void OnAudioFilterRead(float[] data, int channels)
        {
            // Runs on the audio thread; the targets are read once per buffer and the smoothing
            // uses the real output rate.
            int sr = AudioSettings.outputSampleRate;
            if (sr <= 0) sr = SampleRate;

            float targetFreq = _targetFreq;
            float targetAmp = _targetOn ? GuideVolume : 0f;
            // One-pole glide: about 12 ms for pitch, with amplitude rising in 4 ms and falling in
            // 12 ms. At 48000 Hz, freqLerp is about 0.00174 per frame.
            float freqLerp = 1f - Mathf.Exp(-1f / (sr * 0.012f));
            float ampLerp = 1f - Mathf.Exp(-1f / (sr * (targetAmp > _amp ? 0.004f : 0.012f)));

            // Steps one interleaved frame at a time.
            for (int i = 0; i < data.Length; i += channels)
            {
                _currentFreq += (targetFreq - _currentFreq) * freqLerp;
                _amp += (targetAmp - _amp) * ampLerp;

                float sample = 0f;
                // Below these levels the output is silent and the phase stays where it is.
                if (_amp > 0.0001f && _currentFreq > 1f)
                {
                    _phase += _currentFreq / sr;
                    _phase -= Mathf.Floor(_phase);
                    sample = (2f * Mathf.Abs(2f * (_phase - Mathf.Floor(_phase + 0.5f))) - 1f) * _amp;
                }

                // The same sample goes to every channel, replacing the silent clip's data.
                for (int c = 0; c < channels; c++)
                    data[i + c] = sample;
            }
        }

        // ---- helpers ----

        private bool GetBool(FieldInfo field)
        {
            try
            {
                // A null field or controller gives false, and any exception while reading or
                // casting the value also gives false.
                return field != null && _gc != null && (bool)field.GetValue(_gc);
            }
            catch
            {
                return false;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}
