/*
 * Records notes in the level editor from typed keys. HandleInput runs at most once per frame. It
 * checks the control keys first, and each of them ends any held note through Finish before acting.
 * Only after that do the piano keys count: Start creates a tiny note at the playhead, and while
 * its key stays down, AdvanceRecordingPlayhead moves the playhead and UpdateLength stretches the
 * note. Because list positions can shift, the held note is found again by its controller through
 * ResolveHeldIndex every time it is touched. Reset clears every field, while Escape only clears
 * active and any held note.
 */
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    // Records notes in the level editor from a piano-style keyboard layout. One note
    // is held at a time; while its key stays down the playhead advances at the chart
    // tempo and the note grows. Each mapped key is one half step, starting 22 half
    // steps below the centre line.
    internal sealed class EditorPianoRecorder
    {
        /// <summary>
        /// Index i gives a pitch of i - 22 half steps, so Z (index 0) is 22 below the centre line
        /// and Alpha1 (index 22) sits on it. There are 36 keys, so Alpha9 is 13 half steps above.
        /// </summary>
        private static readonly KeyCode[] PianoKeys = {
            KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V, KeyCode.B, KeyCode.N, KeyCode.M, KeyCode.Comma, KeyCode.Period,
            KeyCode.A, KeyCode.S, KeyCode.Q, KeyCode.D, KeyCode.W, KeyCode.F, KeyCode.G, KeyCode.E, KeyCode.H,
            KeyCode.R, KeyCode.J, KeyCode.T, KeyCode.K, KeyCode.Alpha1, KeyCode.Y, KeyCode.Alpha2, KeyCode.U, KeyCode.Alpha3,
            KeyCode.Alpha4, KeyCode.I, KeyCode.Alpha5, KeyCode.O, KeyCode.Alpha6, KeyCode.P, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9
        };

        private bool active;
        /// <summary>
        /// -1 means none. heldKey indexes PianoKeys, and heldNote indexes list_allnotes but can go
        /// stale between frames.
        /// </summary>
        private int heldKey = -1, heldNote = -1, selectedNote = -1;
        /// <summary>
        /// Unlike heldNote, this reference still identifies the recorded note after other notes are
        /// inserted or removed.
        /// </summary>
        private SingleNoteController heldController;
        private float heldStartBeat;
        /// <summary>
        /// Without this guard, a second call in the same frame would see the same GetKeyDown
        /// results and act twice.
        /// </summary>
        private int lastHandledFrame = -1;

        internal bool IsActive { get { return active; } }

        internal void Reset()
        {
            active = false; selectedNote = heldNote = heldKey = -1;
            heldController = null; heldStartBeat = 0f; lastHandledFrame = -1;
        }

        internal void Activate(LevelEditorController c)
        {
            if (c == null || c.current_editor_state != 0) return;
            // selectedNote starts from the editor's own selection, so arrow keys and Delete
            // continue from it.
            active = true; selectedNote = c.currently_selected_note_index;
            ScreenReader.SayQueued(Loc.Get("editor_piano_mode_on"));
            ScreenReader.SayQueued(Loc.Get("editor_piano_mode_help"));
        }

        internal void HandleInput(LevelEditorController c)
        {
            if (!active || c == null || lastHandledFrame == Time.frameCount) return;
            lastHandledFrame = Time.frameCount;
            // Leaving these states ends the note and resets everything, which turns the mode off
            // without an announcement.
            if (c.current_editor_state != LevelEditorController.editorstates.main &&
                c.current_editor_state != LevelEditorController.editorstates.default_jukebox)
            { Finish(c); Reset(); return; }
            // Escape clears active but keeps selectedNote. Activate overwrites it anyway.
            if (Input.GetKeyDown(KeyCode.Escape))
            { Finish(c); active = false; EscapeGuard.Consume(); ScreenReader.SayQueued(Loc.Get("editor_piano_mode_off")); return; }
            // Nothing happens to the jukebox while its load animation runs.
            if (Input.GetKeyDown(KeyCode.Space))
            { Finish(c); if (c.jukebox_script != null && !c.jukebox_script.doing_load_animation) c.jukebox_script.clickJukeboxControl(0); return; }
            if (Input.GetKeyDown(KeyCode.F9))
            { Finish(c); Preview(c); return; }
            // This is checked before the piano loop because Z is also a piano key, and the return
            // stops Ctrl+Z from starting a note.
            if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) && Input.GetKeyDown(KeyCode.Z))
            { Finish(c); c.doUndo(true); selectedNote = c.currently_selected_note_index; return; }
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                Finish(c);
                if (c.jukebox_script == null || !c.jukebox_script.doing_load_animation)
                {
                    // One playhead step per press, or four with Shift held.
                    float step = Input.GetKeyDown(KeyCode.RightArrow) ? 1f : -1f;
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) step *= 4f;
                    c.adjustPlayheadPos(step, false); SyncVideo(c); AnnouncePlayhead(c);
                }
                return;
            }
            // Down selects the next note and Up the previous one, wrapping at both ends.
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow)) { Finish(c); SelectAdjacent(c, Input.GetKeyDown(KeyCode.DownArrow) ? 1 : -1); return; }
            if ((Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace)) && selectedNote >= 0) { Finish(c); Delete(c); return; }

            // Only the first newly pressed key in array order starts a note in a given frame.
            for (int i = 0; i < PianoKeys.Length; i++)
                if (Input.GetKeyDown(PianoKeys[i])) { Start(c, i); break; }
            // End only the note for the key that started it; checking every mapped
            // key makes simultaneous keyboard input terminate notes nondeterministically.
            if (heldKey >= 0 && !Input.GetKey(PianoKeys[heldKey])) Finish(c);
            else if (heldKey >= 0) { AdvanceRecordingPlayhead(c); UpdateLength(c); }
        }

        private void Start(LevelEditorController c, int key)
        {
            // key 0 gives -22 × one_half_step, and key 22 gives 0.
            float pitch = -22f * c.one_half_step + key * c.one_half_step;
            // Pressing a new key while holding one bends the held note into a slide that ends at
            // the new pitch. It then ends that note, so the new note starts at the same beat.
            if (heldKey >= 0) { heldNote = ResolveHeldIndex(c); SetEndPitch(c, heldNote, pitch); Finish(c); }
            // No note is created at or past the level end.
            if (c.current_beat >= c.lvl_endpoint) return;
            float beat = Mathf.Clamp(c.current_beat, 0f, c.lvl_endpoint);
            // The old count lets Find accept only entries at or after it. This keeps an older note
            // at the same spot from being mistaken for the new one.
            int before = c.list_allnotes == null ? 0 : c.list_allnotes.Count;
            // The note starts 1/128 beat long and grows from there while the key is held.
            c.createNewNote(c.convertBeatToXpos(beat), c.convertBeatToXpos(1f / 128f), pitch, 0f, true, false, false);
            int index = Find(c, beat, pitch, before);
            // If the created note can't be found, nothing is held and later frames just ignore the
            // key.
            if (index < 0) return;
            heldKey = key; heldNote = index; heldController = c.list_allnotes[index].note_controller; heldStartBeat = beat;
            selectedNote = index; SelectNative(c, index);
            PreviewRecordedPitch(c, heldController);
            if (ModSettings.PianoNoteAnnounceEnabled) ScreenReader.SayQueued(NoteNames.FromY(pitch));
        }

        private void UpdateLength(LevelEditorController c)
        {
            heldNote = ResolveHeldIndex(c);
            // The length is measured from the fixed start beat to the playhead, which
            // AdvanceRecordingPlayhead has just moved.
            if (heldNote >= 0) SetLength(c, heldNote, Length(c, heldStartBeat, c.current_beat), false);
        }

        private static void AdvanceRecordingPlayhead(LevelEditorController c)
        {
            // A zero interval would divide by zero below.
            if (c == null || c.current_editor_state != 0 ||
                c.current_time_interval <= 0f) return;
            if (c.current_beat >= c.lvl_endpoint) return;
            float tempo = Mathf.Max(c.lvl_tempo, 0.001f);
            // At tempo 120 and a 0.016 s frame, this is 0.032 beats. Unscaled time keeps recording
            // independent of the time scale.
            float beatDelta = Mathf.Max(0f, Time.unscaledDeltaTime) * tempo / 60f;
            if (beatDelta <= 0f) return;
            float remainingBeats = Mathf.Max(0f, c.lvl_endpoint - c.current_beat);
            beatDelta = Mathf.Min(beatDelta, remainingBeats);
            if (beatDelta <= 0f) return;
            // adjustPlayheadPos takes steps of current_time_interval beats, so beats are divided
            // by it.
            c.adjustPlayheadPos(beatDelta / c.current_time_interval, false);
            SyncVideo(c);
        }

        private void Finish(LevelEditorController c)
        {
            if (heldKey < 0) return;
            if (c != null)
            {
                heldNote = ResolveHeldIndex(c);
                if (heldNote >= 0) SetLength(c, heldNote, Length(c, heldStartBeat, c.current_beat), false);
            }
            // selectedNote is left alone, so the finished note stays selected.
            heldKey = heldNote = -1; heldController = null;
        }

        private int ResolveHeldIndex(LevelEditorController c)
        {
            // This returns -1 if the note has gone, for example after undo, and callers then skip
            // the update.
            if (heldController == null || c.list_allnotes == null) return -1;
            for (int i = 0; i < c.list_allnotes.Count; i++) if (c.list_allnotes[i].note_controller == heldController) return i;
            return -1;
        }

        private static float Length(LevelEditorController c, float start, float now)
        {
            // With start 4 and now 4.5, the length is 0.5. It never goes below 1/128, and it is
            // capped at the space left, so with endpoint 5 and start 4.8 it is at most 0.2.
            float length = Mathf.Max(1f / 128f, now - start);
            return Mathf.Min(length, Mathf.Max(1f / 128f, c.lvl_endpoint - start));
        }

        private static int Find(LevelEditorController c, float beat, float pitch, int before)
        {
            if (c.list_allnotes == null) return -1;
            // The score is beat distance plus pitch distance / 1000, and a match must be strictly
            // under .01. A note at the same beat that is 5 units off in pitch scores 0.005.
            int best = -1; float score = .01f;
            for (int i = 0; i < c.list_allnotes.Count; i++)
            {
                SingleNoteController n = c.list_allnotes[i].note_controller; if (n == null) continue;
                float d = Mathf.Abs(n.val_startpos - beat) + Mathf.Abs(n.rectTransform_parent.anchoredPosition.y - pitch) / 1000f;
                if (d < score && i >= before) { best = i; score = d; }
            }
            return best;
        }

        private static void SetEndPitch(LevelEditorController c, int index, float endpointPitch)
        {
            if (c.list_allnotes == null || index < 0 || index >= c.list_allnotes.Count) return;
            LevelEditorController.LevelEditorNote note = c.list_allnotes[index];
            SingleNoteController controller = note.note_controller; if (controller == null) return;
            // The clamp keeps the slide end (start y + offset) within ±178.75. For example, a
            // start of 150 with a target of 200 gives offset 50, which is clamped to 28.75.
            const float max = 178.75f;
            float endOffset = endpointPitch - controller.rectTransform_parent.anchoredPosition.y;
            float y = Mathf.Clamp(endOffset, -max - controller.rectTransform_parent.anchoredPosition.y, max - controller.rectTransform_parent.anchoredPosition.y);
            controller.rectTransform_dottwo.anchoredPosition3D = new Vector3(controller.rectTransform_dottwo.anchoredPosition.x, y, 0f);
            controller.checkPointTwoVals(); controller.calculatePositionValues();
            c.renderNoteLine(note, null); c.list_allnotes[index] = note; c.checkForSlideConnections(controller.my_index);
        }

        private static void SetLength(LevelEditorController c, int index, float length, bool undo)
        {
            if (c.list_allnotes == null || index < 0 || index >= c.list_allnotes.Count) return;
            LevelEditorController.LevelEditorNote note = c.list_allnotes[index];
            SingleNoteController controller = note.note_controller;
            // Changes under .0001 are skipped, so a held key at the level end doesn't redraw the
            // same note every frame.
            if (controller == null || Mathf.Abs(controller.val_length - length) < .0001f) return;
            if (undo) c.createNoteDragUndo(controller.val_startpos, controller.val_length, controller.rectTransform_parent.anchoredPosition.y, controller.val_change, controller.my_index);
            // The length is stored as the x position of the note's second point, converted from
            // beats.
            controller.rectTransform_dottwo.anchoredPosition3D = new Vector3(c.convertBeatToXpos(length), controller.rectTransform_dottwo.anchoredPosition.y, 0f);
            controller.calculatePositionValues(); c.renderNoteLine(note, null); c.list_allnotes[index] = note;
            c.finishedDraggingNote(false); c.checkForSlideConnections(controller.my_index);
        }

        private void SelectAdjacent(LevelEditorController c, int direction)
        {
            if (c.list_allnotes == null || c.list_allnotes.Count == 0) return;
            // With no selection the count starts at 0, so the first Down selects index 1. With 5
            // notes, Up from 0 gives (0 - 1 + 5) % 5 = 4.
            int index = c.currently_selected_note_index >= 0 ? c.currently_selected_note_index : 0;
            index = (index + direction + c.list_allnotes.Count) % c.list_allnotes.Count;
            SelectNative(c, index); selectedNote = index;
            SingleNoteController note = c.list_allnotes[index].note_controller; if (note == null) return;
            float start = note.rectTransform_parent.anchoredPosition.y, end = start + note.rectTransform_dottwo.anchoredPosition.y;
            // A non-zero y on the second point means a slide, which is read as its start and end
            // pitches.
            string pitch = Mathf.Abs(note.rectTransform_dottwo.anchoredPosition.y) > .001f ? Loc.Get("notereader_slide", NoteNames.FromY(start), NoteNames.FromY(end)) : NoteNames.FromY(start);
            ScreenReader.SayQueued(Loc.Get("editor_piano_note", index + 1, c.list_allnotes.Count, note.val_startpos.ToString("0.###"), note.val_length.ToString("0.###"), pitch));
        }

        private static void SelectNative(LevelEditorController c, int i)
        {
            if (i < 0 || c.list_allnotes == null || i >= c.list_allnotes.Count) return;
            // The old selection is cleared first, and the index is written back so the editor's
            // own keys agree with this one.
            c.deselectCurrentlySelectedNote(); c.list_allnotes[i].note_controller.selectNote(true, false); c.currently_selected_note_index = i;
        }

        private void Delete(LevelEditorController c)
        {
            int i = c.currently_selected_note_index; if (i < 0) return;
            // tryToDeleteNote is non-public and is called through reflection. If it isn't found
            // nothing is deleted, but selectedNote is still cleared.
            var method = typeof(LevelEditorController).GetMethod("tryToDeleteNote", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (method != null) method.Invoke(c, new object[] { i, true });
            selectedNote = -1;
        }

        private static void Preview(LevelEditorController c)
        {
            // Playback seeks to the playhead, and the control is only clicked when playback is
            // stopped.
            if (c.jukebox_script == null || !c.jukebox_script.audio_loaded) return;
            c.jukebox_script.setAudioSourceTime(c.current_beat);
            if (!c.jukebox_script.playing) c.jukebox_script.clickJukeboxControl(0);
            ScreenReader.SayQueued(Loc.Get("editor_piano_preview"));
        }

        /// <summary>
        /// Looked up once on first use and reused afterwards.
        /// </summary>
        private static System.Reflection.FieldInfo _newNoteTootTimer;

        private static void PreviewRecordedPitch(LevelEditorController c, SingleNoteController note)
        {
            if (c == null || note == null || note.rectTransform_parent == null) return;
            try
            {
                // Pointing the editor's trombone audio at the note's transform sounds the recorded
                // pitch. Any exception is swallowed, so a failed preview never interrupts
                // recording.
                c.trombaudio_recttransform_controller = note.rectTransform_parent;
                c.trombaudio_additional_tone_offset = 0f;
                c.activateTromboneAudio(true, true);
                if (_newNoteTootTimer == null)
                    _newNoteTootTimer = typeof(LevelEditorController).GetField("timer_newnotetoot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (_newNoteTootTimer != null) _newNoteTootTimer.SetValue(c, 0.08f);
            }
            catch { }
        }

        private static void AnnouncePlayhead(LevelEditorController c)
        {
            if (c == null) return;
            // For example, beat 8 at tempo 120 reads as 4.00 seconds. The 0.001 floor avoids
            // dividing by zero.
            float seconds = c.current_beat * 60f / Mathf.Max(c.lvl_tempo, 0.001f);
            ScreenReader.SayQueued(Loc.Get("editor_ui_playhead_position", c.current_beat.ToString("0.###"), seconds.ToString("F2")));
        }

        private static void SyncVideo(LevelEditorController c)
        {
            // The method is looked up on every call, and failures are ignored so playhead movement
            // goes on.
            try { var m = typeof(LevelEditorController).GetMethod("syncBGVid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance); if (m != null) m.Invoke(c, null); } catch { }
        }
    }
}
