/*
 * Turns the level editor's on-screen state into queued screen-reader speech and routes input to
 * whichever editor layer is in front. Each frame, Update finds the LevelEditorController and gives
 * the first open layer exclusive handling: file browser or uploader, modal, lyric popup,
 * background-event popup, copy menu, focused text box, then piano recorder. Otherwise it polls
 * notes, playhead, objects and settings against cached copies and speaks only differences. Private
 * controller fields are read through lazily cached FieldInfo lookups, and failures are swallowed.
 * The static ShouldSuppressNativeEditorInput answers, through the registered _activeHandler,
 * whether the editor's own input is skipped. Reset clears every cache and sentinel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Holds all tracking state for one editor session. An instance becomes the static
    /// _activeHandler once its Update finds a controller, and only that instance is consulted by
    /// the static entry points.
    /// </summary>
    public class LevelEditorHandler
    {
        /// <summary>
        /// Set after the opening announcement so it is spoken once per session; cleared by Reset.
        /// </summary>
        private bool _announced;
        /// <summary>
        /// True once the current modal's text has been spoken. Update clears it as soon as no modal
        /// is open, so the next modal is read afresh.
        /// </summary>
        private bool _modalAnnounced;
        /// <summary>
        /// Found by FindObjectOfType in Update. While it is null, Update does nothing else, and
        /// Reset nulls it to force a new search.
        /// </summary>
        private LevelEditorController _controller;
        /// <summary>
        /// Cached only when the controller is found; ModalOpen reports false while it is null.
        /// </summary>
        private FieldInfo _modalField;
        private FieldInfo _modalCanvasField;
        private FieldInfo _modalWindowsField;
        /// <summary>
        /// Set after a modal action succeeds, so HandleModal ignores further input until ModalOpen
        /// turns false and Update clears it.
        /// </summary>
        private bool _modalClosing;
        /// <summary>
        /// Focused control in the window routed to HandlePackageModal. It is kept by reference so
        /// that rebuilding the sorted control list each frame does not move focus.
        /// </summary>
        private Selectable _packageModalFocused;
        private int _packageModalIndex;
        private bool _packageModalAnnounced;
        /// <summary>
        /// Rebuilt every frame from the window's interactable buttons and input fields, sorted in
        /// reading order.
        /// </summary>
        private readonly List<Selectable> _packageModalControls = new List<Selectable>();

        // Polled state — detect changes and announce them
        private int _lastNoteCount = -1;
        /// <summary>
        /// A value of -1 means no note was selected on the last poll, so a later selection is
        /// spoken in full and a later -1 speaks nothing.
        /// </summary>
        private int _lastSelectedNote = -1;
        private float _lastNotePitch;
        /// <summary>
        /// Last anchored y of the selected note's parent rect. It is compared separately from
        /// val_change, so moving the note and changing that value are each noticed.
        /// </summary>
        private float _lastNoteStartPitch;
        private float _lastNoteTime;
        private float _lastNoteLength;
        /// <summary>
        /// Starts at -1. Beats seen while playing overwrite it, so the first paused frame compares
        /// against the true last position.
        /// </summary>
        private float _lastBeat = -1f;
        /// <summary>
        /// Sums deltaTime only over frames in which the playhead moved, so it measures time spent
        /// moving, not wall time.
        /// </summary>
        private float _beatTimer = 0f;
        /// <summary>
        /// True when the playhead moved since the last beat announcement; a later still frame then
        /// speaks the settled position once.
        /// </summary>
        private bool _beatDirty = false;
        /// <summary>
        /// Beats per minute used in every beat-to-seconds conversion. The fallback of 60 makes
        /// seconds equal beats when the level tempo is zero or negative.
        /// </summary>
        private float _tempo = 60f;
        /// <summary>
        /// Holds the editorstates value as an int; -1 means not yet seeded.
        /// </summary>
        private int _lastEditorState = -1;
        private float _lastTimeInterval = -1f;
        private int _lastLyricCount = -1;
        private int _lastBgeventCount = -1;
        private int _lastImprovzoneCount = -1;
        private FieldInfo _lyricPopupField;
        private FieldInfo _bgeventPopupField;
        private FieldInfo _bgeventVideoWarningField;
        /// <summary>
        /// Previous visibility of the background-video warning, so its text is spoken only on the
        /// frame it appears.
        /// </summary>
        private bool _bgeventVideoWarningWasVisible;
        private bool _lyricPopupAnnounced;
        private bool _bgeventPopupAnnounced;
        /// <summary>
        /// Rebuilt each frame from the popup's active, interactable buttons.
        /// </summary>
        private readonly List<Button> _bgeventButtons = new List<Button>();
        private Button _bgeventFocusedButton;
        private int _bgeventIndex;
        private FieldInfo _autotootField;
        private FieldInfo _zoomSliderField;
        /// <summary>
        /// Holds 1 or 0 for the last toggle value read, or -1 until the first read, so the initial
        /// value is not spoken.
        /// </summary>
        private int _lastAutoToot = -1;
        /// <summary>
        /// Negative until the first read, so the initial zoom is stored silently.
        /// </summary>
        private float _lastZoom = -1f;
        private int _lastSelectedLyric = -1;
        private int _lastSelectedBgevent = -1;
        private int _lastSelectedImprovzone = -1;
        private float _lastLyricPosition;
        private string _lastLyricText;
        private float _lastBgeventPosition;
        private string _lastBgeventType;
        private float _lastImprovzonePosition;
        private float _lastImprovzoneLength;
        private FieldInfo _errorPopupField;
        private FieldInfo _errorTextField;
        private FieldInfo _undoPopupField;
        private FieldInfo _undoTextField;
        private bool _errorPopupWasVisible;
        private bool _undoPopupWasVisible;
        private string _lastErrorText;
        private string _lastUndoText;
        private FieldInfo _maxScoreSrankField;
        private FieldInfo _maxScoreAbsoluteField;
        private string _lastMaxScoreSrank;
        private string _lastMaxScoreAbsolute;
        /// <summary>
        /// False until PollNativeFeedback has run once, so a score already showing when the editor
        /// opens is not spoken.
        /// </summary>
        private bool _maximumScoreObserved;
        /// <summary>
        /// The InputField currently being echoed. When a different field is passed to
        /// ObserveNativeInput, it is announced in full and becomes this one.
        /// </summary>
        private InputField _observedInput;
        private string _observedInputText;
        /// <summary>
        /// Set to -1 when nothing is observed; otherwise it holds the clamped caret from the last
        /// frame.
        /// </summary>
        private int _observedInputCaret = -1;
        private string _observedInputLabel;
        private FieldInfo _bgImagePathTextField;
        private FieldInfo _bgVideoPathTextField;
        private FieldInfo _bgImageDimSliderField;
        private FieldInfo _bgVideoDimSliderField;
        private string _lastBgImagePath;
        private string _lastBgVideoPath;
        /// <summary>
        /// NaN marks a value not yet read, so the first slider value is stored silently and later
        /// changes over 0.001 are spoken.
        /// </summary>
        private float _lastBgImageDim = float.NaN;
        private float _lastBgVideoDim = float.NaN;
        private FieldInfo _copyMenuField;
        private readonly List<Button> _copyMenuButtons = new List<Button>();
        private Button _copyMenuFocusedButton;
        private int _copyMenuIndex;
        private bool _copyMenuAnnounced;
        /// <summary>
        /// These child handlers keep their own state. Update defers to the file browser and
        /// uploader while they are open, the navigator takes over browse input, and the performance
        /// handler is consulted only from the static input hook.
        /// </summary>
        private readonly FileBrowserHandler _fileBrowserHandler = new FileBrowserHandler();
        private readonly WorkshopUploaderHandler _workshopUploaderHandler = new WorkshopUploaderHandler();
        private readonly EditorUiNavigator _uiNavigator = new EditorUiNavigator();
        private readonly EditorPianoRecorder _pianoRecorder = new EditorPianoRecorder();
        private readonly EditorPerformanceHandler _performanceHandler = new EditorPerformanceHandler();
        private FieldInfo _jukeboxFilenameField;
        private FieldInfo _jukeboxLoadedTextField;
        private FieldInfo _jukeboxSpeedTextField;
        private FieldInfo _jukeboxVolumeTextField;
        private string _lastJukeboxFilename;
        private string _lastJukeboxLoadedText;
        private string _lastJukeboxSpeed;
        private string _lastJukeboxVolume;
        private bool _jukeboxObserved;
        /// <summary>
        /// Instance the static hooks act through. It is set when Update finds a controller and
        /// cleared by Reset only if it still points to this instance.
        /// </summary>
        private static LevelEditorHandler _activeHandler;

        /// <summary>
        /// Must be called every frame. It returns early whenever a foreground layer takes the
        /// frame, so the polling below runs only when the plain editor is in front.
        /// </summary>
        public void Update()
        {
            // Find the controller on first frame or after a reset.
            if (_controller == null)
            {
                // FindObjectOfType searches the scene on each call, which is why the result is
                // cached until Reset.
                _controller = UnityEngine.Object.FindObjectOfType<LevelEditorController>();
                if (_controller == null) return;

                // The controller field holding the full modal object. Other reflection lookups are
                // made lazily by the methods that need them.
                _modalField = typeof(LevelEditorController).GetField(
                    "modal_fullobj", BindingFlags.Instance | BindingFlags.NonPublic);
                // Registering here lets the static ShouldSuppressNativeEditorInput reach this
                // instance; it refuses to act for any other controller.
                _activeHandler = this;
            }

            // Cache tempo for time computations
            _tempo = _controller.lvl_tempo > 0 ? _controller.lvl_tempo : 60f;

            // One-time announcement
            if (!_announced)
            {
                // Queues three messages: editor opened, then note count and length from
                // ReadTrackInfo, then the control hint. ReadTrackInfo uses _tempo, which was
                // refreshed just before.
                _announced = true;
                ScreenReader.SayQueued(Loc.Get("editor_opened"));
                ScreenReader.SayQueued(ReadTrackInfo());
                ScreenReader.SayQueued(Loc.Get("editor_hint"));
            }

            // While either child window is open it owns all input. The navigator is reset so it
            // does not resume in a stale position afterwards.
            if (_fileBrowserHandler.IsOpen || _workshopUploaderHandler.IsOpen)
            {
                _uiNavigator.Reset();
                if (_fileBrowserHandler.IsOpen)
                    _fileBrowserHandler.HandleInput();
                else
                    _workshopUploaderHandler.HandleInput();
                return;
            }

            // Error and undo popups and the video warning are polled before any layer check, so
            // their messages are spoken even when a modal or popup holds input. PollNativeFeedback
            // must also run before PollJukeboxState, which reads the popup flags it sets.
            PollNativeFeedback();
            PollBackgroundVideoWarning();
            // Background media and jukebox values are skipped while the navigator is active. Any
            // change made then is spoken on the first poll after it closes, because the cached
            // copies were not updated.
            if (!_uiNavigator.IsActive)
            {
                PollBackgroundMediaState();
                PollJukeboxState();
            }

            // If a modal is open, handle it instead of normal editor controls
            if (ModalOpen())
            {
                // Each layer handled below resets the navigator first, so browse mode never runs
                // on top of a popup or modal.
                _uiNavigator.Reset();
                HandleModal();
                return;
            }
            else
            {
                // Clearing these when no modal is open lets the next modal be announced and accept
                // input again.
                _modalAnnounced = false;
                _modalClosing = false;
            }

            // Layers are checked in a fixed priority; the first open one takes the frame, and
            // later checks and polls are skipped.
            if (LyricPopupOpen())
            {
                _uiNavigator.Reset();
                HandleLyricPopup();
                return;
            }

            // Reaching this point means the lyric popup is closed, so its next opening is
            // announced.
            _lyricPopupAnnounced = false;
            if (BgeventPopupOpen())
            {
                _uiNavigator.Reset();
                HandleBgeventPopup();
                return;
            }
            // Runs once after the background-event popup closes, to drop its button list, focus
            // and observed input.
            if (_bgeventPopupAnnounced || _bgeventFocusedButton != null)
                ResetBgeventPopupNavigation();

            // The copy menu is driven only from ShouldSuppressNativeEditorInput; here it merely
            // blocks the rest of Update.
            if (CopyMenuOpen())
            {
                _uiNavigator.Reset();
                return;
            }
            // Forgetting focus on close makes the next opening start from the clamped index and
            // speak the menu title again.
            _copyMenuAnnounced = false;
            _copyMenuFocusedButton = null;
            // A focused controller text box takes the frame, so its typed characters are echoed
            // instead of polled changes.
            if (!_uiNavigator.IsActive && ObserveFocusedEditorInput())
            {
                _uiNavigator.Reset();
                return;
            }

            // The piano recorder can be activated through ActivatePianoRecorder and then owns
            // editor input here while it reports itself active.
            if (_pianoRecorder.IsActive)
            {
                _uiNavigator.Reset();
                _pianoRecorder.HandleInput(_controller);
                return;
            }

            // Poll for changes
            PollEditorState();
            // Polling order decides speech order within a frame: play state, grid, object counts,
            // note count, then selections and playhead.
            PollTimeInterval();
            PollSecondaryCounts();

            PollTrackInfo();
            PollSelectedNote();
            PollSelectedSecondaryObjects();
            PollPlayhead();
            // Auto-toot and zoom are compared only while the navigator is inactive, so toggles
            // made from browse mode are spoken after leaving it.
            if (!_uiNavigator.IsActive)
            {
                PollAutoToot();
                PollZoom();
            }

            // F6 or gamepad Y: open accessible UI navigation
            if (!_uiNavigator.IsActive && (Input.GetKeyDown(KeyCode.F6) || GamepadInput.Y))
                _uiNavigator.Activate(_controller);
        }

        /// <summary>
        /// Builds the opening summary from the note count and lvl_endpoint, given in beats and in
        /// seconds. For example, an endpoint of 120 beats at tempo 90 gives 80.0 seconds. Any
        /// exception yields an empty string.
        /// </summary>
        private string ReadTrackInfo()
        {
            try
            {
                // A null note list counts as zero notes.
                int noteCount = _controller.list_allnotes != null ? _controller.list_allnotes.Count : 0;
                float durationSeconds = _controller.lvl_endpoint * 60f / _tempo;
                return Loc.Get("editor_track_info",
                    noteCount, _controller.lvl_endpoint.ToString("F1"), durationSeconds.ToString("F1"));
            }
            catch { return ""; }
        }

        /// <summary>
        /// Speaks the new total whenever the note count differs from the last frame. The -1
        /// sentinel makes the first poll store the count silently.
        /// </summary>
        private void PollTrackInfo()
        {
            int count = _controller.list_allnotes != null ? _controller.list_allnotes.Count : 0;
            if (_lastNoteCount != -1 && count != _lastNoteCount)
            {
                ScreenReader.SayQueued(Loc.Get("editor_note_count", count));
            }
            _lastNoteCount = count;
        }

        /// <summary>
        /// Compares the selected note against cached values and speaks at most one change per
        /// frame, in the order start y, val_change, start time, length. A change that loses to an
        /// earlier branch keeps its stale cached value and is spoken on a following frame. If pitch
        /// and time both change at once, the pitch is spoken now and the time next frame.
        /// </summary>
        private void PollSelectedNote()
        {
            int selected = _controller.currently_selected_note_index;

            if (selected < 0)
            {
                // Deselection is spoken only when the previous poll had a note selected, so
                // repeated frames at -1 stay silent.
                if (_lastSelectedNote >= 0)
                    ScreenReader.SayQueued(Loc.Get("editor_note_deselected"));
                _lastSelectedNote = selected;
                return;
            }

            // An index past the end of the list leaves _lastSelectedNote unchanged, so the
            // selection is spoken once the list catches up.
            if (_controller.list_allnotes == null || selected >= _controller.list_allnotes.Count)
                return;

            var note = _controller.list_allnotes[selected];
            var snc = note.note_controller;
            if (snc == null) return;

            // New selection
            if (selected != _lastSelectedNote)
            {
                // All four cached values are refreshed on a new selection, so no change branch
                // fires for values that merely differ from the previous note.
                _lastSelectedNote = selected;
                _lastNotePitch = snc.val_change;
                _lastNoteStartPitch = snc.rectTransform_parent.anchoredPosition.y;
                _lastNoteTime = snc.val_startpos;
                _lastNoteLength = snc.val_length;

                ScreenReader.SayQueued(DescribeNote(selected));
            }
            // Note moved or edited
            else if (Mathf.Abs(snc.rectTransform_parent.anchoredPosition.y - _lastNoteStartPitch) > 0.001f)
            {
                // A vertical move of the whole note is announced as its full pitch description,
                // including a slide if one is present.
                _lastNoteStartPitch = snc.rectTransform_parent.anchoredPosition.y;
                ScreenReader.SayQueued(DescribeNotePitch(snc));
            }
            else if (Mathf.Abs(snc.val_change - _lastNotePitch) > 0.001f)
            {
                _lastNotePitch = snc.val_change;
                ScreenReader.SayQueued(DescribeNotePitch(snc));
            }
            else if (Mathf.Abs(snc.val_startpos - _lastNoteTime) > 0.001f)
            {
                _lastNoteTime = snc.val_startpos;
                // Time is converted from beats to seconds; at tempo 120, a start of 6 beats is
                // spoken as 3.00.
                ScreenReader.SayQueued(Loc.Get("editor_note_time",
                    (snc.val_startpos * 60f / _tempo).ToString("F2")));
            }
            else if (Mathf.Abs(snc.val_length - _lastNoteLength) > 0.001f)
            {
                // Length uses the same conversion, so 1.5 beats at tempo 90 becomes 1.00 seconds.
                _lastNoteLength = snc.val_length;
                ScreenReader.SayQueued(Loc.Get("editor_note_length",
                    (snc.val_length * 60f / _tempo).ToString("F2")));
            }
        }

        /// <summary>
        /// Builds the full selection message: 1-based position and total, start and length in
        /// seconds, val_change rounded to a whole number, then the pitch description. If the note
        /// controller is null or any read throws, question marks replace the three measured values.
        /// </summary>
        private string DescribeNote(int index)
        {
            try
            {
                var note = _controller.list_allnotes[index];
                var snc = note.note_controller;
                if (snc != null)
                {
                    float time = snc.val_startpos * 60f / _tempo;
                    float length = snc.val_length * 60f / _tempo;
                    return Loc.Get("editor_note_info",
                        index + 1, _controller.list_allnotes.Count,
                        time.ToString("F2"), length.ToString("F2"),
                        snc.val_change.ToString("F0")) + ". " + DescribeNotePitch(snc);
                }
            }
            catch { }
            return Loc.Get("editor_note_info", index + 1, _controller.list_allnotes.Count,
                "?", "?", "?");
        }

        /// <summary>
        /// Names the start pitch from the parent rect's y through NoteNames.FromY, and for slides
        /// also the end pitch. For example, a start y of 50 and a marker y of -20 name the pitches
        /// at 50 and 30. Returns an empty string if either rect is null.
        /// </summary>
        private static string DescribeNotePitch(SingleNoteController note)
        {
            if (note == null || note.rectTransform_parent == null || note.rectTransform_dottwo == null)
                return string.Empty;

            float start = note.rectTransform_parent.anchoredPosition.y;
            // An end offset within 0.001 of zero is treated as no slide, so only the start pitch
            // is named.
            float slideEnd = note.rectTransform_dottwo.anchoredPosition.y;
            // rect_dottwo stores the END marker measured relative to rect_dot's START marker.
            return Mathf.Abs(slideEnd) > 0.001f
                ? Loc.Get("notereader_slide", NoteNames.FromY(start), NoteNames.FromY(start + slideEnd))
                : NoteNames.FromY(start);
        }

        /// <summary>
        /// Speaks the playhead position while stopped, without flooding speech during scrubbing. If
        /// the playhead moves for 0.3 s of moving frames and then stops, one announcement comes on
        /// the first still frame. If it keeps moving for 1.2 s, announcements come at 0.5 s and 1.0
        /// s of movement, plus one after it settles.
        /// </summary>
        private void PollPlayhead()
        {
            float beat = _controller.current_beat;

            if (_controller.current_editor_state == LevelEditorController.editorstates.playing)
            {
                // During playback, just track position — no announcements
                _lastBeat = beat;
                // Clearing the dirty flag and timer here means beats crossed during playback never
                // produce a settled-position announcement afterwards.
                _beatDirty = false;
                _beatTimer = 0f;
                return;
            }

            // When paused, announce once the playhead settles, or every half second while it keeps moving
            if (Mathf.Abs(beat - _lastBeat) > 0.001f)
            {
                // Marked dirty on every moving frame, so the last move before the playhead settles
                // always leads to a final announcement.
                _beatDirty = true;
                _beatTimer += UnityEngine.Time.deltaTime;
                if (_beatTimer >= 0.5f)
                {
                    _beatTimer = 0f;
                    _beatDirty = false;
                    AnnounceBeat(beat);
                }
                _lastBeat = beat;
            }
            else if (_beatDirty)
            {
                // The first frame without movement after a move speaks the settled beat once and
                // clears the timer.
                _beatDirty = false;
                _beatTimer = 0f;
                AnnounceBeat(beat);
            }
        }

        /// <summary>
        /// Speaks the beat to one decimal and its time in seconds; beat 10 at tempo 120 is spoken
        /// as 10.0 and 5.0.
        /// </summary>
        private void AnnounceBeat(float beat)
        {
            float seconds = beat * 60f / _tempo;
            ScreenReader.SayQueued(Loc.Get("editor_beat", beat.ToString("F1"), seconds.ToString("F1")));
        }

        /// <summary>
        /// Tracks current_editor_state as an int; the first call only seeds it. Only transitions
        /// into or out of playing are spoken, and changes between other states update the cache
        /// silently.
        /// </summary>
        private void PollEditorState()
        {
            int state = (int)_controller.current_editor_state;
            if (_lastEditorState == -1) { _lastEditorState = state; return; }
            if (state == _lastEditorState) return;

            int old = _lastEditorState;
            _lastEditorState = state;

            if (state == (int)LevelEditorController.editorstates.playing && old != (int)LevelEditorController.editorstates.playing)
                ScreenReader.SayQueued(Loc.Get("editor_playing"));
            else if (old == (int)LevelEditorController.editorstates.playing && state != (int)LevelEditorController.editorstates.playing)
                ScreenReader.SayQueued(Loc.Get("editor_stopped"));
        }

        /// <summary>
        /// Seeds on the first call through the negative sentinel, then speaks the grid interval to
        /// three decimals when it changes by more than 0.0001. The cache is updated even while the
        /// navigator is active, so changes made in browse mode are not repeated later.
        /// </summary>
        private void PollTimeInterval()
        {
            float interval = _controller.current_time_interval;
            if (_lastTimeInterval < 0f) { _lastTimeInterval = interval; return; }
            if (Mathf.Abs(interval - _lastTimeInterval) > 0.0001f)
            {
                _lastTimeInterval = interval;
                if (!_uiNavigator.IsActive)
                    ScreenReader.SayQueued(Loc.Get("editor_grid", interval.ToString("F3")));
            }
        }

        /// <summary>
        /// Compares the lyric, background-event and improv-zone totals with the last frame and
        /// speaks each total that changed. A null list counts as zero, and each -1 sentinel makes
        /// the first poll silent. All three caches are updated afterwards, whether or not they were
        /// spoken.
        /// </summary>
        private void PollSecondaryCounts()
        {
            int lyricCount = _controller.list_alllyrics != null ? _controller.list_alllyrics.Count : 0;
            int bgeventCount = _controller.list_allbgevents != null ? _controller.list_allbgevents.Count : 0;
            int improvzoneCount = _controller.list_allimprovzones != null ? _controller.list_allimprovzones.Count : 0;

            if (_lastLyricCount != -1 && lyricCount != _lastLyricCount)
                ScreenReader.SayQueued(Loc.Get("editor_lyric_count", lyricCount));
            if (_lastBgeventCount != -1 && bgeventCount != _lastBgeventCount)
                ScreenReader.SayQueued(Loc.Get("editor_bgevent_count", bgeventCount));
            if (_lastImprovzoneCount != -1 && improvzoneCount != _lastImprovzoneCount)
                ScreenReader.SayQueued(Loc.Get("editor_improvzone_count", improvzoneCount));

            _lastLyricCount = lyricCount;
            _lastBgeventCount = bgeventCount;
            _lastImprovzoneCount = improvzoneCount;
        }

        /// <summary>
        /// Each of the three selections is tracked independently, so several selection messages can
        /// be queued in the same frame.
        /// </summary>
        private void PollSelectedSecondaryObjects()
        {
            PollSelectedLyric();
            PollSelectedBgevent();
            PollSelectedImprovzone();
        }

        /// <summary>
        /// A negative index resets the cache without speech, so deselecting a lyric is silent and
        /// reselecting the same one is spoken again. Like the note poll, at most one change is
        /// spoken per frame: position first, then text.
        /// </summary>
        private void PollSelectedLyric()
        {
            int selected = _controller.currently_selected_lyric_index;
            if (selected < 0) { _lastSelectedLyric = -1; return; }

            bool newSelection = selected != _lastSelectedLyric;
            _lastSelectedLyric = selected;
            if (_controller.list_alllyrics == null || selected >= _controller.list_alllyrics.Count) return;

            var lyric = _controller.list_alllyrics[selected];
            // The lyric's stored text is stripped of rich-text tags. Only when that is empty is
            // the rendered text of its label used instead.
            string text = GameTextReader.StripRichText(lyric._lyrictext ?? string.Empty);
            if (string.IsNullOrEmpty(text) && lyric._text1 != null) text = GameTextReader.GetRenderedText(lyric._text1.gameObject);
            if (newSelection)
            {
                _lastLyricPosition = lyric._position;
                _lastLyricText = text;
                // The message uses the 1-based position, the text or a localized empty marker, and
                // the beat with its timestamp from the controller's own convertBeatToTimestamp
                // rather than the tempo formula used for notes.
                ScreenReader.SayQueued(Loc.Get("editor_lyric_info", selected + 1, _controller.list_alllyrics.Count,
                    string.IsNullOrEmpty(text) ? Loc.Get("editor_empty") : text,
                    lyric._position.ToString("F2"), _controller.convertBeatToTimestamp(lyric._position).ToString("F2")));
            }
            else if (Mathf.Abs(lyric._position - _lastLyricPosition) > 0.0001f)
            {
                _lastLyricPosition = lyric._position;
                ScreenReader.SayQueued(Loc.Get("editor_secondary_position", lyric._position.ToString("F2"), _controller.convertBeatToTimestamp(lyric._position).ToString("F2")));
            }
            else if (text != _lastLyricText)
            {
                _lastLyricText = text;
                ScreenReader.SayQueued(Loc.Get("editor_lyric_text", string.IsNullOrEmpty(text) ? Loc.Get("editor_empty") : text));
            }
        }

        /// <summary>
        /// Follows the lyric pattern. The type is the rendered label text of the event, falling
        /// back to _eventtype as a string when the label is null or empty. A type change is spoken
        /// only when the position did not change that frame.
        /// </summary>
        private void PollSelectedBgevent()
        {
            int selected = _controller.currently_selected_bgevent_index;
            if (selected < 0) { _lastSelectedBgevent = -1; return; }

            bool newSelection = selected != _lastSelectedBgevent;
            _lastSelectedBgevent = selected;
            if (_controller.list_allbgevents == null || selected >= _controller.list_allbgevents.Count) return;

            var bgevent = _controller.list_allbgevents[selected];
            string type = bgevent._text1 != null ? GameTextReader.GetRenderedText(bgevent._text1.gameObject) : null;
            if (string.IsNullOrEmpty(type)) type = bgevent._eventtype.ToString();
            if (newSelection)
            {
                _lastBgeventPosition = bgevent._position;
                _lastBgeventType = type;
                ScreenReader.SayQueued(Loc.Get("editor_bgevent_info", selected + 1, _controller.list_allbgevents.Count,
                    type, bgevent._position.ToString("F2"), _controller.convertBeatToTimestamp(bgevent._position).ToString("F2")));
            }
            else if (Mathf.Abs(bgevent._position - _lastBgeventPosition) > 0.0001f)
            {
                _lastBgeventPosition = bgevent._position;
                ScreenReader.SayQueued(Loc.Get("editor_secondary_position", bgevent._position.ToString("F2"), _controller.convertBeatToTimestamp(bgevent._position).ToString("F2")));
            }
            else if (type != _lastBgeventType)
            {
                _lastBgeventType = type;
                ScreenReader.SayQueued(Loc.Get("editor_bgevent_type", type));
            }
        }

        /// <summary>
        /// Follows the same pattern. The new-selection message gives start and length in beats,
        /// plus timestamps for the start and for start plus length; a zone at beat 8 with length 4
        /// gives timestamps for beats 8 and 12.
        /// </summary>
        private void PollSelectedImprovzone()
        {
            int selected = _controller.currently_selected_improvzone_index;
            if (selected < 0) { _lastSelectedImprovzone = -1; return; }

            bool newSelection = selected != _lastSelectedImprovzone;
            _lastSelectedImprovzone = selected;
            if (_controller.list_allimprovzones == null || selected >= _controller.list_allimprovzones.Count) return;

            var zone = _controller.list_allimprovzones[selected];
            if (newSelection)
            {
                _lastImprovzonePosition = zone._position;
                _lastImprovzoneLength = zone._length;
                ScreenReader.SayQueued(Loc.Get("editor_improvzone_info", selected + 1, _controller.list_allimprovzones.Count,
                    zone._position.ToString("F2"), zone._length.ToString("F2"),
                    _controller.convertBeatToTimestamp(zone._position).ToString("F2"),
                    _controller.convertBeatToTimestamp(zone._position + zone._length).ToString("F2")));
            }
            else if (Mathf.Abs(zone._position - _lastImprovzonePosition) > 0.0001f)
            {
                _lastImprovzonePosition = zone._position;
                ScreenReader.SayQueued(Loc.Get("editor_secondary_position", zone._position.ToString("F2"), _controller.convertBeatToTimestamp(zone._position).ToString("F2")));
            }
            else if (Mathf.Abs(zone._length - _lastImprovzoneLength) > 0.0001f)
            {
                _lastImprovzoneLength = zone._length;
                // A length change is spoken in beats and as the timestamp the controller returns
                // for the length value itself.
                ScreenReader.SayQueued(Loc.Get("editor_improvzone_length", zone._length.ToString("F2"), _controller.convertBeatToTimestamp(zone._length).ToString("F2")));
            }
        }

        /// <summary>
        /// Echoes the editor's own error and undo popups and its maximum-score labels. Field
        /// lookups are retried on each call until found. Any exception ends the whole poll for that
        /// frame, skipping the later parts.
        /// </summary>
        private void PollNativeFeedback()
        {
            try
            {
                if (_errorPopupField == null)
                    _errorPopupField = typeof(LevelEditorController).GetField("error_popup", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_errorTextField == null)
                    _errorTextField = typeof(LevelEditorController).GetField("txt_error_popup", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_undoPopupField == null)
                    _undoPopupField = typeof(LevelEditorController).GetField("undo_popup", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_undoTextField == null)
                    _undoTextField = typeof(LevelEditorController).GetField("txt_undo_popup", BindingFlags.Instance | BindingFlags.NonPublic);

                GameObject errorPopup = _errorPopupField != null ? _errorPopupField.GetValue(_controller) as GameObject : null;
                Text errorText = _errorTextField != null ? _errorTextField.GetValue(_controller) as Text : null;
                bool errorVisible = errorPopup != null && errorPopup.activeInHierarchy;
                string error = errorText != null ? GameTextReader.GetRenderedText(errorText.gameObject) : null;
                // Speaks when the popup first becomes visible, or when its text changes while it
                // stays visible. An empty text on appearance is recorded but not spoken.
                if (errorVisible && (!_errorPopupWasVisible || (!string.IsNullOrEmpty(error) && error != _lastErrorText)))
                {
                    if (!string.IsNullOrEmpty(error)) ScreenReader.SayQueued(error);
                    _lastErrorText = error;
                }
                _errorPopupWasVisible = errorVisible;
                // Clearing the remembered text on hide makes a repeat of the same message speak
                // again the next time the popup appears.
                if (!errorVisible) _lastErrorText = null;

                GameObject undoPopup = _undoPopupField != null ? _undoPopupField.GetValue(_controller) as GameObject : null;
                Text undoText = _undoTextField != null ? _undoTextField.GetValue(_controller) as Text : null;
                bool undoVisible = undoPopup != null && undoPopup.activeInHierarchy;
                string undo = undoText != null ? GameTextReader.GetRenderedText(undoText.gameObject) : null;
                if (undoVisible && (!_undoPopupWasVisible || (!string.IsNullOrEmpty(undo) && undo != _lastUndoText)))
                {
                    if (!string.IsNullOrEmpty(undo)) ScreenReader.SayQueued(undo);
                    _lastUndoText = undo;
                }
                _undoPopupWasVisible = undoVisible;
                if (!undoVisible) _lastUndoText = null;

                if (_maxScoreSrankField == null)
                    _maxScoreSrankField = typeof(LevelEditorController).GetField("val_info_maxscore_srank", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_maxScoreAbsoluteField == null)
                    _maxScoreAbsoluteField = typeof(LevelEditorController).GetField("val_info_maxscore_absmax", BindingFlags.Instance | BindingFlags.NonPublic);
                Text srank = _maxScoreSrankField != null ? _maxScoreSrankField.GetValue(_controller) as Text : null;
                Text absolute = _maxScoreAbsoluteField != null ? _maxScoreAbsoluteField.GetValue(_controller) as Text : null;
                string srankText = srank != null ? GameTextReader.GetRenderedText(srank.gameObject) : null;
                string absoluteText = absolute != null ? GameTextReader.GetRenderedText(absolute.gameObject) : null;
                // Both labels must hold real text; an empty label or "---" counts as not ready,
                // and nothing is spoken.
                bool maximumScoreReady = !string.IsNullOrEmpty(srankText) && srankText != "---" &&
                    !string.IsNullOrEmpty(absoluteText) && absoluteText != "---";
                // Speaks when either ready value differs from the last poll. Caches are updated
                // even when not ready, so a score going to "---" and back to the same number is
                // spoken again.
                if (_maximumScoreObserved && maximumScoreReady && (srankText != _lastMaxScoreSrank || absoluteText != _lastMaxScoreAbsolute))
                    ScreenReader.SayQueued(Loc.Get("editor_maximum_score", srankText, absoluteText));
                _lastMaxScoreSrank = srankText;
                _lastMaxScoreAbsolute = absoluteText;
                _maximumScoreObserved = true;
            }
            catch { }
        }

        /// <summary>
        /// Echoes the jukebox's file name, load status, speed and volume labels from private Text
        /// fields of LEJukeboxController. The first poll only records values. A label that becomes
        /// empty keeps its old cached value, so it is not spoken when the same text returns.
        /// </summary>
        private void PollJukeboxState()
        {
            try
            {
                LEJukeboxController jukebox = _controller.jukebox_script;
                if (jukebox == null) return;
                Type jukeboxType = typeof(LEJukeboxController);
                if (_jukeboxFilenameField == null)
                    _jukeboxFilenameField = jukeboxType.GetField("txt_filename", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_jukeboxLoadedTextField == null)
                    _jukeboxLoadedTextField = jukeboxType.GetField("txt_loaded", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_jukeboxSpeedTextField == null)
                    _jukeboxSpeedTextField = jukeboxType.GetField("lbl_speed", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_jukeboxVolumeTextField == null)
                    _jukeboxVolumeTextField = jukeboxType.GetField("text_volume_level", BindingFlags.Instance | BindingFlags.NonPublic);

                string filename = ReadPrivateRenderedText(_jukeboxFilenameField, jukebox);
                string loaded = ReadPrivateRenderedText(_jukeboxLoadedTextField, jukebox);
                string speed = ReadPrivateRenderedText(_jukeboxSpeedTextField, jukebox);
                string volume = ReadPrivateRenderedText(_jukeboxVolumeTextField, jukebox);

                bool isFirstPoll = !_jukeboxObserved;
                bool popupVisible = _errorPopupWasVisible || _undoPopupWasVisible;
                // The file name counts only while audio_loaded is true. Unloading clears it, so
                // loading the same file again is announced.
                bool filenameChanged = jukebox.audio_loaded && !string.IsNullOrEmpty(filename) && filename != _lastJukeboxFilename;
                if (filenameChanged)
                {
                    _lastJukeboxFilename = filename;
                    if (!isFirstPoll) ScreenReader.SayQueued(Loc.Get("editor_audio_file", filename));
                }
                else if (!jukebox.audio_loaded)
                {
                    _lastJukeboxFilename = null;
                }

                if (!string.IsNullOrEmpty(loaded) && loaded != _lastJukeboxLoadedText)
                {
                    _lastJukeboxLoadedText = loaded;
                    // The load-status text is stored but not spoken when the file name was spoken
                    // this frame, or when PollNativeFeedback found an error or undo popup visible.
                    if (!isFirstPoll && !filenameChanged && !popupVisible)
                        ScreenReader.SayQueued(loaded);
                }
                if (!string.IsNullOrEmpty(speed) && speed != _lastJukeboxSpeed)
                {
                    _lastJukeboxSpeed = speed;
                    if (!isFirstPoll) ScreenReader.SayQueued(Loc.Get("editor_audio_speed", speed));
                }
                if (!string.IsNullOrEmpty(volume) && volume != _lastJukeboxVolume)
                {
                    _lastJukeboxVolume = volume;
                    if (!isFirstPoll) ScreenReader.SayQueued(Loc.Get("editor_audio_volume", volume));
                }
                _jukeboxObserved = true;
            }
            catch { }
        }

        /// <summary>
        /// Returns the rendered text of a private Text field on owner, or null when the field is
        /// null, holds no Text, or reading throws.
        /// </summary>
        private static string ReadPrivateRenderedText(FieldInfo field, object owner)
        {
            try
            {
                Text text = field != null ? field.GetValue(owner) as Text : null;
                return text != null ? GameTextReader.GetRenderedText(text.gameObject) : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Speaks the background image and video path labels and the two dim slider values when
        /// they change. Paths have no seeding step, so the first non-empty path seen in a session
        /// is spoken; an empty path leaves the previous one cached. Sliders use the NaN sentinel to
        /// store their first value silently and speak later values rounded to whole numbers.
        /// </summary>
        private void PollBackgroundMediaState()
        {
            try
            {
                Type editorType = typeof(LevelEditorController);
                if (_bgImagePathTextField == null)
                    _bgImagePathTextField = editorType.GetField("text_bgimg_path", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_bgVideoPathTextField == null)
                    _bgVideoPathTextField = editorType.GetField("text_bgvid_path", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_bgImageDimSliderField == null)
                    _bgImageDimSliderField = editorType.GetField("sld_dim_bg", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_bgVideoDimSliderField == null)
                    _bgVideoDimSliderField = editorType.GetField("sld_dim_vid", BindingFlags.Instance | BindingFlags.NonPublic);

                Text imagePath = _bgImagePathTextField != null ? _bgImagePathTextField.GetValue(_controller) as Text : null;
                string imageText = imagePath != null ? GameTextReader.GetRenderedText(imagePath.gameObject) : null;
                if (!string.IsNullOrEmpty(imageText) && imageText != _lastBgImagePath)
                {
                    _lastBgImagePath = imageText;
                    ScreenReader.SayQueued(Loc.Get("editor_background_image", imageText));
                }
                Text videoPath = _bgVideoPathTextField != null ? _bgVideoPathTextField.GetValue(_controller) as Text : null;
                string videoText = videoPath != null ? GameTextReader.GetRenderedText(videoPath.gameObject) : null;
                if (!string.IsNullOrEmpty(videoText) && videoText != _lastBgVideoPath)
                {
                    _lastBgVideoPath = videoText;
                    ScreenReader.SayQueued(Loc.Get("editor_background_video", videoText));
                }

                Slider imageDim = _bgImageDimSliderField != null ? _bgImageDimSliderField.GetValue(_controller) as Slider : null;
                if (imageDim != null)
                {
                    if (!float.IsNaN(_lastBgImageDim) && Mathf.Abs(imageDim.value - _lastBgImageDim) > 0.001f)
                        ScreenReader.SayQueued(Loc.Get("editor_background_image_opacity", imageDim.value.ToString("F0")));
                    _lastBgImageDim = imageDim.value;
                }
                Slider videoDim = _bgVideoDimSliderField != null ? _bgVideoDimSliderField.GetValue(_controller) as Slider : null;
                if (videoDim != null)
                {
                    if (!float.IsNaN(_lastBgVideoDim) && Mathf.Abs(videoDim.value - _lastBgVideoDim) > 0.001f)
                        ScreenReader.SayQueued(Loc.Get("editor_background_video_opacity", videoDim.value.ToString("F0")));
                    _lastBgVideoDim = videoDim.value;
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the private autotoot_active flag and speaks on or off when it flips. The value is
        /// unboxed as bool, so a field of another type throws and the catch ignores it.
        /// </summary>
        private void PollAutoToot()
        {
            try
            {
                if (_autotootField == null)
                    _autotootField = typeof(LevelEditorController).GetField(
                        "autotoot_active", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_autotootField == null) return;

                int toot = (bool)_autotootField.GetValue(_controller) ? 1 : 0;
                if (_lastAutoToot != -1 && toot != _lastAutoToot)
                {
                    ScreenReader.SayQueued(Loc.Get("editor_autotoot",
                        toot == 1 ? Loc.Get("toggle_on") : Loc.Get("toggle_off")));
                }
                _lastAutoToot = toot;
            }
            catch { }
        }

        /// <summary>
        /// Speaks the zoom slider value, rounded to a whole number, when it moves by more than
        /// 0.001. A field or slider that is not found ends the poll quietly.
        /// </summary>
        private void PollZoom()
        {
            try
            {
                if (_zoomSliderField == null)
                    _zoomSliderField = typeof(LevelEditorController).GetField(
                        "settings_sld_zoom", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_zoomSliderField == null) return;

                var slider = _zoomSliderField.GetValue(_controller) as UnityEngine.UI.Slider;
                if (slider == null) return;

                float value = slider.value;
                if (_lastZoom >= 0f && Mathf.Abs(value - _lastZoom) > 0.001f)
                {
                    ScreenReader.SayQueued(Loc.Get("editor_zoom", value.ToString("F0")));
                }
                _lastZoom = value;
            }
            catch { }
        }

        /// <summary>
        /// Edge-triggered: the warning's non-button text is spoken once, on the frame the popup
        /// becomes active in the hierarchy, and again only after it has been hidden. It runs before
        /// the layer checks in Update, so it is heard even while a popup holds input.
        /// </summary>
        private void PollBackgroundVideoWarning()
        {
            try
            {
                if (_bgeventVideoWarningField == null)
                    _bgeventVideoWarningField = typeof(LevelEditorController).GetField(
                        "popup_bgevent_videowarning", BindingFlags.Instance | BindingFlags.NonPublic);
                GameObject popup = _bgeventVideoWarningField != null
                    ? _bgeventVideoWarningField.GetValue(_controller) as GameObject : null;
                bool visible = popup != null && popup.activeInHierarchy;

                if (visible && !_bgeventVideoWarningWasVisible)
                {
                    string text = GameTextReader.GetVisibleNonButtonText(popup);
                    if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
                }
                _bgeventVideoWarningWasVisible = visible;
            }
            catch { }
        }

        /// <summary>
        /// Uses activeSelf, so the popup counts as open from its own flag even if a parent object
        /// is inactive. A field that is not found, or a null controller, reports closed.
        /// </summary>
        private bool LyricPopupOpen()
        {
            try
            {
                if (_lyricPopupField == null)
                    _lyricPopupField = typeof(LevelEditorController).GetField(
                        "popup_lyric", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_lyricPopupField != null && _controller != null)
                {
                    var popup = _lyricPopupField.GetValue(_controller) as GameObject;
                    return popup != null && popup.activeSelf;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Announces the popup once per opening with ReadPopupText, falling back to a generic
        /// label, then echoes typing through ObservePopupInput before checking keys. Enter submits
        /// only for a single-line field or with Control held. Either outcome clears observation and
        /// the announced flag for the next opening.
        /// </summary>
        private void HandleLyricPopup()
        {
            if (!_lyricPopupAnnounced)
            {
                _lyricPopupAnnounced = true;
                string popupText = ReadPopupText("lyric_inputfield");
                ScreenReader.SayQueued(!string.IsNullOrEmpty(popupText) ? popupText : Loc.Get("editor_lyric_popup"));
            }

            InputField input = ReadPrivateInput("lyric_inputfield");
            ObservePopupInput("lyric_inputfield");
            bool submit = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
            bool controlHeld = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

            if (submit && input != null && (input.lineType == InputField.LineType.SingleLine || controlHeld))
            {
                // Both controller calls share one try, so if typeLyricText throws, the popup is
                // not hidden.
                try { _controller.typeLyricText(); _controller.hideLyricPopup(); } catch { }
                ResetObservedInput();
                _lyricPopupAnnounced = false;
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume())
            {
                // Cancel acts only when EscapeGuard.Consume also returns true; Consume is called
                // only after Cancel is seen. Cancelling hides the popup without calling
                // typeLyricText.
                try { _controller.hideLyricPopup(); } catch { }
                ResetObservedInput();
                _lyricPopupAnnounced = false;
            }
        }

        /// <summary>
        /// Reads the popup chosen by field name: the lyric popup for "lyric_inputfield", the
        /// background-event popup for anything else. It appends the input's text when the visible
        /// text does not already contain it, so visible "Lyric" with input "la" gives "Lyric. la".
        /// Returns null if the popup is null or reading fails.
        /// </summary>
        private string ReadPopupText(string inputFieldName)
        {
            try
            {
                FieldInfo popupField = inputFieldName == "lyric_inputfield" ? _lyricPopupField : _bgeventPopupField;
                GameObject popup = popupField != null ? popupField.GetValue(_controller) as GameObject : null;
                if (popup == null) return null;
                string visible = GameTextReader.GetVisibleNonButtonText(popup);
                FieldInfo inputField = typeof(LevelEditorController).GetField(inputFieldName,
                    BindingFlags.Instance | BindingFlags.NonPublic);
                InputField input = inputField != null ? inputField.GetValue(_controller) as InputField : null;
                string inputText = input != null ? GameTextReader.StripRichText(input.text ?? string.Empty) : null;
                if (!string.IsNullOrEmpty(inputText) &&
                    (string.IsNullOrEmpty(visible) || visible.IndexOf(inputText, StringComparison.Ordinal) < 0))
                    return string.IsNullOrEmpty(visible) ? inputText : visible + ". " + inputText;
                return visible;
            }
            catch { return null; }
        }

        /// <summary>
        /// Same check as LyricPopupOpen, applied to the background-event popup and using
        /// activeSelf.
        /// </summary>
        private bool BgeventPopupOpen()
        {
            try
            {
                if (_bgeventPopupField == null)
                    _bgeventPopupField = typeof(LevelEditorController).GetField("popup_bgevent", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_bgeventPopupField != null && _controller != null)
                {
                    var popup = _bgeventPopupField.GetValue(_controller) as GameObject;
                    return popup != null && popup.activeSelf;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Runs from Update while the background-event popup is open. Keypad digits pick an event
        /// directly, and a focused custom input is echoed and then submitted or cancelled.
        /// Otherwise the popup's buttons are walked with wrap-around navigation.
        /// ShouldSuppressNativeEditorInput returns true while this popup is open.
        /// </summary>
        private void HandleBgeventPopup()
        {
            try
            {
                if (_bgeventPopupField == null)
                    _bgeventPopupField = typeof(LevelEditorController).GetField("popup_bgevent", BindingFlags.Instance | BindingFlags.NonPublic);
                GameObject popup = _bgeventPopupField != null ? _bgeventPopupField.GetValue(_controller) as GameObject : null;
                if (popup == null) return;
                // A y scale under 0.95 is treated as the popup still animating: input is ignored,
                // and a cancel press is consumed by EscapeGuard without acting.
                if (popup.transform.localScale.y < 0.95f)
                {
                    if (InputHelper.Cancel) EscapeGuard.Consume();
                    return;
                }

                // Keypad keys 1 to 8 pass their number straight to changeBGEvent, after which
                // navigation state is reset.
                int keypadEvent = ReadBgeventKeypadEvent();
                if (keypadEvent > 0)
                {
                    _controller.changeBGEvent(keypadEvent);
                    ResetBgeventPopupNavigation();
                    return;
                }

                InputField customInput = ReadPrivateInput("bgevent_inputfield");
                // While the custom input is focused it takes every key: typing is echoed with
                // ObserveNativeInput, and button navigation is skipped.
                if (customInput != null && customInput.isFocused)
                {
                    ObserveNativeInput(customInput, FindInputLabel(customInput, "bgevent_inputfield"));
                    bool submit = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
                    bool controlHeld = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                    if (submit && (customInput.lineType == InputField.LineType.SingleLine || controlHeld))
                    {
                        int value;
                        // Submission happens only when the text parses as an integer; otherwise
                        // Enter does nothing here.
                        if (int.TryParse(customInput.text, out value))
                        {
                            _controller.changeBGEvent(-9999);
                            ResetObservedInput();
                            ResetBgeventPopupNavigation();
                        }
                    }
                    else if (InputHelper.Cancel && EscapeGuard.Consume())
                    {
                        _controller.hideBGEventPopup();
                        ResetObservedInput();
                        ResetBgeventPopupNavigation();
                    }
                    return;
                }

                // Buttons are rebuilt every frame before announcing, so the announcement names the
                // focused button of the current list.
                RebuildBgeventButtons(popup);
                if (!_bgeventPopupAnnounced)
                {
                    _bgeventPopupAnnounced = true;
                    string popupText = ReadPopupText("bgevent_inputfield");
                    ScreenReader.SayQueued(!string.IsNullOrEmpty(popupText) ? popupText : Loc.Get("editor_bgevent_popup"));
                    AnnounceBgeventButton();
                }

                if (_bgeventButtons.Count > 0)
                {
                    if (InputHelper.NavDown || InputHelper.NavRight)
                    {
                        // Wrap-around: with 3 buttons, down from index 2 gives (2+1)%3 = 0, and up
                        // from 0 gives (0+3-1)%3 = 2.
                        _bgeventIndex = (_bgeventIndex + 1) % _bgeventButtons.Count;
                        _bgeventFocusedButton = _bgeventButtons[_bgeventIndex];
                        AnnounceBgeventButton();
                    }
                    else if (InputHelper.NavUp || InputHelper.NavLeft)
                    {
                        _bgeventIndex = (_bgeventIndex + _bgeventButtons.Count - 1) % _bgeventButtons.Count;
                        _bgeventFocusedButton = _bgeventButtons[_bgeventIndex];
                        AnnounceBgeventButton();
                    }
                    else if (InputHelper.Confirm)
                    {
                        Button button = _bgeventButtons[_bgeventIndex];
                        if (button != null && button.interactable)
                            button.onClick.Invoke();
                        // Clearing the flag makes the next frame re-read the popup text and the
                        // focused button, which the rebuild keeps by reference if it still exists.
                        _bgeventPopupAnnounced = false;
                    }
                }
                // Cancel is checked separately from the navigation chain, so it can take effect in
                // the same frame as a move.
                if (InputHelper.Cancel && EscapeGuard.Consume())
                {
                    _controller.hideBGEventPopup();
                    ResetBgeventPopupNavigation();
                }
            }
            catch { }
        }

        /// <summary>
        /// Looks up the private InputField field by name on every call, without caching. Returns
        /// null when the field is not found, holds another type, or reading throws.
        /// </summary>
        private InputField ReadPrivateInput(string fieldName)
        {
            try
            {
                FieldInfo field = typeof(LevelEditorController).GetField(fieldName,
                    BindingFlags.Instance | BindingFlags.NonPublic);
                return field != null ? field.GetValue(_controller) as InputField : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// GetComponentsInChildren includes inactive components, but the activeInHierarchy check
        /// keeps only visible, interactable buttons. Focus is restored by reference when the button
        /// survives; otherwise the old index is clamped into range. For example, index 4 with three
        /// buttons left becomes 2, and an empty list gives index 0 and no focus.
        /// </summary>
        private void RebuildBgeventButtons(GameObject popup)
        {
            Button focused = _bgeventFocusedButton;
            _bgeventButtons.Clear();
            Button[] buttons = popup.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                if (button != null && button.gameObject.activeInHierarchy && button.interactable)
                    _bgeventButtons.Add(button);
            }
            int restored = focused != null ? _bgeventButtons.IndexOf(focused) : -1;
            _bgeventIndex = restored >= 0 ? restored : Mathf.Clamp(_bgeventIndex, 0, Mathf.Max(0, _bgeventButtons.Count - 1));
            _bgeventFocusedButton = _bgeventButtons.Count > 0 ? _bgeventButtons[_bgeventIndex] : null;
        }

        /// <summary>
        /// Labels the focused button from its child text, then its tooltip, then the method its
        /// click is wired to. Speaks nothing when all three are empty.
        /// </summary>
        private void AnnounceBgeventButton()
        {
            if (_bgeventFocusedButton == null) return;
            string label = GameTextReader.GetTextInChildren(_bgeventFocusedButton.gameObject);
            if (string.IsNullOrEmpty(label)) label = ImageButtonReader.FindTooltipText(_bgeventFocusedButton);
            if (string.IsNullOrEmpty(label)) label = DescribeBgeventButton(_bgeventFocusedButton);
            if (!string.IsNullOrEmpty(label)) ScreenReader.SayQueued(label);
        }

        /// <summary>
        /// Scans the button's persistent click listeners and returns a generic category or option
        /// label for the first listener bound to clickBGEventCategory or changeBGEvent; otherwise
        /// returns null.
        /// </summary>
        private static string DescribeBgeventButton(Button button)
        {
            try
            {
                for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
                {
                    string method = button.onClick.GetPersistentMethodName(i);
                    if (method == "clickBGEventCategory") return Loc.Get("editor_bgevent_category");
                    if (method == "changeBGEvent") return Loc.Get("editor_bgevent_option");
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns the lowest-numbered keypad key from 1 to 8 pressed this frame, or 0 when none
        /// is; keypad 9 and 0 are not read.
        /// </summary>
        private static int ReadBgeventKeypadEvent()
        {
            if (Input.GetKeyDown(KeyCode.Keypad1)) return 1;
            if (Input.GetKeyDown(KeyCode.Keypad2)) return 2;
            if (Input.GetKeyDown(KeyCode.Keypad3)) return 3;
            if (Input.GetKeyDown(KeyCode.Keypad4)) return 4;
            if (Input.GetKeyDown(KeyCode.Keypad5)) return 5;
            if (Input.GetKeyDown(KeyCode.Keypad6)) return 6;
            if (Input.GetKeyDown(KeyCode.Keypad7)) return 7;
            if (Input.GetKeyDown(KeyCode.Keypad8)) return 8;
            return 0;
        }

        /// <summary>
        /// Also clears the observed-input fields, so an input inside the popup is announced afresh
        /// the next time it gains focus.
        /// </summary>
        private void ResetBgeventPopupNavigation()
        {
            _bgeventPopupAnnounced = false;
            _bgeventButtons.Clear();
            _bgeventFocusedButton = null;
            _bgeventIndex = 0;
            _observedInput = null;
            _observedInputText = null;
            _observedInputCaret = -1;
            _observedInputLabel = null;
        }

        /// <summary>
        /// Caches the menu_copy field that HandleCopyMenu later reuses; the menu counts as open
        /// when it is active in the hierarchy.
        /// </summary>
        private bool CopyMenuOpen()
        {
            try
            {
                if (_copyMenuField == null)
                    _copyMenuField = typeof(LevelEditorController).GetField("menu_copy", BindingFlags.Instance | BindingFlags.NonPublic);
                GameObject menu = _copyMenuField != null ? _copyMenuField.GetValue(_controller) as GameObject : null;
                return menu != null && menu.activeInHierarchy;
            }
            catch { return false; }
        }

        /// <summary>
        /// Called only from ShouldSuppressNativeEditorInput, after CopyMenuOpen has filled
        /// _copyMenuField. Each frame it rebuilds the button list and restores focus by reference
        /// or clamps the index. It announces the title and focused button once per opening, then
        /// handles wrap-around navigation, confirm and cancel.
        /// </summary>
        private void HandleCopyMenu()
        {
            try
            {
                GameObject menu = _copyMenuField != null ? _copyMenuField.GetValue(_controller) as GameObject : null;
                if (menu == null) return;
                // Uses the same animation guard as the background-event popup: below a y scale of
                // 0.95, input is ignored and a cancel is consumed.
                if (menu.transform.localScale.y < 0.95f)
                {
                    if (InputHelper.Cancel) EscapeGuard.Consume();
                    return;
                }

                Button focused = _copyMenuFocusedButton;
                _copyMenuButtons.Clear();
                Button[] buttons = menu.GetComponentsInChildren<Button>(true);
                for (int i = 0; i < buttons.Length; i++)
                {
                    Button button = buttons[i];
                    if (button != null && button.gameObject.activeInHierarchy && button.interactable)
                        _copyMenuButtons.Add(button);
                }
                // With no usable buttons, the frame ends before any announcement, so the menu is
                // announced once buttons appear.
                if (_copyMenuButtons.Count == 0) return;
                int restored = focused != null ? _copyMenuButtons.IndexOf(focused) : -1;
                _copyMenuIndex = restored >= 0 ? restored : Mathf.Clamp(_copyMenuIndex, 0, _copyMenuButtons.Count - 1);
                _copyMenuFocusedButton = _copyMenuButtons[_copyMenuIndex];

                if (!_copyMenuAnnounced)
                {
                    _copyMenuAnnounced = true;
                    string title = GameTextReader.GetVisibleNonButtonText(menu);
                    if (!string.IsNullOrEmpty(title)) ScreenReader.SayQueued(title);
                    AnnounceCopyMenuButton();
                }
                if (InputHelper.NavDown || InputHelper.NavRight)
                {
                    _copyMenuIndex = (_copyMenuIndex + 1) % _copyMenuButtons.Count;
                    _copyMenuFocusedButton = _copyMenuButtons[_copyMenuIndex];
                    AnnounceCopyMenuButton();
                }
                else if (InputHelper.NavUp || InputHelper.NavLeft)
                {
                    _copyMenuIndex = (_copyMenuIndex + _copyMenuButtons.Count - 1) % _copyMenuButtons.Count;
                    _copyMenuFocusedButton = _copyMenuButtons[_copyMenuIndex];
                    AnnounceCopyMenuButton();
                }
                else if (InputHelper.Confirm)
                {
                    Button button = _copyMenuButtons[_copyMenuIndex];
                    bool endpoint;
                    // Selection-marker buttons are not clicked. Instead, setSelectionMarker is
                    // called directly: -1 for the button whose argument is 1, and -2 for the one
                    // whose argument is 0. Other buttons run their normal click.
                    if (TryGetCopySelectionMarker(button, out endpoint))
                        _controller.setSelectionMarker(endpoint ? -1 : -2);
                    else if (button != null && button.interactable)
                        button.onClick.Invoke();
                    // Clearing focus and the announced flag makes the next frame start from the
                    // clamped index and repeat the title.
                    _copyMenuFocusedButton = null;
                    _copyMenuAnnounced = false;
                }
                else if (InputHelper.Cancel && EscapeGuard.Consume())
                {
                    // Cancel needs both the Cancel input and EscapeGuard.Consume, and it closes
                    // the menu through the controller's own close handler.
                    _controller.clickCloseCopyMenu();
                    _copyMenuFocusedButton = null;
                    _copyMenuAnnounced = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Also records the spoken button as focused. The label comes from DescribeCopyMenuButton,
        /// then the tooltip, then ImageButtonReader.Describe.
        /// </summary>
        private void AnnounceCopyMenuButton()
        {
            if (_copyMenuIndex < 0 || _copyMenuIndex >= _copyMenuButtons.Count) return;
            Button button = _copyMenuButtons[_copyMenuIndex];
            _copyMenuFocusedButton = button;
            string label = DescribeCopyMenuButton(button);
            if (string.IsNullOrEmpty(label) && button != null) label = ImageButtonReader.FindTooltipText(button);
            if (string.IsNullOrEmpty(label) && button != null) label = ImageButtonReader.Describe(button);
            if (!string.IsNullOrEmpty(label)) ScreenReader.SayQueued(label);
        }

        /// <summary>
        /// Names a button by the first persistent click listener whose method it knows; that first
        /// known method decides, even when it yields null. Only when no listener matches is the
        /// longest cleaned caption among its active Text children used, so captions "Copy" and
        /// "Copy notes" pick "Copy notes".
        /// </summary>
        private static string DescribeCopyMenuButton(Button button)
        {
            if (button == null) return null;
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                string method = button.onClick.GetPersistentMethodName(i);
                if (method == "clickPasteAtPlayhead") return Loc.Get("editor_copy_paste_playhead");
                if (method == "clickPasteAtSelection") return Loc.Get("editor_copy_paste_selection");
                if (method == "clickDeleteBetweenMarkers") return Loc.Get("editor_ui_delete_selection");
                if (method == "clickClearSelectionMarkers") return Loc.Get("editor_ui_clear_selection");
                if (method == "clickCloseCopyMenu") return Loc.Get("ui_cancel");
                if (method == "setSelectionMarker")
                {
                    bool endpoint;
                    return TryGetCopySelectionMarker(button, out endpoint)
                        ? Loc.Get(endpoint ? "editor_copy_set_selection_end" : "editor_copy_set_selection_start")
                        : null;
                }
                if (method == "tryToCopy") return DescribeCopyAction(button, i);
            }

            Text[] texts = button.GetComponentsInChildren<Text>(true);
            string best = null;
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i] == null || !texts[i].gameObject.activeInHierarchy) continue;
                string cleaned = CleanCopyMenuCaption(GameTextReader.GetRenderedText(texts[i].gameObject));
                if (string.IsNullOrEmpty(cleaned)) continue;
                if (best == null || cleaned.Length > best.Length) best = cleaned;
            }
            return best;
        }

        /// <summary>
        /// Maps the string argument of tryToCopy to a label. "notes", "lyrics", "bgevents" and
        /// "all" each have their own text; anything else, including a null argument, reads as
        /// copying the selection.
        /// </summary>
        private static string DescribeCopyAction(Button button, int persistentIndex)
        {
            string arg = ReadPersistentStringArgument(button, persistentIndex);
            switch (arg)
            {
                case "notes": return Loc.Get("editor_copy_notes");
                case "lyrics": return Loc.Get("editor_copy_lyrics");
                case "bgevents": return Loc.Get("editor_copy_background_events");
                case "all": return Loc.Get("editor_copy_all");
                default: return Loc.Get("editor_copy_selection");
            }
        }

        /// <summary>
        /// Walks the private serialized fields m_PersistentCalls, m_Calls, m_Arguments and
        /// m_StringArgument to read the string argument of one persistent listener. A field that is
        /// not found throws inside the try and yields null, as does an out-of-range index.
        /// </summary>
        private static string ReadPersistentStringArgument(Button button, int persistentIndex)
        {
            try
            {
                object calls = typeof(UnityEventBase)
                    .GetField("m_PersistentCalls", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(button.onClick);
                object list = calls.GetType()
                    .GetField("m_Calls", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(calls);
                IList callList = list as IList;
                // The index is the same one used with GetPersistentMethodName, so the argument
                // belongs to the listener whose method name was matched.
                if (callList == null || persistentIndex < 0 || persistentIndex >= callList.Count) return null;
                object call = callList[persistentIndex];
                object args = call.GetType()
                    .GetField("m_Arguments", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(call);
                return args != null
                    ? args.GetType().GetField("m_StringArgument", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(args) as string
                    : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Finds the first setSelectionMarker listener and reads its int argument: 1 sets endpoint
        /// to true, 0 sets it to false. Any other value, including the int.MinValue failure result,
        /// returns false, as does a button with no such listener.
        /// </summary>
        private static bool TryGetCopySelectionMarker(Button button, out bool endpoint)
        {
            endpoint = false;
            if (button == null) return false;
            try
            {
                for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
                {
                    if (button.onClick.GetPersistentMethodName(i) != "setSelectionMarker") continue;
                    int value = ReadPersistentIntArgument(button, i);
                    if (value != 0 && value != 1) return false;
                    endpoint = value == 1;
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Uses the same field walk as ReadPersistentStringArgument but reads m_IntArgument.
        /// int.MinValue signals any failure, because its caller accepts only 0 or 1.
        /// </summary>
        private static int ReadPersistentIntArgument(Button button, int persistentIndex)
        {
            try
            {
                object calls = typeof(UnityEventBase)
                    .GetField("m_PersistentCalls", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(button.onClick);
                object list = calls.GetType()
                    .GetField("m_Calls", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(calls);
                IList callList = list as IList;
                if (callList == null || persistentIndex < 0 || persistentIndex >= callList.Count) return int.MinValue;
                object call = callList[persistentIndex];
                object args = call.GetType()
                    .GetField("m_Arguments", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(call);
                object value = args != null
                    ? args.GetType().GetField("m_IntArgument", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(args)
                    : null;
                return value is int ? (int)value : int.MinValue;
            }
            catch { return int.MinValue; }
        }

        /// <summary>
        /// Removes bracketed or parenthesised parts with their surrounding spaces and rejects
        /// captions made only of punctuation. For example, "Paste (Ctrl+V)" becomes "Paste", while
        /// "&lt;&gt;" is rejected and returns null.
        /// </summary>
        private static string CleanCopyMenuCaption(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            // The lazy .*? stops at the first closing bracket, so "A (x) B (y)" becomes "A B"
            // rather than losing the middle word.
            string cleaned = Regex.Replace(text, "\\s*[\\(\\[].*?[\\)\\]]\\s*", " ").Trim();
            if (cleaned.Length == 0 || Regex.IsMatch(cleaned, "^[\\[\\]\\(\\)\\\\/|+\\-<>,.;:]+$")) return null;
            return cleaned;
        }

        /// <summary>
        /// Scans every private InputField field on the controller each frame and echoes the first
        /// one that is active and focused. It passes submitStandardField, so Enter on a field
        /// without a special apply method still ends editing. Returns true when one was found, so
        /// Update skips polling.
        /// </summary>
        private bool ObserveFocusedEditorInput()
        {
            try
            {
                FieldInfo[] fields = typeof(LevelEditorController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].FieldType != typeof(InputField)) continue;
                    InputField input = fields[i].GetValue(_controller) as InputField;
                    if (input == null || !input.gameObject.activeInHierarchy || !input.isFocused) continue;
                    ObserveNativeInput(input, FindInputLabel(input, fields[i].Name), true);
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Prefers the first non-empty rendered Text among active objects under the input's parent,
        /// excluding text inside the input itself. When none exists, a known controller field name
        /// maps to a localized label and any other name to a generic control label.
        /// </summary>
        private static string FindInputLabel(InputField input, string fieldName)
        {
            try
            {
                Transform parent = input != null ? input.transform.parent : null;
                if (parent != null)
                {
                    Text[] texts = parent.GetComponentsInChildren<Text>(false);
                    for (int i = 0; i < texts.Length; i++)
                    {
                        if (texts[i] == null || texts[i].transform.IsChildOf(input.transform)) continue;
                        string text = GameTextReader.GetRenderedText(texts[i].gameObject);
                        if (!string.IsNullOrEmpty(text)) return text;
                    }
                }
            }
            catch { }
            switch (fieldName)
            {
                case "settings_inp_tempo": return Loc.Get("editor_input_tempo");
                case "settings_inp_endpoint": return Loc.Get("editor_input_endpoint");
                case "settings_inp_meta_fullname": return Loc.Get("editor_input_fullname");
                case "settings_inp_meta_shortname": return Loc.Get("editor_input_shortname");
                case "settings_inp_meta_genre": return Loc.Get("editor_input_genre");
                case "settings_inp_meta_artist": return Loc.Get("editor_input_artist");
                case "settings_inp_meta_year": return Loc.Get("editor_input_year");
                case "settings_inp_meta_charter": return Loc.Get("editor_input_charter");
                case "settings_inp_meta_description": return Loc.Get("editor_input_description");
                case "settings_inp_meta_tracktag": return Loc.Get("editor_input_tracktag");
                case "settings_inp_audiooffset": return Loc.Get("editor_input_audio_offset");
                case "txt_package_path": return Loc.Get("editor_package_path");
                default: return Loc.Get("editor_ui_control");
            }
        }

        /// <summary>
        /// Echoes edits to a native InputField by comparing its text and caret with the previous
        /// frame. A new field is announced with label and value and seeded, and nothing else
        /// happens that frame. After that, navigation keys speak the line or character at the
        /// caret, deletions speak removed text, other changes speak added text, and Enter may apply
        /// the field.
        /// </summary>
        private void ObserveNativeInput(InputField input, string label, bool submitStandardField = false)
        {
            try
            {
                string value = input.text ?? string.Empty;
                // The caret is clamped into the text, so CurrentLine and CharacterAtCaret never
                // index past the end.
                int caret = Mathf.Clamp(input.caretPosition, 0, value.Length);
                if (_observedInput != input)
                {
                    _observedInput = input;
                    _observedInputText = value;
                    _observedInputCaret = caret;
                    _observedInputLabel = label;
                    ScreenReader.SayQueued(Loc.Get("editor_ui_input", string.IsNullOrEmpty(label) ? Loc.Get("editor_ui_control") : label,
                        string.IsNullOrEmpty(value) ? Loc.Get("editor_empty") : GameTextReader.StripRichText(value)));
                    return;
                }

                // Home and End name the position moved to, with Control meaning the document
                // rather than the line, then read the line at the caret read this frame.
                if (Input.GetKeyDown(KeyCode.Home))
                {
                    ScreenReader.SayQueued(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                        ? Loc.Get("input_start_of_document") : Loc.Get("input_start_of_line"));
                    ScreenReader.SayQueued(CurrentLine(value, caret));
                }
                else if (Input.GetKeyDown(KeyCode.End))
                {
                    ScreenReader.SayQueued(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                        ? Loc.Get("input_end_of_document") : Loc.Get("input_end_of_line"));
                    ScreenReader.SayQueued(CurrentLine(value, caret));
                }
                else if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.PageDown))
                {
                    ScreenReader.SayQueued(CurrentLine(value, caret));
                }
                else if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
                    ScreenReader.SayQueued(CurrentLine(value, caret));
                else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
                    ScreenReader.SayQueued(CharacterAtCaret(value, caret));
                else if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
                {
                    // Backspace and Delete speak the text that disappeared since the last frame;
                    // if the text has not changed yet, nothing is spoken.
                    string removed = Difference(_observedInputText ?? string.Empty, value, false);
                    if (!string.IsNullOrEmpty(removed)) ScreenReader.SayQueued(removed);
                }
                else if (value != _observedInputText)
                {
                    // Any other text change speaks the inserted text, such as a single typed
                    // character or a pasted run.
                    string added = Difference(_observedInputText ?? string.Empty, value, true);
                    if (!string.IsNullOrEmpty(added)) ScreenReader.SayQueued(added);
                }

                bool submit = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
                bool controlHeld = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                // Enter applies only for single-line fields or with Control held. Fields with a
                // controller apply method are applied and spoken by SubmitFocusedEditorInput;
                // other fields are finished only when submitStandardField is set.
                if (submit && (input.lineType == InputField.LineType.SingleLine || controlHeld))
                {
                    if (SubmitFocusedEditorInput(input, _observedInputLabel))
                    {
                        InputFieldFocus.Finish(input);
                        ResetObservedInput();
                        return;
                    }
                    if (submitStandardField)
                    {
                        InputFieldFocus.Finish(input);
                        ResetObservedInput();
                        return;
                    }
                }

                // The snapshot is stored only here at the end, so every comparison above is
                // against the previous frame.
                _observedInputText = value;
                _observedInputCaret = caret;
            }
            catch { }
        }

        /// <summary>
        /// Clears the echo state, so the next observed field is treated as new and announced in
        /// full.
        /// </summary>
        private void ResetObservedInput()
        {
            _observedInput = null;
            _observedInputText = null;
            _observedInputCaret = -1;
            _observedInputLabel = null;
        }

        /// <summary>
        /// Finds which controller field holds this exact InputField, then calls the matching
        /// controller apply method for tempo, endpoint, audio offset or note length. Other fields
        /// return false with no effect. After applying, it speaks the label with the field's text
        /// as read after the call.
        /// </summary>
        private bool SubmitFocusedEditorInput(InputField input, string label)
        {
            try
            {
                FieldInfo[] fields = typeof(LevelEditorController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
                string fieldName = null;
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].FieldType != typeof(InputField)) continue;
                    // Comparing by reference identifies the field even when several fields share
                    // text or labels.
                    if (ReferenceEquals(fields[i].GetValue(_controller), input)) { fieldName = fields[i].Name; break; }
                }
                switch (fieldName)
                {
                    case "settings_inp_tempo": _controller.adjustTempo(); break;
                    case "settings_inp_endpoint": _controller.adjustEndpointValManually(); break;
                    case "settings_inp_audiooffset": _controller.adjustAudioOffset(); break;
                    case "tooltip_length": _controller.changeNoteLength(); break;
                    default: return false;
                }
                string value = GameTextReader.StripRichText(input.text ?? string.Empty);
                ScreenReader.SayQueued(Loc.Get("editor_ui_input", string.IsNullOrEmpty(label) ? Loc.Get("editor_ui_control") : label,
                    string.IsNullOrEmpty(value) ? Loc.Get("editor_empty") : value));
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Echoes a popup's input only while it is active and focused. Otherwise it clears the
        /// observed state, so refocusing the field announces it again.
        /// </summary>
        private void ObservePopupInput(string fieldName)
        {
            try
            {
                FieldInfo field = typeof(LevelEditorController).GetField(fieldName,
                    BindingFlags.Instance | BindingFlags.NonPublic);
                InputField input = field != null ? field.GetValue(_controller) as InputField : null;
                if (input == null || !input.gameObject.activeInHierarchy || !input.isFocused)
                {
                    _observedInput = null;
                    _observedInputText = null;
                    _observedInputCaret = -1;
                    _observedInputLabel = null;
                    return;
                }
                ObserveNativeInput(input, FindInputLabel(input, fieldName));
            }
            catch { }
        }

        /// <summary>
        /// Returns the text between the newline before the caret and the next newline at or after
        /// it. For "ab\ncd" with caret 4, previous is 2 and next is -1, so start is 3, end is 5 and
        /// the result is "cd". An empty value gives the localized empty text.
        /// </summary>
        private static string CurrentLine(string value, int caret)
        {
            if (string.IsNullOrEmpty(value)) return Loc.Get("input_empty");
            caret = Mathf.Clamp(caret, 0, value.Length);
            // Searching from caret-1 finds a newline immediately left of the caret, so a caret at
            // the start of a line selects that line.
            int previous = caret > 0 ? value.LastIndexOf('\n', caret - 1) : -1;
            int next = value.IndexOf('\n', caret);
            int start = previous < 0 ? 0 : previous + 1;
            int end = next < 0 ? value.Length : next;
            return value.Substring(start, end - start);
        }

        /// <summary>
        /// Names the character to the right of the caret, or a start-of-line or end-of-line marker.
        /// With "ab", caret 1 gives "b", 0 gives start of line and 2 gives end of line. The start
        /// check comes first, so a caret just after a newline reports start of line.
        /// </summary>
        private static string CharacterAtCaret(string value, int caret)
        {
            if (string.IsNullOrEmpty(value)) return Loc.Get("input_empty");
            caret = Mathf.Clamp(caret, 0, value.Length);
            if (caret == 0 || (caret > 0 && value[caret - 1] == '\n')) return Loc.Get("input_start_of_line");
            if (caret >= value.Length || value[caret] == '\n' || value[caret] == '\r') return Loc.Get("input_end_of_line");
            return value[caret].ToString();
        }

        /// <summary>
        /// Strips the longest common prefix, then the longest common suffix of what remains, and
        /// returns the middle part of after (when added) or before (when removed). "abc" to "abXc"
        /// gives start 2 and end 1, so the added text is "X"; "abc" to "ac" with added false gives
        /// "b". Returns null when the middle is empty.
        /// </summary>
        private static string Difference(string before, string after, bool added)
        {
            int start = 0;
            int shortest = Mathf.Min(before.Length, after.Length);
            while (start < shortest && before[start] == after[start]) start++;
            int end = 0;
            int beforeRemaining = before.Length - start;
            int afterRemaining = after.Length - start;
            // The suffix scan is limited to the parts after the prefix, so a repeated letter is
            // not counted twice: "aa" to "aaa" gives start 2 and end 0, so the added text is "a".
            while (end < beforeRemaining && end < afterRemaining &&
                   before[before.Length - 1 - end] == after[after.Length - 1 - end]) end++;
            int length = (added ? after.Length : before.Length) - start - end;
            return length > 0 ? (added ? after : before).Substring(start, length) : null;
        }

        /// <summary>
        /// A modal counts as open when the full modal object is itself active, or when window 6 of
        /// modal_windows is active in the hierarchy even without it. Reports false until Update has
        /// cached _modalField.
        /// </summary>
        private bool ModalOpen()
        {
            try
            {
                if (_modalField != null && _controller != null)
                {
                    var modal = _modalField.GetValue(_controller) as GameObject;
                    if (modal != null && modal.activeSelf) return true;
                    if (_modalWindowsField == null)
                        _modalWindowsField = typeof(LevelEditorController).GetField(
                            "modal_windows", BindingFlags.Instance | BindingFlags.NonPublic);
                    var windows = _modalWindowsField != null ? _modalWindowsField.GetValue(_controller) as GameObject[] : null;
                    return windows != null && windows.Length > 6 &&
                        windows[6] != null && windows[6].activeInHierarchy;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Ignores input while a closing action is in progress or the window is not ready, then
        /// speaks the window's text and button labels once. Windows 1 and 4 are only announced, and
        /// window 5 gets control-by-control navigation. Others map Confirm and Cancel to controller
        /// actions through InvokeModalAction, and a successful call blocks further input until the
        /// modal closes.
        /// </summary>
        private void HandleModal()
        {
            if (_modalClosing) return;
            if (!ModalReadyForInput()) return;
            int activeWindow = GetActiveModalWindowIndex();
            if (!_modalAnnounced)
            {
                _modalAnnounced = true;
                string modalText = ReadModalText(activeWindow);
                if (!string.IsNullOrEmpty(modalText)) ScreenReader.SayQueued(modalText);
            }
            if (activeWindow == 1 || activeWindow == 4) return;
            if (activeWindow == 5)
                HandlePackageModal();
            else
            {
                // Serving any window other than 5 drops the package navigation state, so returning
                // to window 5 starts afresh.
                ResetPackageModalNavigation();
                if (InputHelper.Confirm)
                {
                    if (InvokeModalAction(activeWindow, true)) _modalClosing = true;
                }
                else if (InputHelper.Cancel)
                {
                    // Unlike the popup handlers, Cancel here does not consult EscapeGuard.
                    if (InvokeModalAction(activeWindow, false)) _modalClosing = true;
                }
            }
        }

        /// <summary>
        /// Drives window 5 as a list of its buttons and input fields in reading order. While the
        /// focused path field is being edited it takes every key. Otherwise navigation wraps
        /// around, Confirm starts editing a field or clicks a button, and Cancel closes the modal
        /// through the controller.
        /// </summary>
        private void HandlePackageModal()
        {
            try
            {
                GameObject window = GetModalWindow(5);
                if (window == null) return;
                RebuildPackageModalControls(window);

                // With nothing navigable, only Cancel works, and it closes the modal.
                if (_packageModalControls.Count == 0)
                {
                    if (InputHelper.Cancel && EscapeGuard.Consume()) { _controller.clickModalCancel(); _modalClosing = true; }
                    return;
                }

                InputField customPath = _packageModalFocused as InputField;
                // While the path field has focus, its edits are echoed and no navigation keys are
                // read.
                if (customPath != null && customPath.isFocused)
                {
                    ObserveNativeInput(customPath, FindInputLabel(customPath, "txt_package_path"));
                    // Enter or Cancel ends editing through InputFieldFocus.Finish and clears the
                    // echo state, so the field is announced again if editing restarts; the stored
                    // label is left as it was.
                    if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                    {
                        InputFieldFocus.Finish(customPath);
                        _observedInput = null;
                        _observedInputText = null;
                        _observedInputCaret = -1;
                    }
                    else if (InputHelper.Cancel && EscapeGuard.Consume())
                    {
                        InputFieldFocus.Finish(customPath);
                        _observedInput = null;
                        _observedInputText = null;
                        _observedInputCaret = -1;
                    }
                    return;
                }

                // The focused control is spoken once per announcement cycle; clicking a button
                // resets the flag, so the next frame speaks the focus again.
                if (!_packageModalAnnounced)
                {
                    _packageModalAnnounced = true;
                    AnnouncePackageModalControl();
                }

                if (InputHelper.NavDown || InputHelper.NavRight)
                {
                    // Uses the same modulo wrap-around as the other lists: moving past the last
                    // control returns to the first.
                    _packageModalIndex = (_packageModalIndex + 1) % _packageModalControls.Count;
                    _packageModalFocused = _packageModalControls[_packageModalIndex];
                    AnnouncePackageModalControl();
                }
                else if (InputHelper.NavUp || InputHelper.NavLeft)
                {
                    _packageModalIndex = (_packageModalIndex + _packageModalControls.Count - 1) % _packageModalControls.Count;
                    _packageModalFocused = _packageModalControls[_packageModalIndex];
                    AnnouncePackageModalControl();
                }
                else if (InputHelper.Confirm)
                {
                    InputField input = _packageModalFocused as InputField;
                    if (input != null)
                    {
                        // Confirm on an input field begins editing; clearing _observedInput makes
                        // the next frame's ObserveNativeInput announce it as newly focused.
                        input.Select();
                        input.ActivateInputField();
                        _observedInput = null;
                        return;
                    }
                    Button button = _packageModalFocused as Button;
                    if (button != null && button.interactable)
                    {
                        // The action is read before the click, and only the cancel action marks
                        // the modal as closing; change, revert and package clicks keep navigation
                        // running.
                        string action = PackageButtonAction(button);
                        button.onClick.Invoke();
                        if (action == "cancel") _modalClosing = true;
                        _packageModalAnnounced = false;
                    }
                }
                else if (InputHelper.Cancel && EscapeGuard.Consume())
                {
                    _controller.clickModalCancel();
                    _modalClosing = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the window at index from modal_windows, or null for a null array or an
        /// out-of-range index.
        /// </summary>
        private GameObject GetModalWindow(int index)
        {
            try
            {
                if (_modalWindowsField == null)
                    _modalWindowsField = typeof(LevelEditorController).GetField(
                        "modal_windows", BindingFlags.Instance | BindingFlags.NonPublic);
                var windows = _modalWindowsField != null ? _modalWindowsField.GetValue(_controller) as GameObject[] : null;
                return windows != null && index >= 0 && index < windows.Length ? windows[index] : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Collects only active, interactable InputFields and Buttons, sorts them, and restores
        /// focus by reference or clamps the old index.
        /// </summary>
        private void RebuildPackageModalControls(GameObject window)
        {
            Selectable focused = _packageModalFocused;
            _packageModalControls.Clear();
            Selectable[] selectables = window.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];
                if (selectable == null || !selectable.interactable || !selectable.gameObject.activeInHierarchy)
                    continue;
                if (!(selectable is InputField) && !(selectable is Button)) continue;
                _packageModalControls.Add(selectable);
            }
            // Sorts by world position: higher y first, then smaller x. A control at y 100 comes
            // before one at y 50, and two at the same y are ordered by x, 10 before 20.
            _packageModalControls.Sort((a, b) =>
            {
                int vertical = b.transform.position.y.CompareTo(a.transform.position.y);
                return vertical != 0 ? vertical : a.transform.position.x.CompareTo(b.transform.position.x);
            });
            int restored = focused != null ? _packageModalControls.IndexOf(focused) : -1;
            _packageModalIndex = restored >= 0 ? restored : Mathf.Clamp(_packageModalIndex, 0, Mathf.Max(0, _packageModalControls.Count - 1));
            _packageModalFocused = _packageModalControls.Count > 0 ? _packageModalControls[_packageModalIndex] : null;
        }

        /// <summary>
        /// Every input field is announced with the package-path label and its current text, or the
        /// empty marker. Buttons use their child text, then their tooltip, then a label from the
        /// method their click is wired to.
        /// </summary>
        private void AnnouncePackageModalControl()
        {
            if (_packageModalFocused == null) return;
            InputField input = _packageModalFocused as InputField;
            if (input != null)
            {
                string value = GameTextReader.StripRichText(input.text ?? string.Empty);
                ScreenReader.SayQueued(Loc.Get("editor_ui_input", Loc.Get("editor_package_path"),
                    string.IsNullOrEmpty(value) ? Loc.Get("editor_empty") : value));
                return;
            }
            Button button = _packageModalFocused as Button;
            string label = button != null ? GameTextReader.GetTextInChildren(button.gameObject) : null;
            if (string.IsNullOrEmpty(label) && button != null) label = ImageButtonReader.FindTooltipText(button);
            if (string.IsNullOrEmpty(label) && button != null) label = PackageButtonLabel(button);
            if (!string.IsNullOrEmpty(label)) ScreenReader.SayQueued(label);
        }

        /// <summary>
        /// Maps the first recognised persistent click method to a short action key, or returns null
        /// when none match or reading throws. HandlePackageModal uses the "cancel" key to mark the
        /// modal as closing.
        /// </summary>
        private static string PackageButtonAction(Button button)
        {
            try
            {
                for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
                {
                    string method = button.onClick.GetPersistentMethodName(i);
                    if (method == "clickChangePackagePath") return "change_path";
                    if (method == "clickRevertPackagePath") return "revert_path";
                    if (method == "clickModalConfirm") return "package";
                    if (method == "clickModalCancel") return "cancel";
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Turns the action key into a localized label, or null for an unknown action.
        /// </summary>
        private static string PackageButtonLabel(Button button)
        {
            string action = PackageButtonAction(button);
            switch (action)
            {
                case "change_path": return Loc.Get("editor_package_change_path");
                case "revert_path": return Loc.Get("editor_package_revert_path");
                case "package": return Loc.Get("editor_package_confirm");
                case "cancel": return Loc.Get("ui_cancel");
                default: return null;
            }
        }

        /// <summary>
        /// Also called from Reset and whenever HandleModal serves a window other than 5.
        /// </summary>
        private void ResetPackageModalNavigation()
        {
            _packageModalControls.Clear();
            _packageModalFocused = null;
            _packageModalIndex = 0;
            _packageModalAnnounced = false;
        }

        /// <summary>
        /// Window 6 wins when active, matching ModalOpen, which treats it as open on its own.
        /// Otherwise the lowest active index is returned, or -1 when none is active or the array is
        /// null.
        /// </summary>
        private int GetActiveModalWindowIndex()
        {
            try
            {
                if (_modalWindowsField == null)
                    _modalWindowsField = typeof(LevelEditorController).GetField(
                        "modal_windows", BindingFlags.Instance | BindingFlags.NonPublic);
                var windows = _modalWindowsField != null ? _modalWindowsField.GetValue(_controller) as GameObject[] : null;
                if (windows == null) return -1;
                if (windows.Length > 6 && windows[6] != null && windows[6].activeInHierarchy)
                    return 6;
                for (int i = 0; i < windows.Length; i++)
                {
                    if (windows[i] != null && windows[i].activeInHierarchy) return i;
                }
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// Maps a window index to controller calls. Windows 2, 3, 5 and 9 confirm or cancel, while
        /// 0, 6, 7, 8 and 10 run one action whichever key was pressed. Any other index, or an
        /// exception, returns false, so HandleModal keeps accepting input.
        /// </summary>
        private bool InvokeModalAction(int window, bool confirm)
        {
            try
            {
                switch (window)
                {
                    // Window 0 always passes true to clickHideModalIntro, on Confirm and on Cancel
                    // alike.
                    case 0: _controller.clickHideModalIntro(true); return true;
                    case 2: case 5: case 9: if (confirm) _controller.clickModalConfirm(); else _controller.clickModalCancel(); return true;
                    case 3: if (confirm) _controller.clickModalConfirm(); else _controller.clickModalCancel(); return true;
                    case 6: _controller.clickConfirmOutsideParent(); return true;
                    case 7: case 8: case 10: _controller.clickGenericOKInModal(); return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Waits for the modal to finish appearing. The canvas group must be almost fully opaque,
        /// except for window 6, and windows other than 1, 4 and 6 must be scaled to at least 0.95
        /// on both axes. A null canvas group skips the opacity test.
        /// </summary>
        private bool ModalReadyForInput()
        {
            try
            {
                int activeWindow = GetActiveModalWindowIndex();
                if (activeWindow < 0) return false;
                if (_modalCanvasField == null)
                    _modalCanvasField = typeof(LevelEditorController).GetField(
                        "modal_canvasgroup", BindingFlags.Instance | BindingFlags.NonPublic);
                CanvasGroup group = _modalCanvasField != null ?
                    _modalCanvasField.GetValue(_controller) as CanvasGroup : null;
                if (activeWindow != 6 && group != null && group.alpha < 0.99f) return false;

                if (_modalWindowsField == null)
                    _modalWindowsField = typeof(LevelEditorController).GetField(
                        "modal_windows", BindingFlags.Instance | BindingFlags.NonPublic);
                GameObject[] windows = _modalWindowsField != null ?
                    _modalWindowsField.GetValue(_controller) as GameObject[] : null;
                if (windows == null || activeWindow >= windows.Length || windows[activeWindow] == null)
                    return false;
                if (activeWindow == 1 || activeWindow == 4 || activeWindow == 6) return true;
                Vector3 scale = windows[activeWindow].transform.localScale;
                return scale.x >= 0.95f && scale.y >= 0.95f;
            }
            catch { return false; }
        }

        /// <summary>
        /// Joins the window's non-button text and each distinct label of its active, interactable
        /// buttons with ". ". Text "Delete note?" with buttons "Yes" and "No" gives "Delete note?.
        /// Yes. No". Returns an empty string when nothing is found.
        /// </summary>
        private string ReadModalText(int activeWindow)
        {
            try
            {
                if (_modalWindowsField == null)
                    _modalWindowsField = typeof(LevelEditorController).GetField(
                        "modal_windows", BindingFlags.Instance | BindingFlags.NonPublic);
                GameObject[] windows = _modalWindowsField != null ?
                    _modalWindowsField.GetValue(_controller) as GameObject[] : null;
                if (windows != null && activeWindow >= 0 && activeWindow < windows.Length &&
                    windows[activeWindow] != null)
                {
                    string text = GameTextReader.GetVisibleNonButtonText(windows[activeWindow]) ?? "";
                    Button[] buttons = windows[activeWindow].GetComponentsInChildren<Button>(true);
                    List<string> actions = new List<string>();
                    if (!string.IsNullOrEmpty(text)) actions.Add(text);
                    for (int i = 0; i < buttons.Length; i++)
                    {
                        Button button = buttons[i];
                        if (button == null || !button.gameObject.activeInHierarchy || !button.interactable)
                            continue;
                        string label = GameTextReader.GetTextInChildren(button.gameObject);
                        if (string.IsNullOrEmpty(label)) label = ImageButtonReader.FindTooltipText(button);
                        if (string.IsNullOrEmpty(label)) label = ImageButtonReader.Describe(button);
                        // Duplicate labels are dropped, including a button label equal to the body
                        // text.
                        if (!string.IsNullOrEmpty(label) && !actions.Contains(label)) actions.Add(label);
                    }
                    return actions.Count > 0 ? string.Join(". ", actions.ToArray()) : "";
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Returns true whenever a native text box, file browser, workshop uploader, modal, popup
        /// or the copy menu is currently in the foreground of the editor.
        /// </summary>
        private bool HasNativeForegroundEditorInput()
        {
            // Besides the layer checks, every private InputField on the controller is scanned for
            // focus, as in ObserveFocusedEditorInput, but nothing is echoed. An exception counts
            // as no foreground input.
            try
            {
                if (_fileBrowserHandler.IsOpen || _workshopUploaderHandler.IsOpen || ModalOpen() || LyricPopupOpen() || BgeventPopupOpen() || CopyMenuOpen())
                    return true;
                FieldInfo[] fields = typeof(LevelEditorController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i].FieldType != typeof(InputField)) continue;
                    InputField input = fields[i].GetValue(_controller) as InputField;
                    if (input != null && input.gameObject.activeInHierarchy && input.isFocused) return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Handles editor input for the copy menu, UI navigation, piano recording and
        /// additional shortcuts. Returns true when the editor's own input handling
        /// should be skipped.
        /// </summary>
        public static bool ShouldSuppressNativeEditorInput(LevelEditorController controller)
        {
            LevelEditorHandler handler = _activeHandler;
            // Acts only for the registered handler of this same controller; for any other
            // controller it returns false.
            if (handler == null || handler._controller != controller) return false;
            // The copy menu is checked first and driven here; Update only stops polling while it
            // is open.
            if (handler.CopyMenuOpen())
            {
                handler._uiNavigator.Reset();
                handler.HandleCopyMenu();
                return true;
            }
            // The background-event popup is handled in Update, so here it only causes a true
            // result.
            if (handler.BgeventPopupOpen()) return true;
            if (handler._uiNavigator.IsActive)
            {
                // F7, F8 and Ctrl+S keep their shortcuts in browse mode; every other key browses.
                if ((Input.GetKeyDown(KeyCode.F7) || Input.GetKeyDown(KeyCode.F8) || Input.GetKeyDown(KeyCode.S))
                    && handler._uiNavigator.TryHandleAdditionalShortcut(controller))
                    return true;
                // Any key not taken as a shortcut goes to the navigator, and the result is true
                // for every frame while browse mode is active.
                handler._uiNavigator.HandleInput(controller);
                return true;
            }
            if (handler._pianoRecorder.IsActive)
            {
                handler._pianoRecorder.HandleInput(controller);
                return true;
            }
            // Text boxes, modals and the other popups are handled by Update or their own handlers;
            // here they only cause a true result.
            if (handler.HasNativeForegroundEditorInput()) return true;
            // The performance handler can claim the frame. Otherwise the additional shortcuts get
            // the last chance, and their result decides suppression.
            if (EditorPerformanceHandler.ProcessNativeInput(controller, handler._performanceHandler))
                return true;
            return handler._uiNavigator.TryHandleAdditionalShortcut(controller);
        }

        /// <summary>
        /// Speaks what the editor's own key handling is about to do for Tab, Space, W and G, at
        /// most one per frame in that order, and stays silent while Alt is held. Space is described
        /// from stateBeforeInput, so pressing it during playback says pause even if the state has
        /// already changed.
        /// </summary>
        internal static void AnnounceNativeEditorShortcut(LevelEditorController controller,
            LevelEditorController.editorstates stateBeforeInput)
        {
            if (controller == null || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) return;
            if (Input.GetKeyDown(KeyCode.Tab))
                ScreenReader.SayQueued(Loc.Get("editor_ui_toggle_tooltip"));
            else if (Input.GetKeyDown(KeyCode.Space))
                ScreenReader.SayQueued(stateBeforeInput == LevelEditorController.editorstates.playing
                    ? Loc.Get("editor_ui_pause_audio") : Loc.Get("editor_ui_play_audio"));
            else if (Input.GetKeyDown(KeyCode.W))
                ScreenReader.SayQueued(Loc.Get("editor_action_show_waveform"));
            else if (Input.GetKeyDown(KeyCode.G))
                ScreenReader.SayQueued(Loc.Get("editor_setting_showgrid"));
        }

        /// <summary>
        /// Mouse suppression is decided entirely by EditorPerformanceHandler, independently of any
        /// registered instance.
        /// </summary>
        internal static bool ShouldSuppressEditorMouseInput(LevelEditorController controller)
        {
            return EditorPerformanceHandler.ShouldSuppressMouseInput(controller);
        }

        /// <summary>
        /// Does nothing until a handler has registered itself in Update.
        /// </summary>
        internal static void ActivatePianoRecorder(LevelEditorController controller)
        {
            if (_activeHandler != null) _activeHandler._pianoRecorder.Activate(controller);
        }

        /// <summary>
        /// Restores the sentinels (-1, NaN, null) so most polls store their first values silently
        /// once the controller is found again. It also clears every cached FieldInfo so lookups are
        /// repeated, and re-enables the opening announcement. The child handlers are reset too.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _modalAnnounced = false;
            _controller = null;
            _modalField = null;
            _modalCanvasField = null;
            _modalWindowsField = null;
            _modalClosing = false;
            ResetPackageModalNavigation();
            _lastNoteCount = -1;
            _lastSelectedNote = -1;
            _lastNotePitch = 0f;
            _lastNoteStartPitch = 0f;
            _lastNoteTime = 0f;
            _lastNoteLength = 0f;
            _lastBeat = -1f;
            _beatTimer = 0f;
            _beatDirty = false;
            _tempo = 60f;
            _lastEditorState = -1;
            _lastTimeInterval = -1f;
            _lastLyricCount = -1;
            _lastBgeventCount = -1;
            _lastImprovzoneCount = -1;
            _lyricPopupField = null;
            _bgeventPopupField = null;
            _bgeventVideoWarningField = null;
            _bgeventVideoWarningWasVisible = false;
            _lyricPopupAnnounced = false;
            _bgeventPopupAnnounced = false;
            _autotootField = null;
            _lastAutoToot = -1;
            _zoomSliderField = null;
            _lastZoom = -1f;
            _lastSelectedLyric = -1;
            _lastSelectedBgevent = -1;
            _lastSelectedImprovzone = -1;
            _lastLyricPosition = 0f;
            _lastLyricText = null;
            _lastBgeventPosition = 0f;
            _lastBgeventType = null;
            _lastImprovzonePosition = 0f;
            _lastImprovzoneLength = 0f;
            _errorPopupField = null;
            _errorTextField = null;
            _undoPopupField = null;
            _undoTextField = null;
            _errorPopupWasVisible = false;
            _undoPopupWasVisible = false;
            _lastErrorText = null;
            _lastUndoText = null;
            _maxScoreSrankField = null;
            _maxScoreAbsoluteField = null;
            _lastMaxScoreSrank = null;
            _lastMaxScoreAbsolute = null;
            _maximumScoreObserved = false;
            _observedInput = null;
            _observedInputText = null;
            _observedInputCaret = -1;
            _observedInputLabel = null;
            _bgImagePathTextField = null;
            _bgVideoPathTextField = null;
            _bgImageDimSliderField = null;
            _bgVideoDimSliderField = null;
            _lastBgImagePath = null;
            _lastBgVideoPath = null;
            _lastBgImageDim = float.NaN;
            _lastBgVideoDim = float.NaN;
            _copyMenuField = null;
            _copyMenuButtons.Clear();
            _copyMenuFocusedButton = null;
            _copyMenuIndex = 0;
            _copyMenuAnnounced = false;
            _jukeboxFilenameField = null;
            _jukeboxLoadedTextField = null;
            _jukeboxSpeedTextField = null;
            _jukeboxVolumeTextField = null;
            _lastJukeboxFilename = null;
            _lastJukeboxLoadedText = null;
            _lastJukeboxSpeed = null;
            _lastJukeboxVolume = null;
            _jukeboxObserved = false;
            _fileBrowserHandler.Reset();
            _uiNavigator.Reset();
            _pianoRecorder.Reset();
            _performanceHandler.Reset();
            // Unregisters only while this instance is still the active one, so it cannot remove
            // another handler that registered later.
            if (_activeHandler == this) _activeHandler = null;
        }
    }
}
