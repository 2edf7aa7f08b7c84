/*
 * Reads the chart's note list from the GameController through reflection and sorts it into notes
 * grouped into short phrases. It then converts the music track's playback time into beats to drive
 * three outputs. Each Update picks the note under the beat two ahead and sets its pitch as the
 * target of a triangle-wave guide tone, which OnAudioFilterRead synthesizes and glides toward. The
 * same beat count fires countdown ticks before a target note and speaks a phrase description when
 * F4 is pressed. Init must run first, because it caches the fields, builds both lists and creates
 * the audio sources. _targetFreq and _targetOn are written in Update and read by the audio
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TromboneChampAccessibility
{
    // Note reader. F4 announces the current / last-completed phrase from beat
    // timing data. Song countdowns tick on beats before the first note. A guide
    // tone follows the target pitch of the note two beats ahead.
    public class NoteReader : MonoBehaviour
    {
        /// <summary>
        /// One chart entry measured in beats; Y values become pitch at 165 units per octave above
        /// ReferenceFreq.
        /// </summary>
        private class NoteInfo
        {
            public float startBeat;
            public float durBeats;
            public float endBeat;
            public float startY;
            public float endY;
            /// <summary>
            /// Total Y change spread over the note by EaseInOut; any value beyond 0.001 marks the
            /// note as a slide.
            /// </summary>
            public float pshift;
        }

        /// <summary>
        /// Inclusive index range into _notes; phrases cover every note once, in order.
        /// </summary>
        private class PhraseInfo
        {
            public int startNoteIndex;
            public int endNoteIndex;
        }

        public static NoteReader Instance { get; private set; }

        private GameController _gc;
        /// <summary>
        /// Loops a silent clip so the filter callback on this GameObject keeps running and can
        /// overwrite its samples with the guide tone.
        /// </summary>
        private AudioSource _guideSource; // triangle target stream
        private AudioSource _beatSource; // countdown ticks
        private AudioClip _beatClip;

        private readonly List<NoteInfo> _notes = new List<NoteInfo>();
        private readonly List<PhraseInfo> _phrases = new List<PhraseInfo>();
        private FieldInfo _leveldataField, _tempoField, _noteoffsetField, _latencyOffsetField;

        /// <summary>
        /// Compared by reference in Update; a different list object means a new or restarted chart.
        /// </summary>
        private List<float[]> _lastLeveldata;
        private float _tempo = 120f;
        /// <summary>
        /// Cursor kept between frames so FindActiveNoteIndex only steps a few notes from where it
        /// last stood.
        /// </summary>
        private int _activeNoteIndex = -1;

        // Pitch morph target (read by OnAudioFilterRead)
        private float _targetFreq;
        private bool _targetOn;
        private bool _countdownDone;
        /// <summary>
        /// Starts at 0, so the first countdown aims at the earliest note until a tempo change or
        /// rebuild retargets it.
        /// </summary>
        private int _countdownTargetNoteIndex;
        private int _lastCountdownBeat = int.MinValue;

        // Output state
        private float _currentFreq;
        private float _amp;
        private float _phase;

        /// <summary>
        /// Example: Y=165 gives one octave up, 523.25 Hz; Y=-165 gives 130.81 Hz.
        /// </summary>
        private const float ReferenceFreq = 261.6256f; // Y=0 (C4)
        private const float GuideVolume = 0.35f;
        private const float BeatVolume = 0.5f;
        private const int SampleRate = 44100;
        /// <summary>
        /// A silence longer than this between one note's end and the next note's start starts a new
        /// phrase.
        /// </summary>
        private const float PhraseGapBeats = 0.75f;
        private const int MaxPhraseNotes = 8;
        private const float MaxPhraseBeats = 4f;
        /// <summary>
        /// Notes lasting at least this many beats get their length spoken.
        /// </summary>
        private const float HoldThreshold = 1.0f;
        private const int CountdownBeats = 4;
        private const float HintLeadBeats = 2f;

        /// <summary>
        /// Order matters here: reflection is cached before the tempo and notes are read, and
        /// Instance is published last. Tempo stays at 120 if the field is missing or not positive.
        /// </summary>
        public void Init(GameController gc)
        {
            _gc = gc;
            CacheReflection();
            if (_tempoField != null)
            {
                float t = (float)_tempoField.GetValue(gc);
                if (t > 0) _tempo = t;
            }
            BuildNotesAndPhrases();
            SetupAudio();
            Instance = this;
        }

        private void CacheReflection()
        {
            var bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Type t = typeof(GameController);
            _leveldataField = t.GetField("leveldata", bf);
            _tempoField = t.GetField("tempo", bf);
            _noteoffsetField = t.GetField("noteoffset", bf);
            _latencyOffsetField = t.GetField("latency_offset", bf);
        }

        // ---------- Beatmap -> note/phrase list ----------

        private void BuildNotesAndPhrases()
        {
            // Yields null if the field is absent or of another type, leaving both lists empty so
            // Update exits early.
            var src = _leveldataField?.GetValue(_gc) as List<float[]>;
            _lastLeveldata = src;

            _notes.Clear();
            _phrases.Clear();
            if (src == null) return;

            foreach (var n in src)
            {
                // Entry layout is start beat, duration, start Y, pitch shift, end Y; missing
                // trailing values fall back to 0 or start Y.
                if (n == null || n.Length < 2) continue;
                var note = new NoteInfo();
                note.startBeat = n[0];
                note.durBeats = n.Length > 1 ? n[1] : 0f;
                note.startY = n.Length > 2 ? n[2] : 0f;
                note.pshift = n.Length > 3 ? n[3] : 0f;
                note.endY = n.Length > 4 ? n[4] : note.startY;
                // A zero or negative length becomes a tiny positive one so endBeat exceeds
                // startBeat and the note can still be found as active.
                if (note.durBeats <= 0f)
                    note.durBeats = 0.015f;
                note.endBeat = note.startBeat + note.durBeats;
                _notes.Add(note);
            }

            // Ascending start order is assumed by the cursor search, phrase building and
            // FindNextNoteIndex.
            _notes.Sort((a, b) => a.startBeat.CompareTo(b.startBeat));
            BuildPhrases();
        }

        /// <summary>
        /// Splits when the gap from the previous note's end exceeds 0.75 beats, when 8 notes have
        /// gathered, or when the segment spans 4 beats. Example: eighth notes starting at 0 every
        /// 0.5 split at i=8, giving phrase 0..7.
        /// </summary>
        private void BuildPhrases()
        {
            _phrases.Clear();
            if (_notes.Count == 0) return;

            int start = 0;
            for (int i = 1; i < _notes.Count; i++)
            {
                float gap = _notes[i].startBeat - _notes[i - 1].endBeat;
                int notesInSegment = i - start;
                float beatsInSegment = _notes[i].startBeat - _notes[start].startBeat;
                bool split = gap > PhraseGapBeats || notesInSegment >= MaxPhraseNotes || beatsInSegment >= MaxPhraseBeats;
                if (split)
                {
                    _phrases.Add(new PhraseInfo { startNoteIndex = start, endNoteIndex = i - 1 });
                    start = i;
                }
            }

            // The open segment is always closed, so any non-empty note list yields at least one
            // phrase.
            _phrases.Add(new PhraseInfo { startNoteIndex = start, endNoteIndex = _notes.Count - 1 });
        }

        // ---------- Audio ----------

        private void SetupAudio()
        {
            _guideSource = gameObject.AddComponent<AudioSource>();
            _guideSource.playOnAwake = false;
            _guideSource.loop = true;
            _guideSource.spatialBlend = 0;
            _guideSource.volume = 1f;
            // One second of zeros at 44100 Hz; since it loops, the source never stops.
            var clip = AudioClip.Create("guide_silent", SampleRate, 1, SampleRate, false);
            clip.SetData(new float[SampleRate], 0);
            _guideSource.clip = clip;
            _guideSource.Play();

            // A child object keeps the ticks out of this GameObject's filter, which replaces every
            // sample it receives.
            var beatGO = new GameObject("TromboneChampAccessibility.Beat");
            beatGO.transform.SetParent(transform, false);
            _beatSource = beatGO.AddComponent<AudioSource>();
            _beatSource.playOnAwake = false;
            _beatSource.spatialBlend = 0;
            _beatSource.volume = BeatVolume;
            _beatClip = CreateTriangleTick(880, 0.05f);
        }

        /// <summary>
        /// Builds a one-shot triangle wave with a short linear ramp at each end to avoid clicks;
        /// 880 Hz for 0.05 s gives 2205 samples.
        /// </summary>
        private static AudioClip CreateTriangleTick(float freq, float duration)
        {
            int samples = Mathf.Max(1, (int)(SampleRate * duration));
            float[] data = new float[samples];
            for (int i = 0; i < samples; i++)
            {
                float t = i / (float)SampleRate;
                float cycles = freq * t;
                // The fractional distance to the nearest whole cycle lies in [-0.5, 0.5); folding
                // and scaling maps it to [-1, 1], so it is -1 at cycle starts and +1 halfway
                // through.
                float tri = 2f * Mathf.Abs(2f * (cycles - Mathf.Floor(cycles + 0.5f))) - 1f;
                // The envelope rises over the first 5 ms and falls over the last 5 ms: 0 at t=0,
                // 0.5 at 2.5 ms, then clamped to 0 past the end.
                float env = Mathf.Min(1f, Mathf.Min(t / 0.005f, (duration - t) / 0.005f));
                if (env < 0) env = 0;
                data[i] = tri * 0.5f * env;
            }
            var clip = AudioClip.Create("tick_tri_" + (int)freq, samples, 1, SampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        // ---------- Per-frame ----------

        private bool IsActive()
        {
            return ModSettings.AccessibilityEnabled;
        }

        /// <summary>
        /// Seconds into the chart with the note and latency offsets removed; returns 0 with no
        /// track, and the result can be negative early on.
        /// </summary>
        private float GetTrackTime()
        {
            if (_gc == null || _gc.musictrack == null) return 0f;
            float noteOffset = _noteoffsetField != null ? (float)_noteoffsetField.GetValue(_gc) : 0f;
            float latencyOffset = _latencyOffsetField != null ? (float)_latencyOffsetField.GetValue(_gc) : 0f;
            return _gc.musictrack.time - noteOffset - latencyOffset;
        }

        public void Update()
        {
            if (_gc == null || _notes.Count == 0) return;

            // While off, paused or stopped, only the guide target is cleared; countdown and F4 are
            // skipped until play resumes.
            if (!IsActive() || _gc.paused || _gc.quitting || _gc.musictrack == null || !_gc.musictrack.isPlaying)
            {
                _targetOn = false;
                _targetFreq = 0f;
                return;
            }

            // Rebuild if the beatmap changed (retry / new chart)
            var src = _leveldataField?.GetValue(_gc) as List<float[]>;
            // A new chart invalidates the cursor and countdown state, so all of it is reset along
            // with the lists.
            if (!ReferenceEquals(src, _lastLeveldata))
            {
                BuildNotesAndPhrases();
                _activeNoteIndex = -1;
                _countdownTargetNoteIndex = 0;
                _countdownDone = false;
                _lastCountdownBeat = int.MinValue;
                if (_notes.Count == 0) return;
            }

            float newTempo = _tempoField != null ? (float)_tempoField.GetValue(_gc) : 0f;
            bool tempoChanged = false;
            // Only a positive change above 0.01 counts, and it makes UpdateCountdown pick a new
            // target note.
            if (newTempo > 0 && Mathf.Abs(newTempo - _tempo) > 0.01f)
            {
                _tempo = newTempo;
                tempoChanged = true;
            }

                // Example: 30 s at 120 BPM is 60 beats, so the guide follows the note at beat 62.
                float trackBeats = GetTrackTime() * _tempo / 60f;
                float hintBeat = trackBeats + HintLeadBeats;

                if (ModSettings.NoteReaderEnabled)
                {
                    // Returns -1 between notes, which turns the target off so the callback fades
                    // the tone out.
                    int newActive = FindActiveNoteIndex(hintBeat);
                    _activeNoteIndex = newActive;

                    if (newActive >= 0)
                    {
                        _targetFreq = FrequencyForNote(newActive, hintBeat);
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

                UpdateCountdown(trackBeats, tempoChanged);
                HandleF4(trackBeats);
        }

        /// <summary>
        /// First advances to the last note starting at or before the beat, then steps back if time
        /// moved backwards. The note counts only while the beat is inside [start, end). Example:
        /// notes at 10–11 and 12, beat 11.5 gives the cursor 0 but returns -1.
        /// </summary>
        private int FindActiveNoteIndex(float beat)
        {
            while (_activeNoteIndex + 1 < _notes.Count && _notes[_activeNoteIndex + 1].startBeat <= beat)
                _activeNoteIndex++;

            while (_activeNoteIndex >= 0 && _notes[_activeNoteIndex].startBeat > beat)
                _activeNoteIndex--;

            if (_activeNoteIndex >= 0 && _activeNoteIndex < _notes.Count)
            {
                var n = _notes[_activeNoteIndex];
                if (beat >= n.startBeat && beat < n.endBeat)
                    return _activeNoteIndex;
            }

            return -1;
        }

        /// <summary>
        /// Progress is the fraction of the note elapsed. Example: start Y 0, shift 165, halfway
        /// gives an offset of 82.5 and about 370 Hz.
        /// </summary>
        private float FrequencyForNote(int idx, float beat)
        {
            var note = _notes[idx];
            float progress = note.durBeats > 0.001f ? Mathf.Clamp01((beat - note.startBeat) / note.durBeats) : 0f;
            float offset = note.startY;
            if (Mathf.Abs(note.pshift) > 0.001f)
            {
                offset = note.startY + EaseInOut(progress, 0f, note.pshift, 1f);
            }
            return ReferenceFreq * Mathf.Pow(2f, offset / 165f);
        }

        /// <summary>
        /// A quadratic ease: the first half follows c/2·t², the second half mirrors it, and it
        /// reaches b+c at t=d. Example with c=165, d=1: t=0.25 gives 20.6 and t=0.5 gives 82.5.
        /// </summary>
        private static float EaseInOut(float t, float b, float c, float d)
        {
            t /= d / 2;
            if (t < 1) return c / 2 * t * t + b;
            t--;
            return -c / 2 * (t * (t - 2) - 1) + b;
        }

        // ---------- Countdown ----------
        // Ticks during 4 beats before start. Triggers on floor-beat crossing,
        // not every-frame modulo, so a stutter can't skip a tick.
        private void UpdateCountdown(float trackBeats, bool tempoChanged)
        {
            // A tempo change moves every beat position, so the target becomes the next note at or
            // after the current beat; with none left, the countdown ends.
            if (tempoChanged)
            {
                _countdownTargetNoteIndex = FindNextNoteIndex(trackBeats);
                _countdownDone = _countdownTargetNoteIndex < 0;
                _lastCountdownBeat = int.MinValue;
                if (_countdownDone) return;
            }

            if (_countdownDone || _countdownTargetNoteIndex >= _notes.Count)
                return;

            float targetNoteBeat = _notes[_countdownTargetNoteIndex].startBeat;
            float countdownStartBeat = Mathf.Max(0f, targetNoteBeat - CountdownBeats);
            // Once the target note is reached, no more ticks play until a tempo change or chart
            // rebuild.
            if (trackBeats >= targetNoteBeat)
            {
                _countdownDone = true;
                return;
            }

            // Example: a target at beat 10.5 opens the window at 6.5, so floors 6, 7, 8 and 9
            // tick. A target at beat 2 gives only floors 0 and 1.
            int currentFloor = Mathf.FloorToInt(trackBeats);
            int windowStartFloor = Mathf.FloorToInt(countdownStartBeat);
            int startFloor = Mathf.FloorToInt(targetNoteBeat);

            // Each floor value ticks at most once; negative track beats never fall in the window.
            if (currentFloor >= windowStartFloor && currentFloor < startFloor && currentFloor != _lastCountdownBeat)
            {
                _lastCountdownBeat = currentFloor;
                _beatSource.PlayOneShot(_beatClip);
            }
        }

        /// <summary>
        /// Linear scan returning the first note starting at or after the beat, or -1 when all have
        /// started.
        /// </summary>
        private int FindNextNoteIndex(float beat)
        {
            for (int i = 0; i < _notes.Count; i++)
            {
                if (_notes[i].startBeat >= beat)
                    return i;
            }

            return -1;
        }

        // ---------- F4 announcement ----------

        private void HandleF4(float trackBeats)
        {
            // True only in the frame the key goes down, so holding F4 speaks once.
            if (!Input.GetKeyDown(KeyCode.F4)) return;

            int phraseIdx = FindPhraseForBeat(trackBeats);
            if (phraseIdx < 0) return;

            string text = FormatPhrase(phraseIdx);
            if (!string.IsNullOrEmpty(text))
                ScreenReader.SayQueued(text);
        }

        /// <summary>
        /// Returns the first phrase whose last note ends after the beat. In a gap this is the
        /// upcoming phrase, and after the chart's end it is the last one.
        /// </summary>
        private int FindPhraseForBeat(float beat)
        {
            for (int i = 0; i < _phrases.Count; i++)
            {
                var p = _phrases[i];
                float phraseEnd = _notes[p.endNoteIndex].endBeat;
                if (beat < phraseEnd) return i;
            }

            return _phrases.Count - 1;
        }

        private string FormatPhrase(int phraseIndex)
        {
            if (phraseIndex < 0 || phraseIndex >= _phrases.Count) return null;

            var p = _phrases[phraseIndex];
            var noteParts = new List<string>();
            for (int i = p.startNoteIndex; i <= p.endNoteIndex; i++)
                noteParts.Add(FormatNote(_notes[i]));

            // Notes are joined with a full-width comma; the localized template wraps the joined
            // list.
            string joined = string.Join("，", noteParts.ToArray());
            string full = Loc.Get("notereader_phrase", joined);

            // The rhythm name and the note count are appended only when the spacing is uniform.
            string rhythm = DetectSubdivision(p);
            if (!string.IsNullOrEmpty(rhythm))
                full += "，" + rhythm + "，" + Loc.Get("notereader_note_count", noteParts.Count);

            return full;
        }

        /// <summary>
        /// A slide names its start and end pitch; a note of one beat or more also gets its length.
        /// </summary>
        private string FormatNote(NoteInfo n)
        {
            string a = NoteNames.FromY(n.startY);
            bool slide = Mathf.Abs(n.pshift) > 0.001f;
            if (slide)
            {
                string b = NoteNames.FromY(n.endY);
                if (n.durBeats >= HoldThreshold)
                    return Loc.Get("notereader_slide", a, b) + " " + Loc.BeatCount(n.durBeats);
                return Loc.Get("notereader_slide", a, b);
            }

            if (n.durBeats >= HoldThreshold)
                return a + " " + Loc.BeatCount(n.durBeats);
            return a;
        }

        /// <summary>
        /// Needs at least 3 notes whose start spacing matches the first gap within 0.02. Example:
        /// starts 4, 4.5, 5, 5.5 give spacing 0.5, read as eighths; other spacings return null.
        /// </summary>
        private string DetectSubdivision(PhraseInfo p)
        {
            int count = p.endNoteIndex - p.startNoteIndex + 1;
            if (count < 3) return null;

            float spacing = _notes[p.startNoteIndex + 1].startBeat - _notes[p.startNoteIndex].startBeat;
            if (spacing <= 0.01f) return null;

            for (int i = p.startNoteIndex + 1; i < p.endNoteIndex; i++)
            {
                float s = _notes[i + 1].startBeat - _notes[i].startBeat;
                if (Mathf.Abs(s - spacing) > 0.02f) return null;
            }

            if (Mathf.Abs(spacing - 0.25f) < 0.02f) return Loc.Get("notereader_sixteenth");
            if (Mathf.Abs(spacing - 0.5f) < 0.02f) return Loc.Get("notereader_eighth");
            if (Mathf.Abs(spacing - 1f) < 0.02f) return Loc.Get("notereader_quarter");
            if (Mathf.Abs(spacing - 2f) < 0.02f) return Loc.Get("notereader_half");

            return null;
        }

        // ---------- Triangle generator (Frequency Morphing) ----------

        private void OnAudioFilterRead(float[] data, int channels)
        {
            // Runs on the audio thread, reading the shared target once per buffer.
            int sr = AudioSettings.outputSampleRate;
            if (sr <= 0) sr = SampleRate;

            float target = _targetFreq;
            float targetAmp = _targetOn ? GuideVolume : 0f;

            // ~12ms morph, ~4ms fade in / 12ms fade out
            float freqCoef = 1f - Mathf.Exp(-1f / (sr * 0.012f));
            // The attack time constant is 4 ms when rising and 12 ms when falling, chosen once per
            // buffer.
            float ampCoef = 1f - Mathf.Exp(-1f / (sr * (targetAmp > _amp ? 0.004f : 0.012f)));

            for (int i = 0; i < data.Length; i += channels)
            {
                _currentFreq += (target - _currentFreq) * freqCoef;
                _amp += (targetAmp - _amp) * ampCoef;

                float s = 0f;
                // Below these thresholds the phase stays put and silence is written.
                if (_amp > 0.0001f && _currentFreq > 1f)
                {
                    // Phase is kept in [0, 1) so float precision holds over long playback.
                    _phase += _currentFreq / (float)sr;
                    _phase -= Mathf.Floor(_phase);
                    float tri = 2f * Mathf.Abs(2f * (_phase - Mathf.Floor(_phase + 0.5f))) - 1f;
                    s = tri * _amp;
                }

                // The same mono sample goes to every interleaved channel, replacing the silent
                // clip's data.
                for (int c = 0; c < channels; c++)
                    data[i + c] = s;
            }
        }

        private void OnDestroy()
        {
            // Only clears Instance if it still points here, so a newer reader stays registered.
            if (Instance == this) Instance = null;
        }
    }
}
