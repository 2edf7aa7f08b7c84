/*
 * Adds accessibility to single-player gameplay on a GameControllerSwitch: spoken start, finish and
 * lyric cues, and three play modes, cycled with InputHelper.SwitchMode, that steer the player's
 * pointer. Update runs on an instance each frame; it finds the controller, caches reflected
 * private fields (several in static fields that the static hooks also read), starts a
 * SwitchNoteReader and speaks cues. The static hooks ApplyMovementPrefix, ApplyTootPostfix,
 * PrepareUpdate, AdvanceInputFrame and ShouldSuppressNativeUpdate get the controller or player
 * from their callers, and they share static mode and piano-key state. Piano keys map to pitches:
 * in AutoCorrect any held key makes the pointer follow the current note's curve, in FreePlay each
 * key sets a target pitch, and Original only adds arrow-key fine movement. The GetBool, GetFloat
 * and GetStaticBool helpers turn a missing field or a failed read into false or zero.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    public class GameplaySwitchHandler
    {
        /// <summary>
        /// Found lazily by Update and cleared by Reset; while it is null, Update does nothing else.
        /// </summary>
        GameControllerSwitch _controller;
        /// <summary>
        /// Static so the static hooks can check pause; until Update has filled it, the hooks read
        /// it as null and treat the game as not paused.
        /// </summary>
        static FieldInfo _pausedField;
        FieldInfo _finishedField;
        FieldInfo _lyricPositionsField;
        FieldInfo _lyricTextsField;
        int _lastLyricIndex = -1;
        /// <summary>
        /// One-shot latches so the start and finish cues are each spoken once until Reset.
        /// </summary>
        bool _started, _finished;
        /// <summary>
        /// Static like _pausedField and filled by Update; the note fields feed
        /// SetPointerToCurrentNote, vbounds sets the pointer's vertical range, and quitting is
        /// checked along with pause.
        /// </summary>
        static FieldInfo _currentNoteStartField, _currentNoteEndField, _currentNoteStartYField, _currentNoteShiftField, _noteHolderField, _trackMoveField, _vboundsField, _quittingField;
        /// <summary>
        /// Arrow-key speed in pointer units per second; at 60 fps one frame moves the pointer 0.5.
        /// </summary>
        const float FineSpeed = 30f;

        /// <summary>
        /// The integer values matter, because ApplyModeInput finds the next mode by adding 1 modulo
        /// 3.
        /// </summary>
        enum PlayMode { Original = 0, AutoCorrect = 1, FreePlay = 2 }
        static PlayMode _mode = PlayMode.AutoCorrect;
        /// <summary>
        /// -1 means no key; _currentPianoIndex is the key being played and _autoCorrectPreviousKey
        /// is the key recorded by the last AdvanceInputFrame call.
        /// </summary>
        static int _currentPianoIndex = -1, _autoCorrectPreviousKey = -1;
        /// <summary>
        /// FreePlay height that SetPointerByPianoOrFine eases toward, set from PianoPitch.
        /// </summary>
        static float _targetPitchY = 0f;
        /// <summary>
        /// Starts far in the past so the first piano announcement is never throttled.
        /// </summary>
        static float _lastPianoAnnouncementTime = -100;
        static bool _suppressNativeEscapeUntilReleased;
        /// <summary>
        /// Index order is pitch order: PianoPitch puts index 22 (Alpha1) at height 0 with twelve
        /// indexes per vbounds span, and NoteNames.FromPianoIndex names the same index. The scans
        /// walk this array in order, so when several keys are held the lowest index wins.
        /// </summary>
        static readonly KeyCode[] PianoKeys = {KeyCode.Z,KeyCode.X,KeyCode.C,KeyCode.V,KeyCode.B,KeyCode.N,KeyCode.M,KeyCode.Comma,KeyCode.Period,
            KeyCode.A,KeyCode.S,KeyCode.Q,KeyCode.D,KeyCode.W,KeyCode.F,KeyCode.G,KeyCode.E,KeyCode.H,KeyCode.R,KeyCode.J,KeyCode.T,KeyCode.K,KeyCode.Alpha1,
            KeyCode.Y,KeyCode.Alpha2,KeyCode.U,KeyCode.Alpha3,KeyCode.Alpha4,KeyCode.I,KeyCode.Alpha5,KeyCode.O,KeyCode.Alpha6,KeyCode.P,KeyCode.Alpha7,KeyCode.Alpha8,KeyCode.Alpha9};

        /// <summary>
        /// Mode input is read before the pause return, but ApplyModeInput ignores it while paused.
        /// The start cue fires on the first unpaused frame, and lyrics and the finish cue are
        /// skipped while paused.
        /// </summary>
        public void Update()
        {
            if (_controller == null)
            {
                // The lookup is retried every frame until a controller exists; field handles are
                // cached only once it does.
                _controller = Object.FindObjectOfType<GameControllerSwitch>();
                if (_controller == null) return;
                // A name that is not found leaves its handle null, which the readers treat as
                // false or zero.
                var f = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
                _pausedField = typeof(GameControllerSwitch).GetField("paused", f);
                _finishedField = typeof(GameControllerSwitch).GetField("level_finished", f);
                _lyricPositionsField = typeof(GameControllerSwitch).GetField("lyricdata_pos", f);
                _lyricTextsField = typeof(GameControllerSwitch).GetField("lyricdata_txt", f);
                _currentNoteStartField = typeof(GameControllerSwitch).GetField("currentnotestart", f);
                _currentNoteEndField = typeof(GameControllerSwitch).GetField("currentnoteend", f);
                _currentNoteStartYField = typeof(GameControllerSwitch).GetField("currentnotestarty", f);
                _currentNoteShiftField = typeof(GameControllerSwitch).GetField("currentnotepshift", f);
                _noteHolderField = typeof(GameControllerSwitch).GetField("noteholderr", f);
                _trackMoveField = typeof(GameControllerSwitch).GetField("trackmovemult", f);
                _vboundsField = typeof(GameControllerSwitch).GetField("vbounds", f);
                _quittingField = typeof(GameControllerSwitch).GetField("quitting", f);
            }
            // A new GameObject carrying the reader is made whenever Instance is missing, bound to
            // the current controller.
            if (SwitchNoteReader.Instance == null)
            {
                var go = new GameObject("TromboneChampAccessibility.SwitchNoteReader");
                go.AddComponent<SwitchNoteReader>().Init(_controller);
            }
            bool paused = GetBool(_pausedField);
            ApplyModeInput(_controller, paused);
            if (!paused && !_started) { _started = true; ScreenReader.SayQueued(Loc.Get("gameplay_started")); }
            if (paused) return;
            AnnounceLyrics();
            if (GetBool(_finishedField) && !_finished) { _finished = true; ScreenReader.SayQueued(Loc.Get("gameplay_finished")); }
        }

        /// <summary>
        /// Speaks lyric lines whose beat has been reached; any exception is swallowed, so a failed
        /// read only ends this call.
        /// </summary>
        void AnnounceLyrics()
        {
            if (_controller == null || _controller.musictrack == null) return;
            try
            {
                var pos = _lyricPositionsField != null ? _lyricPositionsField.GetValue(_controller) as List<float[]> : null;
                var txt = _lyricTextsField != null ? _lyricTextsField.GetValue(_controller) as List<string> : null;
                if (pos == null || txt == null) return;
                // Tempo is looked up on every call and only among non-public fields; without a
                // positive tempo no beat can be computed.
                var tempoField = typeof(GameControllerSwitch).GetField("tempo", BindingFlags.NonPublic | BindingFlags.Instance);
                float tempo = tempoField != null ? (float)tempoField.GetValue(_controller) : 0;
                if (tempo <= 0) return;
                // The chart's time (the track's, less the note and latency offsets, as the note
                // reader reads it) is converted to beats; for example, 30 s at 120 tempo gives beat 60.
                float currentBeat = (_controller.musictrack.time - _controller.noteoffset - _controller.latency_offset) * tempo / 60f;
                for (int i = _lastLyricIndex + 1; i < pos.Count && i < txt.Count; i++)
                {
                    // Entries without a position are skipped without moving _lastLyricIndex, so
                    // later frames revisit them until a later line is handled.
                    if (pos[i] == null || pos[i].Length == 0) continue;
                    // Stops at the first line still in the future, so positions must be in
                    // ascending beat order. _lastLyricIndex makes sure each line is spoken only
                    // once, and lines passed while lyrics are off go unspoken.
                    if (pos[i][0] > currentBeat) break;
                    _lastLyricIndex = i;
                    // Markup is stripped so it is not read aloud; blank lines and disabled lyrics
                    // still advance the index silently.
                    string line = GameTextReader.StripRichText(txt[i]);
                    if (ModSettings.LyricsEnabled && !string.IsNullOrEmpty(line)) ScreenReader.SayQueued(line);
                }
            }
            catch { }
        }

        /// <summary>
        /// Gives false for a missing field, no controller or a failed read or cast.
        /// </summary>
        bool GetBool(FieldInfo field)
        {
            try { return field != null && _controller != null && (bool)field.GetValue(_controller); }
            catch { return false; }
        }

        /// <summary>
        /// Clears per-song state, including the static mode and piano state; the note, bounds and
        /// quitting field handles stay cached.
        /// </summary>
        public void Reset()
        {
            _controller = null;
            _pausedField = null;
            _finishedField = null;
            _lyricPositionsField = null;
            _lyricTextsField = null;
            _lastLyricIndex = -1;
            _started = false;
            _finished = false;
            _mode = PlayMode.AutoCorrect;
            _currentPianoIndex = -1;
            _targetPitchY = 0;
            _autoCorrectPreviousKey = -1;
        }

        /// <summary>
        /// Returning true leaves movement to the caller; false means the pointer was set here.
        /// Original takes over only while Up or Down is held, FreePlay always takes over, and
        /// AutoCorrect takes over only while a piano key is held.
        /// </summary>
        public static bool ApplyMovementPrefix(PlayerController player)
        {
            if (!ModSettings.AccessibilityEnabled || player == null || player.scenevariables == null) return true;
            GameControllerSwitch gc = player.scenevariables;
            // Multiplayer sessions and any player other than index 0 are left alone.
            if (gc.numplayers != 1 || player.player_index != 0) return true;
            if (_mode == PlayMode.Original)
            {
                if (!Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow)) return true;
                SetPointerByFineInput(player, gc);
                return false;
            }
            if (_mode == PlayMode.FreePlay)
            {
                UpdatePianoState(gc);
                SetPointerByPianoOrFine(player, gc);
                return false;
            }
            if (!IsPianoHeld()) return true;
            SetPointerToCurrentNote(player, gc, false);
            return false;
        }

        /// <summary>
        /// FreePlay sounds exactly while a key is held. In AutoCorrect, result is false on a frame
        /// where a newly pressed key differs from the previous key, which gives a break between
        /// notes; it is true while a key is held, and with no key the game's result stands.
        /// Original is never changed.
        /// </summary>
        public static void ApplyTootPostfix(GameControllerSwitch gc, ref bool result)
        {
            if (!ModSettings.AccessibilityEnabled || gc == null || gc.numplayers != 1) return;
            GetPianoState(out bool held, out bool release);
            if (_mode == PlayMode.FreePlay) result = held;
            else if (_mode == PlayMode.AutoCorrect && (held || release)) result = held && !release;
        }

        /// <summary>
        /// Places the pointer on the current note with one frame of track movement added ahead,
        /// only in AutoCorrect while a key is held.
        /// </summary>
        public static void PrepareUpdate(GameControllerSwitch gc)
        {
            if (!ModSettings.AccessibilityEnabled || gc == null || gc.numplayers != 1) return;
            if (GetStaticBool(gc, _pausedField) || GetStaticBool(gc, _quittingField)) return;
            if (_mode == PlayMode.AutoCorrect && IsPianoHeld() && gc.player_controllers != null && gc.player_controllers.Length > 0 && gc.player_controllers[0] != null)
            {
                SetPointerToCurrentNote(gc.player_controllers[0], gc, true);
            }
        }

        /// <summary>
        /// Records the key for GetPianoState's next release check. While paused, quitting or
        /// without a controller, held notes are silenced and the record is cleared, so the first
        /// press after resuming is not treated as a key change.
        /// </summary>
        public static void AdvanceInputFrame(GameControllerSwitch gc)
        {
            if (gc == null || GetStaticBool(gc, _quittingField) || GetStaticBool(gc, _pausedField))
            {
                ReleaseHeldNotes(gc);
                _autoCorrectPreviousKey = -1;
                return;
            }
            _autoCorrectPreviousKey = GetPreferredPianoIndex();
        }

        public static void SuppressNativeEscapeUntilReleased()
        {
            _suppressNativeEscapeUntilReleased = true;
        }

        /// <summary>
        /// Stays true while suppression is armed, Escape is still held and a controller is given;
        /// the first frame with Escape up disarms it.
        /// </summary>
        public static bool ShouldSuppressNativeUpdate(GameControllerSwitch gc)
        {
            if (!_suppressNativeEscapeUntilReleased) return false;
            if (!Input.GetKey(KeyCode.Escape))
            {
                _suppressNativeEscapeUntilReleased = false;
                return false;
            }
            return gc != null;
        }

        /// <summary>
        /// Silences players up to the smaller of numplayers and the array length, so no note keeps
        /// sounding through a pause or quit.
        /// </summary>
        static void ReleaseHeldNotes(GameControllerSwitch gc)
        {
            if (gc == null || gc.player_controllers == null) return;
            int count = Mathf.Min(gc.numplayers, gc.player_controllers.Length);
            for (int index = 0; index < count; index++)
            {
                PlayerController player = gc.player_controllers[index];
                if (player == null) continue;
                player.toot_button_pressed = false;
                player.playing_note = false;
                player.trombone_volume_current = 0;
                if (player.trombone_audiosource != null) player.trombone_audiosource.Stop();
            }
        }

        static void ApplyModeInput(GameControllerSwitch gc, bool paused)
        {
            if (paused || gc == null) return;
            if (InputHelper.SwitchMode)
            {
                // Cycles Original, AutoCorrect, FreePlay, then back to Original; piano state is
                // cleared so the new mode starts with no current or previous key.
                _mode = (PlayMode)(((int)_mode + 1) % 3);
                _currentPianoIndex = -1;
                _autoCorrectPreviousKey = -1;
                ScreenReader.SayQueued(Loc.Get("mode_switched", ModeName()));
            }
        }

        static string ModeName()
        {
            if (_mode == PlayMode.FreePlay) return Loc.Get("mode_freeplay");
            if (_mode == PlayMode.Original) return Loc.Get("mode_original");
            return Loc.Get("mode_autocorrect");
        }

        /// <summary>
        /// On a new key, or a fresh press of the same key, sets the target and speaks the note.
        /// With no key, the current key is cleared but the target stays, so the pointer stops
        /// easing.
        /// </summary>
        static void UpdatePianoState(GameControllerSwitch gc)
        {
            int key = GetPreferredPianoIndex();
            if (key < 0) { _currentPianoIndex = -1; return; }
            if (_currentPianoIndex != key || Input.GetKeyDown(PianoKeys[key]))
            {
                _currentPianoIndex = key;
                _targetPitchY = PianoPitch(gc, key);
                AnnouncePianoNote(key);
            }
        }

        static void SetPointerByPianoOrFine(PlayerController player, GameControllerSwitch gc)
        {
            Vector3 pos = player.my_playerdot.transform.localPosition;
            // Moves Time.deltaTime*20 of the remaining distance per frame, about a third at 60
            // fps; frames longer than 0.05 s jump to the target because Lerp clamps its factor at
            // 1.
            if (_currentPianoIndex >= 0) pos.y = Mathf.Lerp(pos.y, _targetPitchY, Time.deltaTime * 20);
            float f = Input.GetKey(KeyCode.UpArrow) ? 1 : Input.GetKey(KeyCode.DownArrow) ? -1 : 0;
            if (f != 0) pos.y += f * FineSpeed * Time.deltaTime;
            // Height is kept within ±(vbounds + outerbuffer); if the vbounds field is missing,
            // only outerbuffer is used.
            float b = GetFloat(gc, _vboundsField) + gc.outerbuffer;
            pos.y = Mathf.Clamp(pos.y, -b, b);
            player.my_playerdot.transform.localPosition = pos;
        }

        static void SetPointerByFineInput(PlayerController player, GameControllerSwitch gc)
        {
            Vector3 pos = player.my_playerdot.transform.localPosition;
            // Only called while Up or Down is held, so anything but Up means Down; if both are
            // held, Up wins.
            float dir = Input.GetKey(KeyCode.UpArrow) ? 1 : -1;
            float b = GetFloat(gc, _vboundsField) + gc.outerbuffer;
            pos.y = Mathf.Clamp(pos.y + dir * FineSpeed * Time.deltaTime, -b, b);
            player.my_playerdot.transform.localPosition = pos;
        }

        /// <summary>
        /// bar is how far the note holder has scrolled past zeroxpos, or -1 while it is still to
        /// the right. t is progress through the note: with start 100, end 200 and bar 150, (200 -
        /// 150) / 100 = 0.5 gives t = 0.5; a bar at start gives 0, and at end or later gives 1.
        /// </summary>
        static void SetPointerToCurrentNote(PlayerController player, GameControllerSwitch gc, bool advanceTrackOneFrame)
        {
            if (player.my_playerdot == null) return;
            float start = GetFloat(gc, _currentNoteStartField), end = GetFloat(gc, _currentNoteEndField), y = GetFloat(gc, _currentNoteStartYField), shift = GetFloat(gc, _currentNoteShiftField);
            var holder = _noteHolderField != null ? _noteHolderField.GetValue(gc) as UnityEngine.RectTransform : null;
            // If end <= start, the division below would have zero or negative width.
            if (holder == null || end <= start || start >= 9999999f) return;
            float bar = holder.anchoredPosition3D.x - gc.zeroxpos;
            bar = bar > 0 ? -1 : Mathf.Abs(bar);
            if (advanceTrackOneFrame)
                bar += GetFloat(gc, _trackMoveField) * Time.deltaTime;
            float t = Mathf.Abs(1 - Mathf.Clamp01((end - bar) / (end - start)));
            // The curve starts at the note's start height and eases toward start + shift.
            float wanted = y + EaseInOut(t, shift);
            Vector3 pos = player.my_playerdot.transform.localPosition;
            pos.y = wanted;
            player.my_playerdot.transform.localPosition = pos;
        }

        /// <summary>
        /// At most one announcement per 0.2 s of unscaled time; a note pressed inside that window
        /// is never spoken.
        /// </summary>
        static void AnnouncePianoNote(int index)
        {
            if (!ModSettings.PianoNoteAnnounceEnabled || Time.unscaledTime - _lastPianoAnnouncementTime < 0.20f) return;
            _lastPianoAnnouncementTime = Time.unscaledTime;
            ScreenReader.SayQueued(NoteNames.FromPianoIndex(index));
        }

        /// <summary>
        /// Height is (index - 22) steps of span/12, with 165 used when vbounds is missing or not
        /// positive. With span 165 a step is 13.75, so index 22 gives 0, index 34 gives 165 and
        /// index 0 gives -302.5.
        /// </summary>
        static float PianoPitch(GameControllerSwitch gc, int index)
        {
            float span = GetFloat(gc, _vboundsField);
            if (span <= 0) span = 165;
            float step = span / 12;
            return -22 * step + index * step;
        }

        /// <summary>
        /// Quadratic ease-in-out from 0 to c: t = 0.25 gives 0.125c, 0.5 gives 0.5c, 0.75 gives
        /// 0.875c and 1 gives c.
        /// </summary>
        static float EaseInOut(float t, float c)
        {
            t = Mathf.Clamp01(t);
            return t < 0.5f ? c * 2 * t * t : c * (-1 + (4 - 2 * t) * t);
        }

        static int GetNewlyPressedPianoIndex()
        {
            for (int i = 0; i < PianoKeys.Length; i++) if (Input.GetKeyDown(PianoKeys[i])) return i;
            return -1;
        }

        static int GetFirstHeldPianoIndex()
        {
            for (int i = 0; i < PianoKeys.Length; i++) if (Input.GetKey(PianoKeys[i])) return i;
            return -1;
        }

        /// <summary>
        /// A key pressed this frame wins and becomes current; otherwise the current key is kept
        /// while held, or else the lowest held key is used. Holding Z and then pressing X plays X,
        /// and releasing X while Z is still held falls back to Z.
        /// </summary>
        static int GetPreferredPianoIndex()
        {
            int pressed = GetNewlyPressedPianoIndex();
            if (pressed >= 0)
            {
                _currentPianoIndex = pressed;
                return pressed;
            }
            if (_currentPianoIndex >= 0 && Input.GetKey(PianoKeys[_currentPianoIndex])) return _currentPianoIndex;
            return GetFirstHeldPianoIndex();
        }

        /// <summary>
        /// Through GetPreferredPianoIndex, this also updates _currentPianoIndex when a key is newly
        /// pressed.
        /// </summary>
        static bool IsPianoHeld() { return GetPreferredPianoIndex() >= 0; }
        /// <summary>
        /// release is true only on a frame where a newly pressed key differs from the key
        /// AdvanceInputFrame recorded, such as pressing X while Z was held.
        /// </summary>
        static void GetPianoState(out bool held, out bool release)
        {
            int pressed = GetNewlyPressedPianoIndex();
            int key = pressed >= 0 ? pressed : GetPreferredPianoIndex();
            if (pressed >= 0) _currentPianoIndex = pressed;
            held = key >= 0;
            release = pressed >= 0 && _autoCorrectPreviousKey >= 0 && pressed != _autoCorrectPreviousKey;
        }
        /// <summary>
        /// Missing fields and failed reads or casts give 0.
        /// </summary>
        static float GetFloat(GameControllerSwitch gc, FieldInfo f) { try { return f != null ? (float)f.GetValue(gc) : 0; } catch { return 0; } }
        static bool GetStaticBool(GameControllerSwitch gc, FieldInfo f)
        {
            try { return f != null && gc != null && (bool)f.GetValue(gc); }
            catch { return false; }
        }
    }
}
