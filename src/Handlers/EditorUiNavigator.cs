/*
 * Drives a keyboard menu over the level editor whose every change of focus or value is spoken
 * through ScreenReader.SayQueued with text from Loc. HandleInput runs once per frame while the
 * mode is active and passes the frame to the first sub-mode that applies: pending panel focus, a
 * text prompt, the Space playback shortcut, chain-delete confirmation, event chains, the timeline
 * list, track information, panel controls, and finally the two-level group and command menu. Each
 * sub-mode is a set of private flags and focus indices that are set on entry and cleared on
 * Cancel, and Reset clears them all. Non-public editor members are reached through reflection, and
 * many of the FieldInfo and MethodInfo handles are cached in fields on first use.
 * TryHandleAdditionalShortcut is a separate entry point for hotkeys and does not check whether the
 * menu is active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers {
    /// <summary>
    /// Keyboard reachable contextual actions commonly used by the editor.
    /// </summary>
    internal sealed class EditorUiNavigator {
        /// <summary>
        /// True while this class consumes keys. Commands that hand control to a native dialog, an
        /// input field or another mode clear it first, so later keys reach the game instead of the
        /// menu.
        /// </summary>
        private bool _active;
        /// <summary>
        /// Root means the list of groups is being browsed; any other value means the commands of
        /// that group are listed.
        /// </summary>
        private BrowseGroup _group;
        /// <summary>
        /// Index into the list from BuildGroups. That list changes size when a selection appears or
        /// disappears, so the index is clamped again before each use.
        /// </summary>
        private int _groupFocus;
        /// <summary>
        /// Index into the list from BuildCommands. In the Panels group it also serves as the panel
        /// tab index, because that group holds one entry per tab.
        /// </summary>
        private int _focus;
        /// <summary>
        /// Reflection handles, null until the first lookup and cleared by Reset.
        /// </summary>
        private FieldInfo _volumeSliderField;
        private FieldInfo _volumeTextField;
        private FieldInfo _editorTabsField;
        private FieldInfo _editorPanelsField;
        /// <summary>
        /// Index into the compacted list from GetPanelTabs, not into the editor's own tab array.
        /// </summary>
        private int _panelFocus;
        /// <summary>
        /// The panel-control flags work as a small state machine. The pending flags mean a panel
        /// was opened but its controls were not yet found. The browsing flag means the controls
        /// list owns input.
        /// </summary>
        private bool _browsingPanelControls;
        private int _panelControlFocus;
        private string _pendingPanelControlField;
        private bool _pendingPanelControls;
        /// <summary>
        /// Timeline state. Entering the timeline sets both _browsingTimeline and _unifiedTimeline,
        /// so _timelineIndex then indexes _unifiedEntries.
        /// </summary>
        private bool _browsingTimeline;
        private bool _browsingTrackInfo;
        private int _trackInfoFocus;
        private int _timelineKind;
        private int _timelineIndex;
        private bool _unifiedTimeline;
        /// <summary>
        /// Event chain state. _chainIndex -1 is the extra "save a new chain" slot placed before the
        /// stored names.
        /// </summary>
        private bool _browsingChains;
        private bool _browsingChainActions;
        private bool _confirmChainDelete;
        private int _chainIndex;
        private int _chainActionIndex;
        private string _selectedChainName;
        /// <summary>
        /// The active text prompt, if any, and the characters typed so far. A prompt other than
        /// None takes every key until Enter or Cancel.
        /// </summary>
        private PromptKind _promptKind;
        private string _promptBuffer;
        /// <summary>
        /// Cached handles for non-public LevelEditorController methods and fields. Each is resolved
        /// lazily and stays null when the member is not found, so the action that needs it does
        /// nothing.
        /// </summary>
        private MethodInfo _createLyricAtBeat;
        private MethodInfo _createBackgroundEventAtBeat;
        private MethodInfo _createImprovZoneAtBeat;
        private MethodInfo _changeSelectedNoteTime;
        private MethodInfo _changeSelectedNotePitch;
        private MethodInfo _deleteSelectedNote;
        private FieldInfo _tooltipLengthField;
        private FieldInfo _tooltipField;
        private MethodInfo _syncBackgroundVideo;

        public bool IsActive { get { return _active; } }

        /// <summary>
        /// Returns every flag and index to its starting value, empties the timeline and chain-name
        /// lists, and drops the cached reflection handles so they are looked up again on next use.
        /// _chainIndex goes to -1, the save slot, rather than 0.
        /// </summary>
        public void Reset() {
            _active = false;
            _group = BrowseGroup.Root;
            _groupFocus = 0;
            _focus = 0;
            _volumeSliderField = null;
            _volumeTextField = null;
            _editorTabsField = null;
            _editorPanelsField = null;
            _panelFocus = 0;
            _browsingPanelControls = false;
            _panelControlFocus = 0;
            _pendingPanelControlField = null;
            _pendingPanelControls = false;
            _browsingTimeline = false;
            _browsingTrackInfo = false;
            _trackInfoFocus = 0;
            _timelineKind = 0;
            _timelineIndex = 0;
            _unifiedTimeline = false;
            _unifiedEntries.Clear();
            _browsingChains = false;
            _browsingChainActions = false;
            _confirmChainDelete = false;
            _chainIndex = -1;
            _chainActionIndex = 0;
            _selectedChainName = null;
            _promptKind = PromptKind.None;
            _promptBuffer = string.Empty;
            _chainNames.Clear();
            _createLyricAtBeat = null;
            _createBackgroundEventAtBeat = null;
            _createImprovZoneAtBeat = null;
            _changeSelectedNoteTime = null;
            _changeSelectedNotePitch = null;
            _deleteSelectedNote = null;
            _tooltipLengthField = null;
            _tooltipField = null;
            _syncBackgroundVideo = null;
        }

        /// <summary>
        /// Enters the menu only from the NORMAL editor state and only when not already active. It
        /// starts at the group list but keeps the old _groupFocus (clamped), so reopening lands on
        /// the group used last. With a non-null controller BuildGroups returns at least two groups,
        /// so the clamp bound is valid.
        /// </summary>
        public void Activate(LevelEditorController controller) {
            if (_active || controller == null
                || controller.current_editor_state != LevelEditorController.editorstates.NORMAL) {
                return;
            }
            _active = true;
            _group = BrowseGroup.Root;
            _groupFocus = Mathf.Clamp(_groupFocus, 0, BuildGroups(controller).Count - 1);
            ScreenReader.SayQueued(Loc.Get("editor_ui_mode_on"));
            AnnounceCurrent(controller);
        }

        public void HandleInput(LevelEditorController controller) {
            if (controller == null) return;
            if (!_active) return;
            // Only NORMAL and STATS keep the menu alive. Any other editor state switches it off
            // without speech and drops both panel flags, so panel browsing does not resume when
            // the menu is opened again.
            if (controller.current_editor_state != LevelEditorController.editorstates.NORMAL
                && controller.current_editor_state != LevelEditorController.editorstates.STATS) {
                _active = false; _browsingPanelControls = false; _pendingPanelControls = false; return;
            }
            // In STATS, Cancel also stops playback if it is running, using the same jukebox
            // control 0 that the Space shortcut uses to toggle playback. Then it leaves the mode.
            // Every Cancel branch in this class calls EscapeGuard.Consume after acting on the key.
            if (controller.current_editor_state == LevelEditorController.editorstates.STATS && InputHelper.Cancel) {
                if (controller.jukebox_script != null && controller.jukebox_script.playing) {
                    controller.jukebox_script.clickJukeboxControl(0);
                }
                _active = false; EscapeGuard.Consume(); ScreenReader.SayQueued(Loc.Get("editor_ui_mode_off"));
                return;
            }
            // Pending panel focus is checked first, because a panel opened in an earlier frame may
            // only show its controls now. Each check returns only when it succeeded, so until then
            // the frame falls through to normal handling.
            if (!string.IsNullOrEmpty(_pendingPanelControlField) && TryResolvePendingPanelControl(controller)) return;
            if (_pendingPanelControls && TryEnterPendingPanelControls(controller)) return;
            // An open prompt is checked before the other sub-modes so that typed characters and
            // arrows edit the text instead of moving focus.
            if (_promptKind != PromptKind.None) { HandlePrompt(controller); return; }
            // Space toggles playback from every sub-mode below the prompt. When the jukebox is
            // loading or missing, the shortcut returns false and the frame continues.
            if (Input.GetKeyDown(KeyCode.Space) && HandleNativePlaybackShortcut(controller)) return;
            // The confirmation and the browsing flags are checked from most nested to least
            // nested, so an inner list keeps input until its own Cancel clears its flag.
            if (_confirmChainDelete) { HandleChainDeleteConfirmation(controller); return; }
            if (_browsingChains) { HandleEventChains(controller); return; }
            if (_browsingTimeline) { HandleTimelineObjects(controller); return; }
            if (_browsingTrackInfo) { HandleTrackInfo(controller); return; }
            if (_browsingPanelControls) { HandlePanelControls(controller); return; }
            // At Root, Up and Down cycle through the groups, Confirm opens one, and Cancel leaves
            // the mode.
            if (_group == BrowseGroup.Root) {
                List<BrowseGroup> groups = BuildGroups(controller);
                // BuildGroups is empty only for a null controller, which was already rejected
                // above, so this branch acts as a guard.
                if (groups.Count == 0) { _active = false; return; }
                _groupFocus = Mathf.Clamp(_groupFocus, 0, groups.Count - 1);
                if (InputHelper.Cancel) {
                    _active = false;
                    EscapeGuard.Consume();
                    ScreenReader.SayQueued(Loc.Get("editor_ui_mode_off"));
                }
                else if (InputHelper.NavUp) {
                    // Adding the count before the modulo keeps the result non-negative. With 10
                    // groups and focus 0, Up gives (0 - 1 + 10) % 10 = 9, the last group.
                    _groupFocus = (_groupFocus - 1 + groups.Count) % groups.Count;
                    AnnounceCurrent(controller);
                }
                else if (InputHelper.NavDown) {
                    _groupFocus = (_groupFocus + 1) % groups.Count;
                    AnnounceCurrent(controller);
                }
                else if (InputHelper.Confirm) {
                    // Opening a group whose command list is empty, such as Panels with no tabs,
                    // drops straight back to Root. The following announcement then repeats the
                    // group name instead of saying nothing.
                    _group = groups[_groupFocus]; _focus = 0;
                    if (BuildCommands(controller).Count == 0) _group = BrowseGroup.Root;
                    AnnounceCurrent(controller);
                }
                return;
            }
            // Commands are rebuilt every frame from live editor state. If the list empties, for
            // example when the selection is cleared while inside SelectedObject, the menu returns
            // to the group list and announces it.
            List<Command> commands = BuildCommands(controller);
            if (commands.Count == 0) { _group = BrowseGroup.Root; _groupFocus = Mathf.Clamp(_groupFocus, 0, BuildGroups(controller).Count - 1); AnnounceCurrent(controller); return; }
            // The list may be shorter than in the last frame, so focus is clamped before indexing.
            _focus = Mathf.Clamp(_focus, 0, commands.Count - 1);
            // Cancel inside a group goes back to the group list. The group focus is clamped again
            // because the set of groups may have changed since the group was opened.
            if (InputHelper.Cancel) { _group = BrowseGroup.Root; _groupFocus = Mathf.Clamp(_groupFocus, 0, BuildGroups(controller).Count - 1); EscapeGuard.Consume(); AnnounceCurrent(controller); return; }
            if (InputHelper.NavUp) { _focus = (_focus - 1 + commands.Count) % commands.Count; AnnounceCurrent(controller); return; }
            if (InputHelper.NavDown) { _focus = (_focus + 1) % commands.Count; AnnounceCurrent(controller); return; }
            Command current = commands[_focus];
            // Left and Right only act on commands that AdjustCurrent supports. It returns false
            // when nothing changed, so nothing is announced and the frame falls through to the
            // Confirm check.
            if ((InputHelper.NavLeft || InputHelper.NavRight) && AdjustCurrent(controller, current, InputHelper.NavRight ? 1 : -1)) {
                AnnounceCurrent(controller);
                return;
            }
            if (InputHelper.Confirm) ActivateCurrent(controller, current);
        }

        /// <summary>
        /// Reads the playing flag before clicking, so the announcement names what the click did:
        /// audio that was playing is reported as paused. Any exception returns false and the Space
        /// key is left to other handling.
        /// </summary>
        private static bool HandleNativePlaybackShortcut(LevelEditorController controller) {
            try {
                if (controller == null || controller.jukebox_script == null || controller.jukebox_script.doing_load_animation) return false;
                bool wasPlaying = controller.jukebox_script.playing;
                controller.jukebox_script.clickJukeboxControl(0);
                ScreenReader.SayQueued(Loc.Get(wasPlaying ? "editor_ui_pause_audio" : "editor_ui_play_audio"));
                return true;
            } catch { return false; }
        }

        /// <summary>
        /// Handles global editor hotkeys whether or not the menu is active, and returns true only
        /// when it used the key. Only the NORMAL editor state is served. Function keys are tested
        /// first, then Control combinations and unmodified arrows, and the Alt-only keys last.
        /// </summary>
        internal bool TryHandleAdditionalShortcut(LevelEditorController controller) {
            try {
                if (controller == null || controller.current_editor_state != LevelEditorController.editorstates.NORMAL) return false;
                bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
                if (Input.GetKeyDown(KeyCode.F7)) {
                    float selectedBeat;
                    // F7 returns false when no selected object has a readable beat, so the key is
                    // not consumed.
                    if (!TryGetSelectedObjectBeat(controller, out selectedBeat)) return false;
                    MovePlayheadToSelectedObject(controller);
                    return true;
                }
                // F8 switches this menu off before handing over to the piano recorder, so the two
                // do not both read input.
                if (Input.GetKeyDown(KeyCode.F8)) { _active = false; LevelEditorHandler.ActivatePianoRecorder(controller); return true; }
                if (Input.GetKeyDown(KeyCode.F9)) {
                    // F9 needs loaded audio that is not loading. It seeks the audio to the
                    // playhead and starts playback only when stopped, so pressing it during
                    // playback restarts from the playhead without pausing.
                    if (controller.jukebox_script == null || controller.jukebox_script.doing_load_animation || !controller.jukebox_script.audio_loaded) return false;
                    controller.jukebox_script.setAudioSourceTime(controller.current_beat);
                    if (!controller.jukebox_script.playing) controller.jukebox_script.clickJukeboxControl(0);
                    ScreenReader.SayQueued(Loc.Get("editor_piano_preview")); return true;
                }
                // The Apple keys count as Control, so Command plus a letter works the same as
                // Control plus that letter.
                bool control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftApple) || Input.GetKey(KeyCode.RightApple);
                bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                if (control && Input.GetKeyDown(KeyCode.S)) { if (shift) controller.clickSaveLevelAs(1); else controller.clickSaveLevel(1); return true; }
                if (control && Input.GetKeyDown(KeyCode.O)) { controller.clickLoad(); return true; }
                if (control && shift && Input.GetKeyDown(KeyCode.N)) { controller.clickNewTrack(); return true; }
                if (control && shift && Input.GetKeyDown(KeyCode.P)) { controller.clickPackageLevel(); return true; }
                if (control && Input.GetKeyDown(KeyCode.Return)) { controller.clickQuitAndPlay(); return true; }
                // Unmodified Up or Down changes the end pitch of a selected note, or else the
                // length of a selected improv zone. The note wins when both are selected. A pitch
                // change blocked by its clamp returns false so the arrow stays unconsumed. With
                // neither selected the arrows fall through and reach the Alt check below.
                if (!control && !shift && !alt && (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))) {
                    int endPitchDirection = Input.GetKeyDown(KeyCode.UpArrow) ? 1 : -1;
                    if (controller.currently_selected_note_index >= 0) return ChangeSelectedNoteEndPitch(controller, endPitchDirection);
                    if (controller.currently_selected_improvzone_index >= 0) { ChangeSelectedImprovLength(controller, endPitchDirection); return true; }
                }
                // Everything below requires Alt.
                if (!alt) return false;
                // Alt+H is ignored unless the high score button is shown, which is the same test
                // the menu uses to list it.
                if (Input.GetKeyDown(KeyCode.H)) { if (!IsHighScoreButtonAvailable(controller)) return false; controller.clickCalculateHighScore(); return true; }
                if (Input.GetKeyDown(KeyCode.W)) { controller.clickShowWaveForm(); return true; }
                if (shift && Input.GetKeyDown(KeyCode.Z)) { controller.clickToggleZoomBtn(); return true; }
                if (Input.GetKeyDown(KeyCode.M)) { controller.clickTrombMuteButton(); return true; }
                // Alt+Left or Alt+Right moves the selected lyric, background event or improv zone
                // by one grid step, checked in that order. With none selected the key is not
                // consumed.
                if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow)) {
                    int dragDirection = Input.GetKeyDown(KeyCode.RightArrow) ? 1 : -1;
                    if (controller.currently_selected_lyric_index >= 0) MoveSelectedSecondaryObject(controller, LEHorizontalDragHandler.draggableType.LYRIC, dragDirection);
                    else if (controller.currently_selected_bgevent_index >= 0) MoveSelectedSecondaryObject(controller, LEHorizontalDragHandler.draggableType.BGEVENT, dragDirection);
                    else if (controller.currently_selected_improvzone_index >= 0) MoveSelectedSecondaryObject(controller, LEHorizontalDragHandler.draggableType.IMPROVZONE, dragDirection);
                    else return false;
                    return true;
                }
                // Alt+Up or Alt+Down does the same as the unmodified arrows, except that it
                // reports the key as used even when the pitch was already at its limit.
                if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow)) {
                    int pitchDirection = Input.GetKeyDown(KeyCode.UpArrow) ? 1 : -1;
                    if (controller.currently_selected_note_index >= 0) ChangeSelectedNoteEndPitch(controller, pitchDirection);
                    else if (controller.currently_selected_improvzone_index >= 0) ChangeSelectedImprovLength(controller, pitchDirection);
                    else return false;
                    return true;
                }
                // Home and End move the playhead to beat 0 or to the level end point and speak the
                // new position.
                if (Input.GetKeyDown(KeyCode.Home)) { MovePlayheadToBeat(controller, 0f, true); return true; }
                if (Input.GetKeyDown(KeyCode.End)) { MovePlayheadToBeat(controller, controller.lvl_endpoint, true); return true; }
            } catch { }
            return false;
        }

        /// <summary>
        /// Builds the groups in menu order from live state. In STATS only Playback and ExitHelp are
        /// offered. SelectedObject is included only while something is selected, which shifts later
        /// groups. With a selection Selection is at index 6, without one it is at 5, so an
        /// unchanged _groupFocus can point at a different group after the selection changes.
        /// </summary>
        private List<BrowseGroup> BuildGroups(LevelEditorController controller) {
            var result = new List<BrowseGroup>(); if (controller == null) return result;
            result.Add(BrowseGroup.Playback);
            if (controller.current_editor_state == LevelEditorController.editorstates.STATS) { result.Add(BrowseGroup.ExitHelp); return result; }
            result.Add(BrowseGroup.Project);
            result.Add(BrowseGroup.Panels);
            result.Add(BrowseGroup.Timeline);
            result.Add(BrowseGroup.Create);
            if (HasSelectedObject(controller)) result.Add(BrowseGroup.SelectedObject);
            result.Add(BrowseGroup.Selection);
            result.Add(BrowseGroup.Information);
            result.Add(BrowseGroup.PianoRecorder);
            result.Add(BrowseGroup.ExitHelp);
            return result;
        }

        /// <summary>
        /// Maps a group to its spoken name. Root is never in the list from BuildGroups, so the null
        /// default is not reached through AnnounceCurrent.
        /// </summary>
        private string DescribeGroup(BrowseGroup group) {
            switch (group) {
                case BrowseGroup.Playback: return Loc.Get("editor_ui_group_playback");
                case BrowseGroup.Project: return Loc.Get("editor_ui_group_project");
                case BrowseGroup.Panels: return Loc.Get("editor_ui_group_panels");
                case BrowseGroup.Timeline: return Loc.Get("editor_ui_group_timeline");
                case BrowseGroup.Create: return Loc.Get("editor_ui_group_create");
                case BrowseGroup.SelectedObject: return Loc.Get("editor_ui_group_selected");
                case BrowseGroup.Selection: return Loc.Get("editor_ui_group_selection");
                case BrowseGroup.Information: return Loc.Get("editor_ui_group_information");
                case BrowseGroup.PianoRecorder: return Loc.Get("editor_ui_group_piano");
                case BrowseGroup.ExitHelp: return Loc.Get("editor_ui_group_exit");
                default: return null;
            }
        }

        /// <summary>
        /// Lists the commands of the open group in focus order, built from live editor state on
        /// every call, so _focus always refers to this frame's list. An empty result makes
        /// HandleInput return to the group list.
        /// </summary>
        private List<Command> BuildCommands(LevelEditorController controller) {
            if (_group == BrowseGroup.Root) return new List<Command>();
            List<Command> result = new List<Command>();
            switch (_group) {
                case BrowseGroup.Playback:
                    result.AddRange(new[] {
                        Command.PlayPause, Command.Rewind, Command.FastForward, Command.LoadAudio,
                        Command.ToggleSpeed, Command.ToggleMute, Command.BackingVolume, Command.ToggleAutoToot,
                        Command.ToggleTromboneMute, Command.ToggleTooltip
                    });
                    // The creation commands are also offered under Playback, but not in STATS.
                    if (controller.current_editor_state != LevelEditorController.editorstates.STATS) {
                        result.AddRange(new[] {
                            Command.NewNoteAtPlayhead, Command.NewLyricAtPlayhead, Command.NewBackgroundEventAtPlayhead, Command.NewImprovZoneAtPlayhead
                        });
                    }
                    break;
                case BrowseGroup.Project:
                    result.AddRange(new[] { Command.NewTrack, Command.LoadTrack, Command.SaveTrack, Command.SaveAs, Command.Package, Command.PlayTest });
                    if (WorkshopAvailable(controller)) result.Add(Command.Workshop);
                    break;
                case BrowseGroup.Panels:
                    int paneCount = GetPanelTabs(controller).Count;
                    // Adds one Panels entry per tab, so the position within this group is the tab
                    // index that Describe and ActivateCurrent read from _focus.
                    for (int i = 0; i < paneCount; i++) result.Add(Command.Panels);
                    break;
                case BrowseGroup.Timeline:
                    result.AddRange(new[] { Command.TimelineObjects, Command.PlayheadPosition, Command.GridInterval, Command.PreviousNote, Command.NextNote });
                    break;
                case BrowseGroup.Create:
                    result.AddRange(new[] { Command.NewNoteAtPlayhead, Command.NewLyricAtPlayhead, Command.NewBackgroundEventAtPlayhead, Command.NewImprovZoneAtPlayhead });
                    break;
                case BrowseGroup.SelectedObject:
                    // Each selected object kind adds its own block. If more than one selection
                    // index is set at the same time, all of their blocks are listed one after
                    // another.
                    if (controller.currently_selected_note_index >= 0) {
                        result.AddRange(new[] {
                            Command.MoveSelectedNoteEarlier, Command.MoveSelectedNoteLater,
                            Command.LowerSelectedNotePitch, Command.RaiseSelectedNotePitch,
                            Command.DeleteSelectedNote, Command.ToggleSelectedNoteDetails
                        });
                        if (HasSelectedNoteLengthInput(controller)) result.Add(Command.EditSelectedNoteLength);
                        result.Add(Command.LowerSelectedNoteEndPitch);
                        result.Add(Command.RaiseSelectedNoteEndPitch);
                    }
                    if (controller.currently_selected_lyric_index >= 0) {
                        result.AddRange(new[] { Command.EditSelectedLyric, Command.MoveSelectedLyricEarlier, Command.MoveSelectedLyricLater, Command.DeleteSelectedLyric });
                    }
                    if (controller.currently_selected_bgevent_index >= 0) {
                        result.AddRange(new[] { Command.EditSelectedBackgroundEvent, Command.MoveSelectedBackgroundEventEarlier, Command.MoveSelectedBackgroundEventLater, Command.DeleteSelectedBackgroundEvent });
                    }
                    if (controller.currently_selected_improvzone_index >= 0) {
                        result.AddRange(new[] { Command.MoveSelectedImprovZoneEarlier, Command.MoveSelectedImprovZoneLater, Command.ShortenSelectedImprovZone, Command.LengthenSelectedImprovZone, Command.DeleteSelectedImprovZone });
                    }
                    // The playhead jump is listed only when the selection resolves to a beat. The
                    // same test guards the F7 hotkey.
                    float selectedBeat;
                    if (TryGetSelectedObjectBeat(controller, out selectedBeat)) result.Add(Command.MovePlayheadToSelectedObject);
                    break;
                case BrowseGroup.Selection:
                    result.AddRange(new[] { Command.OpenCopyMenu, Command.SetSelectionStart, Command.SetSelectionEnd, Command.ClearSelection, Command.Undo });
                    // Deleting between markers is offered only when nothing is selected and both
                    // markers are shown, following CanDeleteBetweenSelectionMarkers.
                    if (CanDeleteBetweenSelectionMarkers(controller)) result.Add(Command.DeleteBetweenSelectionMarkers);
                    break;
                case BrowseGroup.Information:
                    result.Add(Command.SelectionInformation);
                    if (GetTrackInfoEntries(controller).Count > 0) result.Add(Command.TrackInfo);
                    result.Add(Command.EventChains);
                    if (IsHighScoreButtonAvailable(controller)) result.Add(Command.CalculateHighScore);
                    break;
                case BrowseGroup.PianoRecorder: result.Add(Command.PianoRecorder); break;
                case BrowseGroup.ExitHelp:
                    result.AddRange(new[] { Command.Quit, Command.Help });
                    break;
            }
            return result;
        }

        /// <summary>
        /// True when any of the four selection indices is set. Each index is -1 or lower when
        /// nothing of that kind is selected.
        /// </summary>
        private static bool HasSelectedObject(LevelEditorController controller) {
            return controller != null && (controller.currently_selected_note_index >= 0
                || controller.currently_selected_lyric_index >= 0
                || controller.currently_selected_bgevent_index >= 0
                || controller.currently_selected_improvzone_index >= 0);
        }

        private List<Command> BuildAllCommands(LevelEditorController controller) {
            var result = new List<Command> {
                Command.PlayPause, Command.Rewind, Command.FastForward, Command.LoadAudio,
                Command.ToggleSpeed, Command.ToggleMute, Command.BackingVolume,
                Command.ToggleAutoToot
            };
            if (controller.current_editor_state == LevelEditorController.editorstates.STATS) return result;
            result.AddRange(new[] {
                Command.NewTrack, Command.LoadTrack, Command.SaveTrack, Command.SaveAs,
                Command.Package, Command.PlayTest
            });
            if (WorkshopAvailable(controller)) result.Add(Command.Workshop);
            result.Add(Command.Quit);
            result.Add(Command.Help);
            if (GetPanelTabs(controller).Count > 0) result.Add(Command.Panels);
            result.Add(Command.TimelineObjects);
            result.Add(Command.PlayheadPosition);
            result.Add(Command.SelectionInformation);
            result.Add(Command.EventChains);
            result.Add(Command.PianoRecorder);
            if (GetTrackInfoEntries(controller).Count > 0) result.Add(Command.TrackInfo);
            if (IsHighScoreButtonAvailable(controller)) result.Add(Command.CalculateHighScore);
            result.Add(Command.ToggleTromboneMute);
            result.Add(Command.NewNoteAtPlayhead);
            result.Add(Command.NewLyricAtPlayhead);
            result.Add(Command.NewBackgroundEventAtPlayhead);
            result.Add(Command.NewImprovZoneAtPlayhead);
            if (controller.currently_selected_lyric_index >= 0) result.Add(Command.EditSelectedLyric);
            if (controller.currently_selected_bgevent_index >= 0) result.Add(Command.EditSelectedBackgroundEvent);
            result.Add(Command.Undo);
            if (controller.currently_selected_note_index >= 0) {
                result.Add(Command.MoveSelectedNoteEarlier);
                result.Add(Command.MoveSelectedNoteLater);
                result.Add(Command.LowerSelectedNotePitch);
                result.Add(Command.RaiseSelectedNotePitch);
                result.Add(Command.DeleteSelectedNote);
                result.Add(Command.ToggleSelectedNoteDetails);
                if (HasSelectedNoteLengthInput(controller)) result.Add(Command.EditSelectedNoteLength);
                result.Add(Command.LowerSelectedNoteEndPitch);
                result.Add(Command.RaiseSelectedNoteEndPitch);
            }
            if (controller.currently_selected_lyric_index >= 0) {
                result.Add(Command.MoveSelectedLyricEarlier);
                result.Add(Command.MoveSelectedLyricLater);
                result.Add(Command.DeleteSelectedLyric);
            }
            if (controller.currently_selected_bgevent_index >= 0) {
                result.Add(Command.MoveSelectedBackgroundEventEarlier);
                result.Add(Command.MoveSelectedBackgroundEventLater);
                result.Add(Command.DeleteSelectedBackgroundEvent);
            }
            if (controller.currently_selected_improvzone_index >= 0) {
                result.Add(Command.MoveSelectedImprovZoneEarlier);
                result.Add(Command.MoveSelectedImprovZoneLater);
                result.Add(Command.ShortenSelectedImprovZone);
                result.Add(Command.LengthenSelectedImprovZone);
                result.Add(Command.DeleteSelectedImprovZone);
            }
            float selectedBeat;
            if (TryGetSelectedObjectBeat(controller, out selectedBeat)) result.Add(Command.MovePlayheadToSelectedObject);
            result.Add(Command.OpenCopyMenu);
            result.Add(Command.SetSelectionStart);
            result.Add(Command.SetSelectionEnd);
            result.Add(Command.ClearSelection);
            if (CanDeleteBetweenSelectionMarkers(controller)) result.Add(Command.DeleteBetweenSelectionMarkers);
            result.Add(Command.GridInterval);
            result.Add(Command.PreviousNote);
            result.Add(Command.NextNote);
            return result;
        }

        /// <summary>
        /// Speaks the focused group or command. Focus is clamped again first, because the lists are
        /// rebuilt and may have shrunk since focus was last set. An empty list or an empty
        /// description produces no speech.
        /// </summary>
        private void AnnounceCurrent(LevelEditorController controller) {
            if (_group == BrowseGroup.Root) {
                List<BrowseGroup> groups = BuildGroups(controller);
                if (groups.Count == 0) return;
                _groupFocus = Mathf.Clamp(_groupFocus, 0, groups.Count - 1);
                ScreenReader.SayQueued(DescribeGroup(groups[_groupFocus]));
                return;
            }
            var commands = BuildCommands(controller); if (commands.Count == 0) return;
            _focus = Mathf.Clamp(_focus, 0, commands.Count - 1);
            var command = commands[_focus];
            string description = Describe(controller, command);
            if (!string.IsNullOrEmpty(description)) ScreenReader.SayQueued(description);
        }

        /// <summary>
        /// Builds the spoken label for a command, often with live values such as the playhead beat,
        /// speed, volume, grid label or toggle state. Commands with no case return null, and
        /// AnnounceCurrent stays silent for them.
        /// </summary>
        private string Describe(LevelEditorController controller, Command command) {
            LEJukeboxController jukebox = controller.jukebox_script;
            switch (command) {
                case Command.NewTrack: return Loc.Get("editor_ui_new_track");
                case Command.LoadTrack: return Loc.Get("editor_ui_load_track");
                case Command.SaveTrack: return Loc.Get("editor_ui_save_track");
                case Command.SaveAs: return Loc.Get("editor_ui_save_as");
                case Command.Package: return Loc.Get("editor_ui_package");
                case Command.PlayTest: return Loc.Get("editor_ui_play_test");
                case Command.Workshop: return Loc.Get("editor_ui_workshop");
                case Command.Quit: return Loc.Get("editor_ui_quit");
                case Command.Help: return Loc.Get("editor_ui_help");
                // The focused position in the Panels group is the tab index, so _focus is passed
                // instead of _panelFocus.
                case Command.Panels: return DescribePanelTabAt(controller, _focus);
                case Command.TimelineObjects: return Loc.Get("editor_ui_timeline_objects");
                // Seconds are beats times 60 divided by the tempo, with the tempo floored at 0.001
                // so a zero tempo cannot divide by zero. Example: beat 8 at tempo 120 gives 8 × 60
                // / 120 = 4.00 seconds.
                case Command.PlayheadPosition: return Loc.Get("editor_ui_playhead_position", controller.current_beat.ToString("0.###"), (controller.current_beat * 60f / Mathf.Max(controller.lvl_tempo, 0.001f)).ToString("F2"));
                case Command.SelectionInformation: return DescribeSelectionInformation(controller);
                case Command.EventChains: return Loc.Get("editor_ui_event_chains");
                case Command.PianoRecorder: return Loc.Get("editor_piano_mode_menu");
                case Command.TrackInfo: return Loc.Get("editor_ui_track_information");
                case Command.NewNoteAtPlayhead: return Loc.Get("editor_ui_new_note_at_playhead", controller.current_beat.ToString("0.###"));
                case Command.NewLyricAtPlayhead: return Loc.Get("editor_ui_new_lyric_at_playhead", controller.current_beat.ToString("0.###"));
                case Command.NewBackgroundEventAtPlayhead: return Loc.Get("editor_ui_new_bgevent_at_playhead", controller.current_beat.ToString("0.###"));
                case Command.NewImprovZoneAtPlayhead: return Loc.Get("editor_ui_new_improvzone_at_playhead", controller.current_beat.ToString("0.###"));
                case Command.EditSelectedLyric: return Loc.Get("editor_ui_edit_selected_lyric");
                case Command.EditSelectedBackgroundEvent: return Loc.Get("editor_ui_edit_selected_bgevent");
                case Command.Undo: return Loc.Get("editor_ui_undo");
                case Command.MoveSelectedNoteEarlier: return Loc.Get("editor_ui_move_note_earlier");
                case Command.MoveSelectedNoteLater: return Loc.Get("editor_ui_move_note_later");
                case Command.LowerSelectedNotePitch: return Loc.Get("editor_ui_lower_note_pitch");
                case Command.RaiseSelectedNotePitch: return Loc.Get("editor_ui_raise_note_pitch");
                case Command.DeleteSelectedNote: return Loc.Get("editor_ui_delete_selected_note");
                case Command.ToggleSelectedNoteDetails: return DescribeSelectedNoteDetailsToggle(controller);
                case Command.EditSelectedNoteLength: return DescribeSelectedNoteLength(controller);
                case Command.LowerSelectedNoteEndPitch: return Loc.Get("editor_ui_lower_note_end_pitch");
                case Command.RaiseSelectedNoteEndPitch: return Loc.Get("editor_ui_raise_note_end_pitch");
                case Command.MoveSelectedImprovZoneEarlier: return Loc.Get("editor_ui_move_improvzone_earlier");
                case Command.MoveSelectedImprovZoneLater: return Loc.Get("editor_ui_move_improvzone_later");
                case Command.ShortenSelectedImprovZone: return Loc.Get("editor_ui_shorten_improvzone");
                case Command.LengthenSelectedImprovZone: return Loc.Get("editor_ui_lengthen_improvzone");
                case Command.MoveSelectedLyricEarlier: return Loc.Get("editor_ui_move_lyric_earlier");
                case Command.MoveSelectedLyricLater: return Loc.Get("editor_ui_move_lyric_later");
                case Command.DeleteSelectedLyric: return Loc.Get("editor_ui_delete_selected_lyric");
                case Command.MoveSelectedBackgroundEventEarlier: return Loc.Get("editor_ui_move_bgevent_earlier");
                case Command.MoveSelectedBackgroundEventLater: return Loc.Get("editor_ui_move_bgevent_later");
                case Command.DeleteSelectedBackgroundEvent: return Loc.Get("editor_ui_delete_selected_bgevent");
                case Command.DeleteSelectedImprovZone: return Loc.Get("editor_ui_delete_selected_improvzone");
                case Command.OpenCopyMenu: return Loc.Get("editor_ui_copy_menu");
                case Command.SetSelectionStart: return Loc.Get("editor_ui_selection_start", controller.current_beat.ToString("0.###"));
                case Command.SetSelectionEnd: return Loc.Get("editor_ui_selection_end", controller.current_beat.ToString("0.###"));
                case Command.ClearSelection: return Loc.Get("editor_ui_clear_selection");
                case Command.DeleteBetweenSelectionMarkers: return Loc.Get("editor_ui_delete_selection");
                case Command.MovePlayheadToSelectedObject: return DescribeMovePlayheadToSelectedObject(controller);
                case Command.LoadAudio: return Loc.Get("editor_ui_load_audio");
                case Command.PlayPause: return jukebox != null && jukebox.playing ? Loc.Get("editor_ui_pause_audio") : Loc.Get("editor_ui_play_audio");
                case Command.Rewind: return Loc.Get("editor_ui_rewind");
                case Command.FastForward: return Loc.Get("editor_ui_fast_forward");
                case Command.ToggleSpeed: return Loc.Get("editor_ui_speed", ReadSpeed(jukebox));
                case Command.ToggleMute: return Loc.Get("editor_ui_mute");
                case Command.BackingVolume: return Loc.Get("editor_audio_volume", ReadVolume(jukebox));
                case Command.ToggleAutoToot: return Loc.Get("editor_setting_autotoot") + ": " + (IsAutoTootEnabled(controller) ? Loc.Get("toggle_on") : Loc.Get("toggle_off"));
                case Command.ToggleTromboneMute: return Loc.Get("editor_ui_toggle_trombone_mute");
                case Command.ToggleTooltip: return Loc.Get("editor_ui_toggle_tooltip");
                case Command.PreviousNote: return Loc.Get("editor_ui_previous_note");
                case Command.NextNote: return Loc.Get("editor_ui_next_note");
                case Command.CalculateHighScore: return Loc.Get("editor_ui_calculate_high_score");
                case Command.GridInterval: return Loc.Get("editor_grid", ReadGridIntervalLabel(controller));
            }
            return null;
        }

        /// <summary>
        /// Carries out a command. Commands that open native dialogs, quit or start another mode
        /// clear _active first. Toggles re-announce so the new state is spoken. Exceptions are
        /// swallowed, and any state already changed before the throwing call is kept.
        /// </summary>
        private void ActivateCurrent(LevelEditorController controller, Command command) {
            LEJukeboxController jukebox = controller.jukebox_script;
            try {
                switch (command) {
                    case Command.NewTrack: _active = false; controller.clickNewTrack(); break;
                    case Command.LoadTrack: _active = false; controller.clickLoad(); break;
                    case Command.SaveTrack: _active = false; controller.clickSaveLevel(1); break;
                    case Command.SaveAs: _active = false; controller.clickSaveLevelAs(1); break;
                    case Command.Package: _active = false; controller.clickPackageLevel(); break;
                    case Command.PlayTest: _active = false; controller.clickQuitAndPlay(); break;
                    case Command.Workshop: _active = false; controller.openWorkshopUploader(); break;
                    case Command.Quit: _active = false; controller.clickQuit(); break;
                    case Command.Help: _active = false; controller.clickHelp(); break;
                    // The autotoot label includes its on or off state, so re-announcing after the
                    // toggle reads the new value.
                    case Command.ToggleAutoToot: controller.toggleAutoToot(); AnnounceCurrent(controller); break;
                    case Command.ToggleTooltip: controller.toggleToolTip(); AnnounceCurrent(controller); break;
                    case Command.PreviousNote: controller.selectNextNote(-1); AnnounceCurrent(controller); break;
                    case Command.NextNote: controller.selectNextNote(1); AnnounceCurrent(controller); break;
                    // Copies the focused tab index into _panelFocus, which ActivatePanelTab and
                    // DescribePanelTab read.
                    case Command.Panels: _panelFocus = _focus; ActivatePanelTab(controller); break;
                    case Command.TimelineObjects: EnterTimelineObjects(controller); break;
                    // The jump prompt is prefilled with the current beat in invariant format.
                    // TryParseFloat tries the current culture first and the invariant culture
                    // second.
                    case Command.PlayheadPosition: BeginPrompt(PromptKind.JumpBeat, controller.current_beat.ToString("0.###", CultureInfo.InvariantCulture)); break;
                    case Command.SelectionInformation: AnnounceSelectionInformation(controller); break;
                    case Command.EventChains: EnterEventChains(controller); break;
                    case Command.PianoRecorder: _active = false; LevelEditorHandler.ActivatePianoRecorder(controller); break;
                    case Command.TrackInfo: EnterTrackInfo(controller); break;
                    case Command.NewNoteAtPlayhead: controller.clickNewNote(); break;
                    case Command.NewLyricAtPlayhead: CreateSecondaryAtPlayhead(controller, LEHorizontalDragHandler.draggableType.LYRIC); break;
                    case Command.NewBackgroundEventAtPlayhead: CreateSecondaryAtPlayhead(controller, LEHorizontalDragHandler.draggableType.BGEVENT); break;
                    case Command.NewImprovZoneAtPlayhead: CreateSecondaryAtPlayhead(controller, LEHorizontalDragHandler.draggableType.IMPROVZONE); break;
                    case Command.EditSelectedLyric: OpenSelectedSecondaryEditor(controller,
                        LEHorizontalDragHandler.draggableType.LYRIC, controller.currently_selected_lyric_index); break;
                    case Command.EditSelectedBackgroundEvent: OpenSelectedSecondaryEditor(controller,
                        LEHorizontalDragHandler.draggableType.BGEVENT, controller.currently_selected_bgevent_index); break;
                    case Command.Undo: controller.doUndo(true); break;
                    // Each move or pitch change re-reads the selected note so the new position or
                    // pitch is heard right away.
                    case Command.MoveSelectedNoteEarlier: ChangeSelectedNote(controller, -1, 0); AnnounceSelectedNote(controller); break;
                    case Command.MoveSelectedNoteLater: ChangeSelectedNote(controller, 1, 0); AnnounceSelectedNote(controller); break;
                    case Command.LowerSelectedNotePitch: ChangeSelectedNote(controller, 0, -1); AnnounceSelectedNote(controller); break;
                    case Command.RaiseSelectedNotePitch: ChangeSelectedNote(controller, 0, 1); AnnounceSelectedNote(controller); break;
                    case Command.DeleteSelectedNote: DeleteSelectedNote(controller); break;
                    case Command.ToggleSelectedNoteDetails: controller.toggleToolTip(); break;
                    case Command.EditSelectedNoteLength: FocusSelectedNoteLength(controller); break;
                    case Command.LowerSelectedNoteEndPitch: ChangeSelectedNoteEndPitch(controller, -1); AnnounceSelectedNote(controller); break;
                    case Command.RaiseSelectedNoteEndPitch: ChangeSelectedNoteEndPitch(controller, 1); AnnounceSelectedNote(controller); break;
                    case Command.MoveSelectedImprovZoneEarlier: MoveSelectedSecondaryObject(controller, LEHorizontalDragHandler.draggableType.IMPROVZONE, -1); break;
                    case Command.MoveSelectedImprovZoneLater: MoveSelectedSecondaryObject(controller, LEHorizontalDragHandler.draggableType.IMPROVZONE, 1); break;
                    case Command.ShortenSelectedImprovZone: ChangeSelectedImprovLength(controller, -1); break;
                    case Command.LengthenSelectedImprovZone: ChangeSelectedImprovLength(controller, 1); break;
                    case Command.MoveSelectedLyricEarlier: MoveSelectedSecondaryObject(controller, LEHorizontalDragHandler.draggableType.LYRIC, -1); break;
                    case Command.MoveSelectedLyricLater: MoveSelectedSecondaryObject(controller, LEHorizontalDragHandler.draggableType.LYRIC, 1); break;
                    case Command.DeleteSelectedLyric: controller.deleteLyric(); break;
                    case Command.MoveSelectedBackgroundEventEarlier: MoveSelectedSecondaryObject(controller, LEHorizontalDragHandler.draggableType.BGEVENT, -1); break;
                    case Command.MoveSelectedBackgroundEventLater: MoveSelectedSecondaryObject(controller, LEHorizontalDragHandler.draggableType.BGEVENT, 1); break;
                    case Command.DeleteSelectedBackgroundEvent: controller.deleteBGEvent(); break;
                    case Command.DeleteSelectedImprovZone: controller.deleteImprovZone(); break;
                    case Command.OpenCopyMenu: controller.clickCopyButton(); break;
                    case Command.SetSelectionStart: controller.setSelectionMarker(-2); break;
                    case Command.SetSelectionEnd: controller.setSelectionMarker(-1); break;
                    case Command.ClearSelection: controller.clickClearSelectionMarkers(false); break;
                    case Command.DeleteBetweenSelectionMarkers: controller.clickDeleteBetweenMarkers(); break;
                    case Command.MovePlayheadToSelectedObject: MovePlayheadToSelectedObject(controller); break;
                    // The menu is switched off only when the load dialog was actually requested,
                    // so a load during the loading animation leaves the menu running.
                    case Command.LoadAudio:
                        if (jukebox != null && !jukebox.doing_load_animation) { _active = false; jukebox.clickLoadAudio(); }
                        break;
                    case Command.PlayPause:
                        // Every jukebox action is skipped while the loading animation plays,
                        // matching the checks in the Space and F9 shortcuts.
                        if (jukebox != null && !jukebox.doing_load_animation) jukebox.clickJukeboxControl(0);
                        break;
                    case Command.Rewind:
                        if (jukebox != null && !jukebox.doing_load_animation) jukebox.clickJukeboxControl(1);
                        break;
                    case Command.FastForward:
                        if (jukebox != null && !jukebox.doing_load_animation) jukebox.clickJukeboxControl(2);
                        break;
                    case Command.ToggleSpeed:
                        if (jukebox != null && !jukebox.doing_load_animation) jukebox.clickSpeedBtn();
                        break;
                    case Command.ToggleMute:
                        if (jukebox != null && !jukebox.doing_load_animation) jukebox.clickMuteBtn();
                        break;
                    // Confirm on volume or grid only re-reads the value. These two are changed
                    // with Left and Right through AdjustCurrent.
                    case Command.BackingVolume: AnnounceCurrent(controller); break;
                    case Command.ToggleTromboneMute: controller.clickTrombMuteButton(); AnnounceCurrent(controller); break;
                    case Command.CalculateHighScore:
                        if (IsHighScoreButtonAvailable(controller)) { controller.clickCalculateHighScore(); AnnounceCurrent(controller); }
                        break;
                    case Command.GridInterval: AnnounceCurrent(controller); break;
                }
            } catch { }
        }

        /// <summary>
        /// Calls the controller's non-public changeNoteTime or changeNotePitch, found by name and
        /// by a single int parameter. Time is applied when timeChange is non-zero and pitch is
        /// applied otherwise, and every caller passes exactly one non-zero value. If the method is
        /// not found, nothing happens and nothing is spoken.
        /// </summary>
        private void ChangeSelectedNote(LevelEditorController controller, int timeChange, int pitchChange) {
            try {
                if (controller == null || controller.currently_selected_note_index < 0) return;
                if (timeChange != 0) {
                    if (_changeSelectedNoteTime == null) _changeSelectedNoteTime = typeof(LevelEditorController).GetMethod("changeNoteTime", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);
                    if (_changeSelectedNoteTime != null) _changeSelectedNoteTime.Invoke(controller, new object[] { timeChange });
                }
                else if (pitchChange != 0) {
                    if (_changeSelectedNotePitch == null) _changeSelectedNotePitch = typeof(LevelEditorController).GetMethod("changeNotePitch", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);
                    if (_changeSelectedNotePitch != null) _changeSelectedNotePitch.Invoke(controller, new object[] { pitchChange });
                }
            } catch { }
        }

        /// <summary>
        /// Speaks the selected note's position, start, length and pitch. The start pitch comes from
        /// the parent rect's y. The end is that y plus the second point's y offset. An offset
        /// larger than 0.001 is read as a slide between two names. Example: start y 40 with offset
        /// 0 is one pitch; with offset 20 the end is named from y 60. The position is one-based:
        /// index 2 of 10 is read as 3 of 10.
        /// </summary>
        private static void AnnounceSelectedNote(LevelEditorController controller) {
            try {
                int index = controller != null ? controller.currently_selected_note_index : -1;
                if (index < 0 || controller.list_allnotes == null || index >= controller.list_allnotes.Count) return;
                SingleNoteController note = controller.list_allnotes[index].note_controller;
                if (note == null) return;
                float startY = note.rectTransform_parent.anchoredPosition.y;
                float endY = startY + note.rectTransform_dottwo.anchoredPosition.y;
                string pitch = Mathf.Abs(note.rectTransform_dottwo.anchoredPosition.y) > 0.001f
                    ? Loc.Get("notereader_slide", NoteNames.FromY(startY), NoteNames.FromY(endY))
                    : NoteNames.FromY(startY);
                ScreenReader.SayQueued(Loc.Get("editor_piano_note", index + 1, controller.list_allnotes.Count,
                    note.val_startpos.ToString("0.###"), note.val_length.ToString("0.###"), pitch));
            } catch { }
        }

        /// <summary>
        /// Returns the beat of the selection, checking notes, lyrics, background events and improv
        /// zones in that order and taking the first index that is inside its list. A stale index
        /// past the end of its list is skipped instead of throwing. Notes use val_startpos and the
        /// other kinds use _position.
        /// </summary>
        private static bool TryGetSelectedObjectBeat(LevelEditorController controller, out float beat) {
            beat = 0f;
            try {
                if (controller == null) return false;
                int index = controller.currently_selected_note_index;
                if (index >= 0 && controller.list_allnotes != null && index < controller.list_allnotes.Count) { beat = controller.list_allnotes[index].note_controller.val_startpos; return true; }
                index = controller.currently_selected_lyric_index;
                if (index >= 0 && controller.list_alllyrics != null && index < controller.list_alllyrics.Count) { beat = controller.list_alllyrics[index]._position; return true; }
                index = controller.currently_selected_bgevent_index;
                if (index >= 0 && controller.list_allbgevents != null && index < controller.list_allbgevents.Count) { beat = controller.list_allbgevents[index]._position; return true; }
                index = controller.currently_selected_improvzone_index;
                if (index >= 0 && controller.list_allimprovzones != null && index < controller.list_allimprovzones.Count) { beat = controller.list_allimprovzones[index]._position; return true; }
            } catch { }
            return false;
        }

        /// <summary>
        /// Returns null when nothing resolves, so the command stays silent. BuildCommands only
        /// lists it when a beat resolves.
        /// </summary>
        private static string DescribeMovePlayheadToSelectedObject(LevelEditorController controller) {
            float beat;
            return TryGetSelectedObjectBeat(controller, out beat)
                ? Loc.Get("editor_ui_move_playhead_to_selected", beat.ToString("0.###"))
                : null;
        }

        /// <summary>
        /// Moves without speaking, unlike the Home and End hotkeys. The beat is not snapped to the
        /// grid.
        /// </summary>
        private void MovePlayheadToSelectedObject(LevelEditorController controller) {
            try {
                float beat;
                if (!TryGetSelectedObjectBeat(controller, out beat)) return;
                MovePlayheadToBeat(controller, beat, false);
            } catch { }
        }

        /// <summary>
        /// The playhead can only be moved through adjustPlayheadPos, which counts in grid
        /// intervals, so the beat distance is turned into a fractional count of intervals. Example:
        /// current beat 4, target 10, interval 0.5 gives (10 - 4) / 0.5 = 12. The early return on a
        /// zero interval prevents that division. The target is clamped to 0 through lvl_endpoint
        /// first, and the non-public syncBGVid is called afterwards when it exists.
        /// </summary>
        private void MovePlayheadToBeat(LevelEditorController controller, float targetBeat, bool announce) {
            try {
                if (controller == null || controller.current_time_interval <= 0f) return;
                targetBeat = Mathf.Clamp(targetBeat, 0f, controller.lvl_endpoint);
                float pageMoves = (targetBeat - controller.current_beat) / controller.current_time_interval;
                controller.adjustPlayheadPos(pageMoves, false);
                if (_syncBackgroundVideo == null) _syncBackgroundVideo = typeof(LevelEditorController).GetMethod("syncBGVid", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_syncBackgroundVideo != null) _syncBackgroundVideo.Invoke(controller, null);
                if (announce) AnnouncePlayheadPosition(controller);
            } catch { }
        }

        /// <summary>
        /// The length box is the non-public tooltip_length field. It counts as available only when
        /// it is shown in the hierarchy and interactable, and BuildCommands uses this test to list
        /// the edit-length command.
        /// </summary>
        private bool HasSelectedNoteLengthInput(LevelEditorController controller) {
            try {
                if (controller == null || controller.currently_selected_note_index < 0) return false;
                if (_tooltipLengthField == null) _tooltipLengthField = typeof(LevelEditorController).GetField("tooltip_length", BindingFlags.Instance | BindingFlags.NonPublic);
                InputField field = _tooltipLengthField != null ? _tooltipLengthField.GetValue(controller) as InputField : null;
                return field != null && field.gameObject.activeInHierarchy && field.interactable;
            } catch { return false; }
        }

        /// <summary>
        /// Chooses the hide or show label from the tooltip's visible flag. If the tooltip cannot be
        /// read, the show label is used.
        /// </summary>
        private string DescribeSelectedNoteDetailsToggle(LevelEditorController controller) {
            try {
                if (_tooltipField == null) _tooltipField = typeof(LevelEditorController).GetField("tooltip", BindingFlags.Instance | BindingFlags.NonPublic);
                LEToolTipController tooltip = _tooltipField != null ? _tooltipField.GetValue(controller) as LEToolTipController : null;
                return tooltip != null && tooltip.visible
                    ? Loc.Get("editor_ui_hide_note_details")
                    : Loc.Get("editor_ui_show_note_details");
            } catch { return Loc.Get("editor_ui_show_note_details"); }
        }

        /// <summary>
        /// Reads the length box text with rich text tags removed. An empty box is spoken as the
        /// empty label, and a hidden box gives null so the command is silent.
        /// </summary>
        private string DescribeSelectedNoteLength(LevelEditorController controller) {
            try {
                if (controller == null || controller.currently_selected_note_index < 0) return null;
                if (_tooltipLengthField == null) _tooltipLengthField = typeof(LevelEditorController).GetField("tooltip_length", BindingFlags.Instance | BindingFlags.NonPublic);
                InputField field = _tooltipLengthField != null ? _tooltipLengthField.GetValue(controller) as InputField : null;
                if (field == null || !field.gameObject.activeInHierarchy) return null;
                string length = GameTextReader.StripRichText(field.text ?? string.Empty);
                return Loc.Get("editor_ui_note_length", string.IsNullOrEmpty(length) ? Loc.Get("editor_empty") : length);
            } catch { return null; }
        }

        /// <summary>
        /// Switches the menu off before focusing the field, so the keys typed next go into the
        /// field and not to menu navigation.
        /// </summary>
        private void FocusSelectedNoteLength(LevelEditorController controller) {
            try {
                if (controller == null || controller.currently_selected_note_index < 0) return;
                if (_tooltipLengthField == null) _tooltipLengthField = typeof(LevelEditorController).GetField("tooltip_length", BindingFlags.Instance | BindingFlags.NonPublic);
                InputField field = _tooltipLengthField != null ? _tooltipLengthField.GetValue(controller) as InputField : null;
                if (field == null || !field.gameObject.activeInHierarchy || !field.interactable) return;
                _active = false;
                field.Select();
                field.ActivateInputField();
            } catch { }
        }

        /// <summary>
        /// Moves a lyric, background event or improv zone one grid step (current_editor_length)
        /// along the timeline. The rect's x is read as the current beat, stepped, snapped with
        /// snapToIncrementValue and clamped at 0. Moves that round back to the same position stop
        /// before any editor call, so no undo is recorded for them.
        /// </summary>
        private static void MoveSelectedSecondaryObject(LevelEditorController controller,
                                                        LEHorizontalDragHandler.draggableType type,
                                                        int direction) {
            try {
                if (controller == null || controller.current_editor_length <= 0f) return;
                int index;
                List<LevelEditorController.LevelEditorSecondaryObject> objects;
                switch (type) {
                    case LEHorizontalDragHandler.draggableType.LYRIC:
                        index = controller.currently_selected_lyric_index;
                        objects = controller.list_alllyrics;
                        break;
                    case LEHorizontalDragHandler.draggableType.BGEVENT:
                        index = controller.currently_selected_bgevent_index;
                        objects = controller.list_allbgevents;
                        break;
                    case LEHorizontalDragHandler.draggableType.IMPROVZONE:
                        index = controller.currently_selected_improvzone_index;
                        objects = controller.list_allimprovzones;
                        break;
                    default:
                        return;
                }
                if (index < 0 || objects == null || index >= objects.Count) return;
                LevelEditorController.LevelEditorSecondaryObject item = objects[index];
                if (item._rect == null) return;
                float oldBeat = item._rect.anchoredPosition.x;
                float maximumBeat = float.MaxValue;
                // For an improv zone with a second handle, the upper bound is the old position
                // plus that handle's x minus one step. Example: position 4, handle x 2 and step 1
                // give a bound of 5.
                if (type == LEHorizontalDragHandler.draggableType.IMPROVZONE && item._rect_handletwo != null) {
                    maximumBeat = oldBeat + item._rect_handletwo.anchoredPosition.x - controller.current_editor_length;
                }
                float newBeat = controller.snapToIncrementValue(oldBeat + ((float)direction * controller.current_editor_length), controller.current_editor_length);
                newBeat = Mathf.Clamp(newBeat, 0f, maximumBeat);
                if (Mathf.Abs(newBeat - oldBeat) < 0.0001f) return;
                // The GameObject is kept so the item can be found again by identity after
                // finishedDraggingObject. Selection and the undo record then use the index the
                // item has at that point, even if the list order changed.
                GameObject original = item._obj;
                item._rect.anchoredPosition = new Vector2(newBeat, item._rect.anchoredPosition.y);
                objects[index] = item;
                controller.finishedDraggingObject(type, index);
                for (int i = 0; i < objects.Count; i++) {
                    if (objects[i]._obj != original) continue;
                    controller.selectDraggableObject(type, i);
                    controller.createSecondaryDragUndo(type, i, oldBeat);
                    break;
                }
            } catch { }
        }

        /// <summary>
        /// Moves the selected note's end point one half step. The offset is clamped so the absolute
        /// end y (parent y plus offset) stays between -178.75 and 178.75. Example: parent y 170,
        /// offset 0, step 10, up gives 10, clamped to 8.75. It returns false when nothing changed,
        /// which lets an unmodified arrow pass through.
        /// </summary>
        private static bool ChangeSelectedNoteEndPitch(LevelEditorController controller, int direction) {
            try {
                int index = controller != null ? controller.currently_selected_note_index : -1;
                if (index < 0 || controller.list_allnotes == null || index >= controller.list_allnotes.Count) return false;
                LevelEditorController.LevelEditorNote editorNote = controller.list_allnotes[index];
                SingleNoteController note = editorNote.note_controller;
                if (note == null || note.rectTransform_parent == null || note.rectTransform_dottwo == null || controller.one_half_step <= 0f) return false;
                float oldY = note.rectTransform_dottwo.anchoredPosition.y;
                float newY = Mathf.Clamp(oldY + ((float)direction * controller.one_half_step), -178.75f - note.rectTransform_parent.anchoredPosition.y, 178.75f - note.rectTransform_parent.anchoredPosition.y);
                if (Mathf.Abs(newY - oldY) < 0.0001f) return false;
                // Initial positions are stored before the move and the undo is created last, after
                // the line, values and slide links have been updated.
                note.storeInitialPositions();
                note.rectTransform_dottwo.anchoredPosition = new Vector2(note.rectTransform_dottwo.anchoredPosition.x, newY);
                note.checkPointTwoVals();
                note.calculatePositionValues();
                controller.renderNoteLine(editorNote, null);
                controller.list_allnotes[index] = editorNote;
                controller.finishedDraggingNote(true);
                controller.checkForSlideConnections(note.my_index);
                note.createUndo();
                return true;
            } catch { return false; }
        }

        /// <summary>
        /// Changes an improv zone's length, read from its second handle's x, by one grid step. The
        /// result is snapped and never goes below one step. Example: length 1 and step 1,
        /// shortened, give 0, raised back to 1, so nothing changes and no undo is recorded.
        /// </summary>
        private static void ChangeSelectedImprovLength(LevelEditorController controller, int direction) {
            try {
                int index = controller != null ? controller.currently_selected_improvzone_index : -1;
                if (index < 0 || controller.list_allimprovzones == null || index >= controller.list_allimprovzones.Count) return;
                LevelEditorController.LevelEditorSecondaryObject item = controller.list_allimprovzones[index];
                if (item._rect_handletwo == null || controller.current_editor_length <= 0f) return;
                float oldLength = item._rect_handletwo.anchoredPosition.x;
                float newLength = Mathf.Max(controller.current_editor_length, controller.snapToIncrementValue(oldLength + ((float)direction * controller.current_editor_length), controller.current_editor_length));
                if (Mathf.Abs(newLength - oldLength) < 0.0001f) return;
                item._rect_handletwo.anchoredPosition = new Vector2(newLength, item._rect_handletwo.anchoredPosition.y);
                controller.list_allimprovzones[index] = item;
                controller.finishedDraggingObject(LEHorizontalDragHandler.draggableType.IMPROVZONE, index);
                controller.createImprovLengthChangeUndo(index, oldLength);
            } catch { }
        }

        /// <summary>
        /// Calls the non-public tryToDeleteNote, found by its (int, bool) signature, with the
        /// arguments -1 and true. Nothing is spoken here.
        /// </summary>
        private void DeleteSelectedNote(LevelEditorController controller) {
            try {
                if (controller == null || controller.currently_selected_note_index < 0) return;
                if (_deleteSelectedNote == null) _deleteSelectedNote = typeof(LevelEditorController).GetMethod("tryToDeleteNote", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int), typeof(bool) }, null);
                if (_deleteSelectedNote != null) _deleteSelectedNote.Invoke(controller, new object[] { -1, true });
            } catch { }
        }

        /// <summary>
        /// Opens the editor for a lyric or background event by clicking it. Only those two kinds
        /// are range-checked here, and any other type is passed through unchecked.
        /// </summary>
        private static void OpenSelectedSecondaryEditor(LevelEditorController controller,
                                                        LEHorizontalDragHandler.draggableType type,
                                                        int index) {
            try {
                if (controller == null || index < 0) return;
                if (type == LEHorizontalDragHandler.draggableType.LYRIC
                    && (controller.list_alllyrics == null || index >= controller.list_alllyrics.Count)) return;
                if (type == LEHorizontalDragHandler.draggableType.BGEVENT
                    && (controller.list_allbgevents == null || index >= controller.list_allbgevents.Count)) return;
                controller.clickedDraggableObject(type, index);
            } catch { }
        }

        /// <summary>
        /// Creates an object at the playhead through reflected creation methods, then selects it.
        /// Creation is detected by comparing the list count before and after the call. The new
        /// object is found by its beat, so if another object already sits at that exact beat, the
        /// earlier match in the list is chosen. Lyrics and background events are also opened for
        /// editing, while improv zones are only selected.
        /// </summary>
        private void CreateSecondaryAtPlayhead(LevelEditorController controller,
                                               LEHorizontalDragHandler.draggableType type) {
            try {
                float beat = controller.current_beat;
                int count;
                MethodInfo method;
                switch (type) {
                    case LEHorizontalDragHandler.draggableType.LYRIC:
                        count = controller.list_alllyrics.Count;
                        // createNewLyric is looked up as public and the other two as non-public.
                        // GetMethod by name alone throws when the name is overloaded, and the
                        // outer catch ends the action silently in that case.
                        if (_createLyricAtBeat == null) _createLyricAtBeat = typeof(LevelEditorController).GetMethod("createNewLyric", BindingFlags.Instance | BindingFlags.Public);
                        method = _createLyricAtBeat;
                        if (method == null) return;
                        method.Invoke(controller, new object[] { beat, string.Empty, true });
                        if (controller.list_alllyrics.Count <= count) return;
                        int lyricIndex = FindLyricAtBeat(controller, beat);
                        if (lyricIndex < 0) return;
                        controller.selectDraggableObject(type, lyricIndex);
                        controller.clickedDraggableObject(type, lyricIndex);
                        break;
                    case LEHorizontalDragHandler.draggableType.BGEVENT:
                        count = controller.list_allbgevents.Count;
                        if (_createBackgroundEventAtBeat == null) _createBackgroundEventAtBeat = typeof(LevelEditorController).GetMethod("createNewBGEvent", BindingFlags.Instance | BindingFlags.NonPublic);
                        method = _createBackgroundEventAtBeat;
                        if (method == null) return;
                        method.Invoke(controller, new object[] { beat, 50f, true });
                        if (controller.list_allbgevents.Count <= count) return;
                        int eventIndex = FindBackgroundEventAtBeat(controller, beat);
                        if (eventIndex < 0) return;
                        controller.selectDraggableObject(type, eventIndex);
                        controller.clickedDraggableObject(type, eventIndex);
                        break;
                    case LEHorizontalDragHandler.draggableType.IMPROVZONE:
                        count = controller.list_allimprovzones.Count;
                        if (_createImprovZoneAtBeat == null) _createImprovZoneAtBeat = typeof(LevelEditorController).GetMethod("createNewImprovZone", BindingFlags.Instance | BindingFlags.NonPublic);
                        method = _createImprovZoneAtBeat;
                        if (method == null) return;
                        method.Invoke(controller, new object[] { beat, 2f, true });
                        if (controller.list_allimprovzones.Count <= count) return;
                        int zoneIndex = FindImprovZoneAtBeat(controller, beat);
                        if (zoneIndex >= 0) controller.selectDraggableObject(type, zoneIndex);
                        break;
                }
            } catch { }
        }

        /// <summary>
        /// These three searches return the first list index whose position is within 0.0001 of the
        /// beat, or -1 when none matches or the list is null.
        /// </summary>
        private static int FindLyricAtBeat(LevelEditorController controller, float beat) {
            for (int i = 0; controller.list_alllyrics != null && i < controller.list_alllyrics.Count; i++) if (Mathf.Abs(controller.list_alllyrics[i]._position - beat) < 0.0001f) return i;
            return -1;
        }

        private static int FindBackgroundEventAtBeat(LevelEditorController controller, float beat) {
            for (int i = 0; controller.list_allbgevents != null && i < controller.list_allbgevents.Count; i++) if (Mathf.Abs(controller.list_allbgevents[i]._position - beat) < 0.0001f) return i;
            return -1;
        }

        private static int FindImprovZoneAtBeat(LevelEditorController controller, float beat) {
            for (int i = 0; controller.list_allimprovzones != null && i < controller.list_allimprovzones.Count; i++) if (Mathf.Abs(controller.list_allimprovzones[i]._position - beat) < 0.0001f) return i;
            return -1;
        }

        /// <summary>
        /// Changes a value with Left or Right and returns true only when something changed, so the
        /// caller re-announces only then. Panels wraps around, the grid stops at either end, and
        /// volume is clamped to the slider range.
        /// </summary>
        private bool AdjustCurrent(LevelEditorController controller, Command command, int direction) {
            try {
                if (command == Command.Panels) {
                    List<LEGUITab> panes = GetPanelTabs(controller);
                    if (panes.Count == 0) return false;
                    // Wraps around. With 3 tabs and focus 2, Right gives (2 + 1 + 3) % 3 = 0.
                    // _focus follows it so the Panels entry now describes that tab.
                    _panelFocus = (_panelFocus + direction + panes.Count) % panes.Count;
                    _focus = _panelFocus; return true;
                }
                if (command == Command.GridInterval) {
                    int index = FindCurrentIntervalIndex(controller);
                    int count = GetGridIntervalCount(controller);
                    if (index < 0 || count <= 0) return false;
                    // The grid steps through the editor's time buttons in order. At index 0, Left
                    // clamps to 0, which matches the current index, so nothing is clicked and
                    // false is returned.
                    int next = Mathf.Clamp(index + direction, 0, count - 1);
                    if (next == index) return false;
                    controller.clickTimeBtn(next); return true;
                }
                if (command == Command.BackingVolume) {
                    LEJukeboxController jukebox = controller.jukebox_script; Slider s = GetVolumeSlider(jukebox);
                    if (jukebox == null || s == null || jukebox.doing_load_animation) return false;
                    float range = s.maxValue - s.minValue;
                    // Whole-number sliders move by 1. Other sliders move by a twentieth of their
                    // range, at least 0.01. Example: a range of 0 to 1 steps by 0.05, so 20
                    // presses cross it. adjustBackingTrackVolume is called after the value is set.
                    float step = s.wholeNumbers ? 1f : Mathf.Max(range / 20f, 0.01f);
                    float value = Mathf.Clamp(s.value + (float)direction * step, s.minValue, s.maxValue);
                    if (Mathf.Abs(value - s.value) < 0.0001f) return false;
                    s.value = value; jukebox.adjustBackingTrackVolume(); return true;
                }
            } catch { }
            return false;
        }

        /// <summary>
        /// Reads the editor's non-public tab array and leaves out null entries. A tab's position in
        /// the result can therefore differ from its position in the array, and ActivatePanelTab
        /// maps it back by reference. Any failure returns an empty list.
        /// </summary>
        private List<LEGUITab> GetPanelTabs(LevelEditorController controller) {
            try {
                if (_editorTabsField == null) _editorTabsField = typeof(LevelEditorController).GetField("editor_tab_scripts", BindingFlags.Instance | BindingFlags.NonPublic);
                LEGUITab[] tabs = _editorTabsField != null ? _editorTabsField.GetValue(controller) as LEGUITab[] : null;
                List<LEGUITab> result = new List<LEGUITab>();
                if (tabs == null) return result;
                for (int i = 0; i < tabs.Length; i++) { if (tabs[i] == null) continue; result.Add(tabs[i]); }
                return result;
            } catch { return new List<LEGUITab>(); }
        }

        /// <summary>
        /// Describes the tab at _panelFocus, clamped to the current tab count, and saves the
        /// clamped value.
        /// </summary>
        private string DescribePanelTab(LevelEditorController controller) {
            List<LEGUITab> panes = GetPanelTabs(controller);
            if (panes.Count == 0) return null;
            _panelFocus = Mathf.Clamp(_panelFocus, 0, panes.Count - 1);
            return Loc.Get("editor_ui_panel", PanelTabLabel(panes[_panelFocus], _panelFocus));
        }

        private string DescribePanelTabAt(LevelEditorController controller, int index) {
            List<LEGUITab> panes = GetPanelTabs(controller); if (panes.Count == 0) return null;
            index = Mathf.Clamp(index, 0, panes.Count - 1);
            return Loc.Get("editor_ui_panel", PanelTabLabel(panes[index], index));
        }

        /// <summary>
        /// Uses the caption when one is found, otherwise "panel" with a one-based number. Example:
        /// index 0 gives "panel 1".
        /// </summary>
        private static string PanelTabLabel(LEGUITab tab, int index) {
            string caption = ReadPanelTabCaption(tab);
            return string.IsNullOrEmpty(caption) ? "panel " + (index + 1) : caption;
        }

        /// <summary>
        /// Takes the tab's own text first. Failing that, it takes the first non-empty text among
        /// the active Text components under the tab's parent, which may belong to a sibling object.
        /// It returns null when neither exists.
        /// </summary>
        private static string ReadPanelTabCaption(LEGUITab tab) {
            try {
                string selfText = GameTextReader.GetTextInChildren(tab.gameObject);
                if (!string.IsNullOrEmpty(selfText)) return selfText;
                Transform parent = tab.transform.parent;
                if (parent != null) {
                    Text[] texts = parent.GetComponentsInChildren<Text>(false);
                    for (int i = 0; i < texts.Length; i++) {
                        if (texts[i] == null) continue;
                        string text = GameTextReader.GetRenderedText(texts[i].gameObject);
                        if (!string.IsNullOrEmpty(text)) return text;
                    }
                }
            } catch { }
            return null;
        }

        /// <summary>
        /// Activates the focused tab in the editor, then asks for its controls to be entered. The
        /// editor's own tab index is found by matching the same tab object in the raw array. The
        /// panel is clicked only when its tab is not already activated. Setting the pending flag
        /// lets HandleInput retry on later frames if the controls are not found on this call.
        /// </summary>
        private void ActivatePanelTab(LevelEditorController controller) {
            try {
                List<LEGUITab> panes = GetPanelTabs(controller); if (panes.Count == 0) return;
                _panelFocus = Mathf.Clamp(_panelFocus, 0, panes.Count - 1);
                LEGUITab tab = panes[_panelFocus];
                if (_editorTabsField == null) _editorTabsField = typeof(LevelEditorController).GetField("editor_tab_scripts", BindingFlags.Instance | BindingFlags.NonPublic);
                LEGUITab[] tabs = _editorTabsField != null ? _editorTabsField.GetValue(controller) as LEGUITab[] : null;
                int nativeIndex = -1;
                for (int i = 0; tabs != null && i < tabs.Length; i++) if (ReferenceEquals(tabs[i], tab)) { nativeIndex = i; break; }
                if (nativeIndex < 0) return;
                if (!tab.tab_activated) controller.clickPanelButton(nativeIndex);
                _browsingPanelControls = false;
                _pendingPanelControls = true;
                ScreenReader.SayQueued(DescribePanelTab(controller));
                TryEnterPendingPanelControls(controller);
            } catch { }
        }

        private void OpenPanelControl(LevelEditorController controller, string fieldName) {
            try {
                Component component = ReadPrivateComponent(controller, fieldName);
                if (component == null) return;
                if (_editorPanelsField == null) _editorPanelsField = typeof(LevelEditorController).GetField("editor_panels", BindingFlags.Instance | BindingFlags.NonPublic);
                GameObject[] panels = _editorPanelsField != null ? _editorPanelsField.GetValue(controller) as GameObject[] : null;
                if (panels == null) return;
                int nativeIndex = -1;
                for (int i = 0; i < panels.Length; i++) {
                    if (panels[i] != null && component.transform.IsChildOf(panels[i].transform)) {
                        nativeIndex = i;
                        if (!panels[i].activeInHierarchy) controller.clickPanelButton(i);
                        break;
                    }
                }
                if (nativeIndex < 0) return;
                _pendingPanelControlField = fieldName;
                TryResolvePendingPanelControl(controller);
            } catch { }
        }

        /// <summary>
        /// Keeps the request pending until a control with that exact field name is listed for the
        /// open panel. It then focuses that control and starts panel browsing. The field name is
        /// compared with ordinal, case-sensitive matching.
        /// </summary>
        private bool TryResolvePendingPanelControl(LevelEditorController controller) {
            if (string.IsNullOrEmpty(_pendingPanelControlField)) return false;
            List<PanelControl> controls = GetActivePanelControls(controller);
            for (int i = 0; i < controls.Count; i++) {
                if (!string.Equals(controls[i].FieldName, _pendingPanelControlField, StringComparison.Ordinal)) continue;
                _pendingPanelControlField = null;
                _panelControlFocus = i;
                _browsingPanelControls = true;
                ScreenReader.SayQueued(Loc.Get("editor_ui_panel_controls"));
                AnnouncePanelControl(controls[i]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stays pending while the open panel lists no controls and returns false, and HandleInput
        /// calls it again each frame. Once controls exist it focuses the first one and hands input
        /// to HandlePanelControls.
        /// </summary>
        private bool TryEnterPendingPanelControls(LevelEditorController controller) {
            if (!_pendingPanelControls) return false;
            List<PanelControl> controls = GetActivePanelControls(controller);
            if (controls.Count == 0) return false;
            _pendingPanelControls = false;
            _panelControlFocus = 0;
            _browsingPanelControls = true;
            ScreenReader.SayQueued(Loc.Get("editor_ui_panel_controls"));
            AnnouncePanelControl(controls[_panelControlFocus]);
            return true;
        }

        private static Component ReadPrivateComponent(LevelEditorController controller, string fieldName) {
            try {
                FieldInfo field = typeof(LevelEditorController).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
                return field != null ? field.GetValue(controller) as Component : null;
            } catch { return null; }
        }

        private static T ReadPrivateValue<T>(LevelEditorController controller, string fieldName) {
            try {
                FieldInfo field = typeof(LevelEditorController).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
                object raw = field != null ? field.GetValue(controller) : null;
                return raw is T ? (T)raw : default(T);
            } catch { return default(T); }
        }

        /// <summary>
        /// Returns seven fixed statistic entries, each a non-public Text field name paired with a
        /// label key. When the high score button is shown, a calculate action is added as the
        /// eighth entry. The list is built fresh on every call, so the action can appear or vanish
        /// between frames.
        /// </summary>
        private static List<TrackInfoEntry> GetTrackInfoEntries(LevelEditorController controller) {
            List<TrackInfoEntry> result = new List<TrackInfoEntry> {
                new TrackInfoEntry { FieldName = "val_info_notes", LabelKey = "editor_stat_notes" },
                new TrackInfoEntry { FieldName = "val_info_lyrics", LabelKey = "editor_stat_lyrics" },
                new TrackInfoEntry { FieldName = "val_info_bgevents", LabelKey = "editor_stat_bgevents" },
                new TrackInfoEntry { FieldName = "val_info_improvzones", LabelKey = "editor_stat_improvzones" },
                new TrackInfoEntry { FieldName = "val_info_length", LabelKey = "editor_stat_length" },
                new TrackInfoEntry { FieldName = "val_info_maxscore_srank", LabelKey = "editor_stat_srank" },
                new TrackInfoEntry { FieldName = "val_info_maxscore_absmax", LabelKey = "editor_stat_absmax" }
            };
            if (IsHighScoreButtonAvailable(controller)) {
                result.Add(new TrackInfoEntry { LabelKey = "editor_ui_calculate_high_score", IsCalculateAction = true });
            }
            return result;
        }

        /// <summary>
        /// Keeps the focus from the last visit, clamped to the current entry count.
        /// </summary>
        private void EnterTrackInfo(LevelEditorController controller) {
            List<TrackInfoEntry> entries = GetTrackInfoEntries(controller);
            if (entries.Count == 0) return;
            _trackInfoFocus = Mathf.Clamp(_trackInfoFocus, 0, entries.Count - 1);
            _browsingTrackInfo = true;
            ScreenReader.SayQueued(Loc.Get("editor_ui_track_information"));
            AnnounceTrackInfo(controller, entries[_trackInfoFocus]);
        }

        private void HandleTrackInfo(LevelEditorController controller) {
            List<TrackInfoEntry> entries = GetTrackInfoEntries(controller);
            if (entries.Count == 0) { _browsingTrackInfo = false; return; }
            _trackInfoFocus = Mathf.Clamp(_trackInfoFocus, 0, entries.Count - 1);
            if (InputHelper.Cancel) {
                _browsingTrackInfo = false; EscapeGuard.Consume(); ScreenReader.SayQueued(Loc.Get("editor_ui_back_to_toolbar"));
            } else if (InputHelper.NavUp || InputHelper.NavLeft) {
                _trackInfoFocus = (_trackInfoFocus + entries.Count - 1) % entries.Count;
                AnnounceTrackInfo(controller, entries[_trackInfoFocus]);
            } else if (InputHelper.NavDown || InputHelper.NavRight) {
                _trackInfoFocus = (_trackInfoFocus + 1) % entries.Count;
                AnnounceTrackInfo(controller, entries[_trackInfoFocus]);
            } else if (InputHelper.Confirm && entries[_trackInfoFocus].IsCalculateAction) {
                controller.clickCalculateHighScore();
                _trackInfoFocus = Mathf.Clamp(_trackInfoFocus - 1, 0, entries.Count - 1);
                AnnounceTrackInfo(controller, entries[_trackInfoFocus]);
            }
        }

        /// <summary>
        /// The calculate entry is read by its label alone. A statistic is read as label and value,
        /// with the empty label used when the Text is missing or blank.
        /// </summary>
        private static void AnnounceTrackInfo(LevelEditorController controller, TrackInfoEntry entry) {
            if (entry == null) return;
            if (entry.IsCalculateAction) {
                ScreenReader.SayQueued(Loc.Get(entry.LabelKey));
                return;
            }
            string value = ReadEditorTextField(controller, entry.FieldName);
            ScreenReader.SayQueued(Loc.Get("editor_ui_value",
                Loc.Get(entry.LabelKey), string.IsNullOrEmpty(value) ? Loc.Get("editor_empty") : value));
        }

        /// <summary>
        /// Reads a non-public Text field of the controller and returns its rendered text, or null
        /// when the field is missing, is not a Text, or cannot be read.
        /// </summary>
        private static string ReadEditorTextField(LevelEditorController controller, string fieldName) {
            try {
                FieldInfo field = typeof(LevelEditorController).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
                Text text = field != null ? field.GetValue(controller) as Text : null;
                return text != null ? GameTextReader.GetRenderedText(text.gameObject) : null;
            } catch { return null; }
        }

        /// <summary>
        /// True only when nothing is selected, at least two selection markers exist, and the first
        /// two are both active, which means both markers are placed.
        /// </summary>
        private static bool CanDeleteBetweenSelectionMarkers(LevelEditorController controller) {
            try {
                if (controller == null || controller.currently_selected_note_index >= 0
                    || controller.currently_selected_lyric_index >= 0
                    || controller.currently_selected_bgevent_index >= 0
                    || controller.currently_selected_improvzone_index >= 0
                    || controller.list_allselectionmarkers == null || controller.list_allselectionmarkers.Count < 2) return false;
                return controller.list_allselectionmarkers[0]._obj != null
                    && controller.list_allselectionmarkers[0]._obj.activeSelf
                    && controller.list_allselectionmarkers[1]._obj != null
                    && controller.list_allselectionmarkers[1]._obj.activeSelf;
            } catch { return false; }
        }

        /// <summary>
        /// Rebuilds the merged list and reuses the previous index, clamped, so reopening returns
        /// near the last object. An empty level is announced without entering the mode.
        /// </summary>
        private void EnterTimelineObjects(LevelEditorController controller) {
            RebuildUnifiedTimeline(controller);
            if (_unifiedEntries.Count == 0) { ScreenReader.SayQueued(Loc.Get("editor_timeline_empty")); return; }
            _timelineIndex = Mathf.Clamp(_timelineIndex, 0, _unifiedEntries.Count - 1);
            _unifiedTimeline = true; _browsingTimeline = true;
            ScreenReader.SayQueued(Loc.Get("editor_ui_timeline_objects"));
            AnnounceTimelinePreview(controller);
        }

        /// <summary>
        /// The list is rebuilt every frame so edits made elsewhere show up at once. All four arrows
        /// move, with Down and Right going forward, and focus wraps around: with 5 entries at index
        /// 0, Up gives 4. If the level becomes empty while browsing, the mode closes.
        /// </summary>
        private void HandleTimelineObjects(LevelEditorController controller) {
            RebuildUnifiedTimeline(controller);
            if (_unifiedEntries.Count == 0) {
                _browsingTimeline = false;
                _unifiedTimeline = false;
                ScreenReader.SayQueued(Loc.Get("editor_timeline_empty"));
                return;
            }
            _timelineIndex = Mathf.Clamp(_timelineIndex, 0, _unifiedEntries.Count - 1);
            if (InputHelper.Cancel) {
                _browsingTimeline = false; _unifiedTimeline = false; EscapeGuard.Consume();
                ScreenReader.SayQueued(Loc.Get("editor_ui_back_to_toolbar"));
            } else if (InputHelper.NavUp || InputHelper.NavLeft || InputHelper.NavDown || InputHelper.NavRight) {
                int delta = (InputHelper.NavDown || InputHelper.NavRight) ? 1 : -1;
                _timelineIndex = (_timelineIndex + delta + _unifiedEntries.Count) % _unifiedEntries.Count;
                AnnounceTimelinePreview(controller);
            } else if (InputHelper.Confirm) SelectTimelineObject(controller);
        }

        /// <summary>
        /// Merges the four object lists into one list sorted by beat, then by kind, then by index.
        /// Kind 0 is notes, 1 lyrics, 2 background events and 3 improv zones. A note and a lyric
        /// both at beat 4 are ordered note first. Each entry keeps its index in the source list so
        /// selection can map back. The return value is always true.
        /// </summary>
        private bool RebuildUnifiedTimeline(LevelEditorController controller) {
            _unifiedEntries.Clear();
            for (int i = 0; controller.list_allnotes != null && i < controller.list_allnotes.Count; i++) _unifiedEntries.Add(new TimelineEntry { Kind = 0, Index = i, Beat = controller.list_allnotes[i].note_controller.val_startpos });
            for (int i = 0; controller.list_alllyrics != null && i < controller.list_alllyrics.Count; i++) _unifiedEntries.Add(new TimelineEntry { Kind = 1, Index = i, Beat = controller.list_alllyrics[i]._position });
            for (int i = 0; controller.list_allbgevents != null && i < controller.list_allbgevents.Count; i++) _unifiedEntries.Add(new TimelineEntry { Kind = 2, Index = i, Beat = controller.list_allbgevents[i]._position });
            for (int i = 0; controller.list_allimprovzones != null && i < controller.list_allimprovzones.Count; i++) _unifiedEntries.Add(new TimelineEntry { Kind = 3, Index = i, Beat = controller.list_allimprovzones[i]._position });
            _unifiedEntries.Sort((a, b) => { int r = a.Beat.CompareTo(b.Beat); if (r != 0) return r; r = a.Kind.CompareTo(b.Kind); return r != 0 ? r : a.Index.CompareTo(b.Index); });
            return true;
        }

        /// <summary>
        /// Counts the objects inside the selection range reported by EditorEventChainStore. Both
        /// ends are inclusive. Notes, lyrics and events count by their start, but an improv zone
        /// must end inside the range. Example: with a range of 4 to 8, a note at 8 counts, while a
        /// zone starting at 7 with length 2 ends at 9 and does not count.
        /// </summary>
        private string DescribeSelectionInformation(LevelEditorController controller) {
            float start; float end;
            if (!EditorEventChainStore.TryGetSelection(controller, out start, out end)) return Loc.Get("editor_selection_none");
            int notes = 0; int lyrics = 0; int backgrounds = 0; int zones = 0;
            for (int i = 0; controller.list_allnotes != null && i < controller.list_allnotes.Count; i++) if (controller.list_allnotes[i].note_controller.val_startpos >= start && controller.list_allnotes[i].note_controller.val_startpos <= end) notes++;
            for (int i = 0; controller.list_alllyrics != null && i < controller.list_alllyrics.Count; i++) if (controller.list_alllyrics[i]._position >= start && controller.list_alllyrics[i]._position <= end) lyrics++;
            for (int i = 0; controller.list_allbgevents != null && i < controller.list_allbgevents.Count; i++) if (controller.list_allbgevents[i]._position >= start && controller.list_allbgevents[i]._position <= end) backgrounds++;
            for (int i = 0; controller.list_allimprovzones != null && i < controller.list_allimprovzones.Count; i++) if (controller.list_allimprovzones[i]._position >= start && controller.list_allimprovzones[i]._position + controller.list_allimprovzones[i]._length <= end) zones++;
            return Loc.Get("editor_selection_info", start.ToString("0.###"), end.ToString("0.###"), notes, lyrics, backgrounds, zones);
        }

        private void AnnounceSelectionInformation(LevelEditorController controller) {
            ScreenReader.SayQueued(DescribeSelectionInformation(controller));
        }

        /// <summary>
        /// Speaks the beat and its time in seconds, using the same formula as the playhead
        /// description.
        /// </summary>
        private void AnnouncePlayheadPosition(LevelEditorController controller) {
            ScreenReader.SayQueued(Loc.Get("editor_ui_playhead_position",
                controller.current_beat.ToString("0.###"),
                (controller.current_beat * 60f / Mathf.Max(controller.lvl_tempo, 0.001f)).ToString("F2")));
        }

        /// <summary>
        /// Event chains need a folder from EditorEventChainStore, which fails for an unsaved level.
        /// On entry the names are reloaded and focus starts on the save slot at index -1.
        /// </summary>
        private void EnterEventChains(LevelEditorController controller) {
            string directory;
            if (!EditorEventChainStore.TryGetDirectory(controller, out directory)) {
                ScreenReader.SayQueued(Loc.Get("editor_chain_error", Loc.Get("editor_chain_unsaved_level"))); return;
            }
            _chainNames = EditorEventChainStore.GetNames(controller); _chainIndex = -1;
            _browsingChains = true; _browsingChainActions = false; _confirmChainDelete = false; _selectedChainName = null;
            AnnounceEventChainCurrent();
        }

        private void HandleEventChains(LevelEditorController controller) {
            // While a chain is chosen, its action list takes input until Cancel returns here.
            if (_browsingChainActions) { HandleEventChainActions(controller); return; }
            if (InputHelper.Cancel) {
                _browsingChains = false; EscapeGuard.Consume(); ScreenReader.SayQueued(Loc.Get("editor_ui_back_to_toolbar")); return;
            }
            if (InputHelper.NavUp || InputHelper.NavDown) {
                int total = _chainNames.Count + 1;
                int delta = InputHelper.NavDown ? 1 : -1;
                // Cycles through the names plus one extra save slot by shifting the index up by
                // one, applying the modulo, then shifting back. Example: 2 names at index -1, Down
                // gives ((-1 + 1 + 1 + 3) % 3) - 1 = 0. At index 1, Down gives (6 % 3) - 1 = -1,
                // the save slot again.
                _chainIndex = ((_chainIndex + 1 + delta + total) % total) - 1;
                AnnounceEventChainCurrent(); return;
            }
            if (!InputHelper.Confirm) return;
            // The save slot first checks for a selection and only then asks for a name. A named
            // chain opens its action list at the first action.
            if (_chainIndex < 0) {
                float start; float end;
                if (!EditorEventChainStore.TryGetSelection(controller, out start, out end)) ScreenReader.SayQueued(Loc.Get("editor_chain_no_selection"));
                else BeginPrompt(PromptKind.ChainName, string.Empty);
            } else {
                _selectedChainName = _chainNames[_chainIndex]; _chainActionIndex = 0; _browsingChainActions = true;
                AnnounceEventChainAction();
            }
        }

        /// <summary>
        /// An index past the end of the list, which can happen when the list shrinks, is spoken as
        /// the no-chains message.
        /// </summary>
        private void AnnounceEventChainCurrent() {
            if (_chainIndex < 0) ScreenReader.SayQueued(Loc.Get("editor_chain_save"));
            else if (_chainIndex < _chainNames.Count) ScreenReader.SayQueued(Loc.Get("editor_chain_menu", _chainNames[_chainIndex]));
            else ScreenReader.SayQueued(Loc.Get("editor_chain_none"));
        }

        private void HandleEventChainActions(LevelEditorController controller) {
            if (InputHelper.Cancel) { _browsingChainActions = false; EscapeGuard.Consume(); AnnounceEventChainCurrent(); return; }
            if (InputHelper.NavUp || InputHelper.NavDown) {
                int delta = InputHelper.NavDown ? 1 : -1;
                // The four actions cycle modulo 4 in the order of ChainAction, so the enum and
                // this count must stay in step.
                _chainActionIndex = ((_chainActionIndex + delta + 4) % 4); AnnounceEventChainAction(); return;
            }
            if (!InputHelper.Confirm) return;
            // Insert asks for a multiplier with 1 filled in, Rename asks for a name with the
            // current name filled in, and Delete asks for confirmation. Back, the fourth action,
            // returns to the chain list.
            switch ((ChainAction)_chainActionIndex) {
                case ChainAction.Insert: BeginPrompt(PromptKind.ChainMultiplier, "1"); break;
                case ChainAction.Rename: BeginPrompt(PromptKind.ChainRename, _selectedChainName ?? string.Empty); break;
                case ChainAction.Delete:
                    _confirmChainDelete = true; _browsingChainActions = false; ScreenReader.SayQueued(Loc.Get("editor_chain_confirm_delete", _selectedChainName)); break;
                default: _browsingChainActions = false; AnnounceEventChainCurrent(); break;
            }
        }

        private void AnnounceEventChainAction() {
            switch ((ChainAction)_chainActionIndex) {
                case ChainAction.Insert: ScreenReader.SayQueued(Loc.Get("editor_chain_insert")); break;
                case ChainAction.Rename: ScreenReader.SayQueued(Loc.Get("editor_chain_rename")); break;
                case ChainAction.Delete: ScreenReader.SayQueued(Loc.Get("editor_chain_delete")); break;
                default: ScreenReader.SayQueued(Loc.Get("editor_ui_back_to_toolbar")); break;
            }
        }

        /// <summary>
        /// Opens a prompt and speaks its label together with the prefilled text, so the user hears
        /// what Enter would commit unchanged.
        /// </summary>
        private void BeginPrompt(PromptKind kind, string initial) {
            _promptKind = kind; _promptBuffer = initial ?? string.Empty;
            string label = kind == PromptKind.ChainName ? Loc.Get("editor_chain_name_prompt")
                : kind == PromptKind.ChainRename ? Loc.Get("editor_chain_rename_prompt")
                : kind == PromptKind.ChainMultiplier ? Loc.Get("editor_chain_multiplier_prompt")
                : Loc.Get("editor_jump_beat_prompt");
            ScreenReader.SayQueued(Loc.Get("editor_ui_input", label, _promptBuffer));
        }

        /// <summary>
        /// Runs the open prompt each frame: Cancel, Backspace, typed characters and Enter. On Enter
        /// the prompt is closed before its action runs, so a failed action leaves no prompt open
        /// and only the error is spoken.
        /// </summary>
        private void HandlePrompt(LevelEditorController controller) {
            if (InputHelper.Cancel) {
                PromptKind cancelled = _promptKind;
                _promptKind = PromptKind.None; _promptBuffer = string.Empty; EscapeGuard.Consume();
                // Cancel re-announces the browse item a jump-beat prompt came from, the chain
                // action list if that is where the prompt came from, otherwise the chain list entry.
                if (cancelled == PromptKind.JumpBeat) AnnounceCurrent(controller);
                else if (_browsingChainActions) AnnounceEventChainAction(); else AnnounceEventChainCurrent(); return;
            }
            // Backspace removes one character and speaks the remaining text, or the empty label
            // when nothing is left.
            if (Input.GetKeyDown(KeyCode.Backspace) && _promptBuffer.Length > 0) { _promptBuffer = _promptBuffer.Substring(0, _promptBuffer.Length - 1); ScreenReader.SayQueued(_promptBuffer.Length == 0 ? Loc.Get("editor_empty") : _promptBuffer); return; }
            string typed = Input.inputString;
            if (!string.IsNullOrEmpty(typed)) {
                // Input.inputString holds the characters typed this frame. Control characters such
                // as backspace and return are dropped, so only printable text reaches the buffer.
                for (int i = 0; i < typed.Length; i++) { char c = typed[i]; if (!char.IsControl(c)) _promptBuffer += c; }
            }
            if (!Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.KeypadEnter)) return;
            PromptKind kind = _promptKind; string value = (_promptBuffer ?? string.Empty).Trim();
            _promptKind = PromptKind.None; _promptBuffer = string.Empty;
            // The jump clamps the beat to the level, rounds it to the nearest grid step, and
            // clamps again. Example: step 0.25 and input 3.1 give 12.4 steps, which round to 12,
            // so the beat is 3.0. The second clamp is needed because rounding can pass the end: an
            // end point of 10.2 rounds up to 10.25 and is pulled back to 10.2.
            if (kind == PromptKind.JumpBeat) {
                float beat;
                if (!TryParseFloat(value, out beat)) {
                    ScreenReader.SayQueued(Loc.Get("editor_jump_invalid"));
                    return;
                }
                beat = Mathf.Clamp(beat, 0f, controller.lvl_endpoint);
                float interval = Mathf.Max(controller.current_time_interval, 0.0001f);
                beat = Mathf.Round(beat / interval) * interval;
                beat = Mathf.Clamp(beat, 0f, controller.lvl_endpoint);
                // Moves in grid steps, as in MovePlayheadToBeat, then syncs the background video
                // and speaks the new position.
                float pageMoves = (beat - controller.current_beat) / interval;
                controller.adjustPlayheadPos(pageMoves, false);
                if (_syncBackgroundVideo == null) _syncBackgroundVideo = typeof(LevelEditorController).GetMethod("syncBGVid", BindingFlags.Instance | BindingFlags.NonPublic);
                if (_syncBackgroundVideo != null) _syncBackgroundVideo.Invoke(controller, null);
                ScreenReader.SayQueued(Loc.Get("editor_ui_playhead_position",
                    controller.current_beat.ToString("0.###"),
                    (controller.current_beat * 60f / Mathf.Max(controller.lvl_tempo, 0.001f)).ToString("F2")));
            } else if (kind == PromptKind.ChainName) {
                EditorEventChainStore.ChainData chain; string error;
                // A new chain is first captured from the selection and then saved. Either step can
                // fail with an error code that DescribeChainError turns into speech. On success
                // the list is reloaded and focus moves to the new name, or to the save slot if
                // IndexOf does not find it.
                if (!EditorEventChainStore.TryCapture(controller, value, out chain, out error)
                    || !EditorEventChainStore.Save(controller, chain, out error)) {
                    ScreenReader.SayQueued(Loc.Get("editor_chain_error", DescribeChainError(error))); return;
                }
                _chainNames = EditorEventChainStore.GetNames(controller); _chainIndex = _chainNames.IndexOf(value);
                ScreenReader.SayQueued(Loc.Get("editor_chain_saved", value, EditorEventChainStore.Count(chain)));
            } else if (kind == PromptKind.ChainRename) {
                string error;
                if (!EditorEventChainStore.Rename(controller, _selectedChainName, value, out error)) {
                    ScreenReader.SayQueued(Loc.Get("editor_chain_error", DescribeChainError(error))); return;
                }
                _chainNames = EditorEventChainStore.GetNames(controller); _chainIndex = _chainNames.IndexOf(value);
                // After a rename the action list is closed, so the next keys move through the
                // chain list.
                _selectedChainName = value; _browsingChainActions = false;
                ScreenReader.SayQueued(Loc.Get("editor_chain_renamed", value));
            } else {
                float multiplier; string error;
                if (!TryParseMultiplier(value, out multiplier)) { ScreenReader.SayQueued(Loc.Get("editor_chain_error", DescribeChainError("invalid_multiplier"))); return; }
                EditorEventChainStore.ChainData loaded;
                if (!EditorEventChainStore.TryLoad(controller, _selectedChainName, out loaded, out error)
                    || !EditorEventChainStore.Insert(controller, loaded, controller.current_beat, multiplier, out error)) {
                    ScreenReader.SayQueued(Loc.Get("editor_chain_error", DescribeChainError(error))); return;
                }
                ScreenReader.SayQueued(Loc.Get("editor_chain_inserted", _selectedChainName, EditorEventChainStore.Count(loaded)));
            }
        }

        /// <summary>
        /// Confirm deletes the chain and Cancel returns to the list. The flag is cleared before the
        /// store call, so a failure also ends the confirmation. Afterwards focus is clamped to the
        /// shorter list: with 3 names at index 2, deleting one leaves 2 names and focus moves to 1.
        /// </summary>
        private void HandleChainDeleteConfirmation(LevelEditorController controller) {
            if (InputHelper.Cancel) { _confirmChainDelete = false; EscapeGuard.Consume(); AnnounceEventChainCurrent(); return; }
            if (!InputHelper.Confirm) return;
            string error; string name = _selectedChainName;
            _confirmChainDelete = false;
            if (!EditorEventChainStore.Delete(controller, name, out error)) {
                ScreenReader.SayQueued(Loc.Get("editor_chain_error", DescribeChainError(error))); return;
            }
            _chainNames = EditorEventChainStore.GetNames(controller);
            _chainIndex = Mathf.Clamp(_chainIndex, -1, _chainNames.Count - 1);
            _selectedChainName = null;
            ScreenReader.SayQueued(Loc.Get("editor_chain_deleted", name));
        }

        /// <summary>
        /// Tries the user's culture first and the invariant culture second. The result comes from
        /// the first parse that succeeds.
        /// </summary>
        private static bool TryParseFloat(string value, out float number) {
            return float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number)
                || float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
        /// <summary>
        /// Accepts only positive, finite numbers. Zero, negative values, infinity and NaN are
        /// rejected.
        /// </summary>
        private static bool TryParseMultiplier(string value, out float multiplier) {
            return TryParseFloat(value, out multiplier) && multiplier > 0f && !float.IsInfinity(multiplier) && !float.IsNaN(multiplier);
        }

        /// <summary>
        /// Maps the error codes from EditorEventChainStore to spoken text. Unknown codes, and a
        /// null code, fall to the general failure message.
        /// </summary>
        private static string DescribeChainError(string error) {
            switch (error) {
                case "unsaved_level": return Loc.Get("editor_chain_unsaved_level");
                case "no_selection": return Loc.Get("editor_chain_no_selection");
                case "empty_selection": return Loc.Get("editor_chain_empty_selection");
                case "invalid_name": return Loc.Get("editor_chain_invalid_name");
                case "invalid_multiplier": return Loc.Get("editor_chain_invalid_multiplier");
                case "endpoint": return Loc.Get("editor_chain_endpoint");
                case "background_conflict": return Loc.Get("editor_chain_background_conflict");
                case "note_conflict": return Loc.Get("editor_chain_note_conflict");
                default: return Loc.Get("editor_chain_operation_failed");
            }
        }

        private bool SetTimelineToFirstAvailable(LevelEditorController controller) {
            for (int kind = 0; kind < 4; kind++) {
                if (TimelineCount(controller, kind) > 0) { _timelineKind = kind; _timelineIndex = 0; return true; }
            }
            return false;
        }

        private bool SetTimelineToAvailableKind(LevelEditorController controller) {
            int count = TimelineCount(controller, _timelineKind);
            if (count <= 0) return SetTimelineToFirstAvailable(controller);
            _timelineIndex = Mathf.Clamp(_timelineIndex, 0, count - 1); return true;
        }

        /// <summary>
        /// Returns the number of objects for a kind code, using the same codes as
        /// RebuildUnifiedTimeline. Unknown codes and missing lists give 0.
        /// </summary>
        private static int TimelineCount(LevelEditorController controller, int kind) {
            if (controller == null) return 0;
            switch (kind) {
                case 0: return controller.list_allnotes != null ? controller.list_allnotes.Count : 0;
                case 1: return controller.list_alllyrics != null ? controller.list_alllyrics.Count : 0;
                case 2: return controller.list_allbgevents != null ? controller.list_allbgevents.Count : 0;
                case 3: return controller.list_allimprovzones != null ? controller.list_allimprovzones.Count : 0;
            }
            return 0;
        }

        /// <summary>
        /// In the merged view, the focused entry is turned back into its kind and source index
        /// before it is described.
        /// </summary>
        private void AnnounceTimelinePreview(LevelEditorController controller) {
            if (_unifiedTimeline) {
                if (_timelineIndex < 0 || _timelineIndex >= _unifiedEntries.Count) return;
                TimelineEntry entry = _unifiedEntries[_timelineIndex];
                string description = DescribeTimelineObject(controller, entry.Kind, entry.Index);
                if (!string.IsNullOrEmpty(description)) ScreenReader.SayQueued(description);
                return;
            }
            string text = DescribeTimelineObject(controller, _timelineKind, _timelineIndex);
            if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
        }

        /// <summary>
        /// Describes one object with its position within its own kind, not within the merged list.
        /// Notes give start and length in seconds, computed as beats × 60 / tempo: with tempo 120,
        /// a start of 6 beats reads as 3.00. Notes also give val_change with no decimals. The other
        /// kinds give beats with two decimals. A background event uses its rendered label, or the
        /// enum name when the label is empty.
        /// </summary>
        private string DescribeTimelineObject(LevelEditorController controller, int kind, int index) {
            try {
                int count = TimelineCount(controller, kind);
                if (index < 0 || index >= count) return null;
                switch (kind) {
                    case 0:
                        SingleNoteController note = controller.list_allnotes[index].note_controller;
                        float noteStart = note.val_startpos * 60f / Mathf.Max(controller.lvl_tempo, 0.001f);
                        float noteLength = note.val_length * 60f / Mathf.Max(controller.lvl_tempo, 0.001f);
                        return Loc.Get("editor_timeline_note", index + 1, count, noteStart.ToString("F2"), noteLength.ToString("F2"), note.val_change.ToString("F0"));
                    case 1:
                        LevelEditorController.LevelEditorSecondaryObject lyric = controller.list_alllyrics[index];
                        string lyricText = GameTextReader.StripRichText(lyric._lyrictext ?? string.Empty);
                        return Loc.Get("editor_timeline_lyric", index + 1, count, string.IsNullOrEmpty(lyricText) ? Loc.Get("editor_empty") : lyricText, lyric._position.ToString("F2"));
                    case 2:
                        LevelEditorController.LevelEditorSecondaryObject background = controller.list_allbgevents[index];
                        string eventLabel = background._text1 != null ? GameTextReader.GetRenderedText(background._text1.gameObject) : null;
                        if (string.IsNullOrEmpty(eventLabel)) eventLabel = background._eventtype.ToString();
                        return Loc.Get("editor_timeline_bgevent", index + 1, count, eventLabel, background._position.ToString("F2"));
                    case 3:
                        LevelEditorController.LevelEditorSecondaryObject zone = controller.list_allimprovzones[index];
                        return Loc.Get("editor_timeline_improvzone", index + 1, count, zone._position.ToString("F2"), zone._length.ToString("F2"));
                }
            } catch { }
            return null;
        }

        /// <summary>
        /// Selects the focused object in the editor through the note's own selectNote or through
        /// selectDraggableObject. Only notes are range-checked here. The other indices come from
        /// the list rebuilt in this frame.
        /// </summary>
        private void SelectTimelineObject(LevelEditorController controller) {
            try {
                int kind = _timelineKind; int index = _timelineIndex;
                if (_unifiedTimeline) {
                    if (_timelineIndex < 0 || _timelineIndex >= _unifiedEntries.Count) return;
                    kind = _unifiedEntries[_timelineIndex].Kind; index = _unifiedEntries[_timelineIndex].Index;
                }
                switch (kind) {
                    case 0:
                        if (controller.list_allnotes != null && index < controller.list_allnotes.Count) controller.list_allnotes[index].note_controller.selectNote(true, false);
                        break;
                    case 1:
                        controller.selectDraggableObject(LEHorizontalDragHandler.draggableType.LYRIC, index);
                        break;
                    case 2:
                        controller.selectDraggableObject(LEHorizontalDragHandler.draggableType.BGEVENT, index);
                        break;
                    case 3:
                        controller.selectDraggableObject(LEHorizontalDragHandler.draggableType.IMPROVZONE, index);
                        break;
                }
            } catch { }
        }

        /// <summary>
        /// Controls are read again every frame from the open panel, so the mode ends on its own
        /// when the panel closes. Up and Down wrap around. Left and Right act only on sliders and
        /// are ignored for other kinds.
        /// </summary>
        private void HandlePanelControls(LevelEditorController controller) {
            List<PanelControl> controls = GetActivePanelControls(controller);
            if (controls.Count == 0) { _browsingPanelControls = false; return; }
            _panelControlFocus = Mathf.Clamp(_panelControlFocus, 0, controls.Count - 1);
            if (InputHelper.Cancel) {
                _browsingPanelControls = false; _pendingPanelControls = false; EscapeGuard.Consume(); ScreenReader.SayQueued(Loc.Get("editor_ui_back_to_toolbar")); return;
            }
            if (InputHelper.NavUp) { _panelControlFocus = (_panelControlFocus - 1 + controls.Count) % controls.Count; AnnouncePanelControl(controls[_panelControlFocus]); return; }
            if (InputHelper.NavDown) { _panelControlFocus = (_panelControlFocus + 1) % controls.Count; AnnouncePanelControl(controls[_panelControlFocus]); return; }
            PanelControl current = controls[_panelControlFocus];
            if ((InputHelper.NavLeft || InputHelper.NavRight) && current.Kind == PanelControlKind.Slider) {
                if (AdjustPanelSlider(controller, current, InputHelper.NavRight ? 1 : -1)) AnnouncePanelControl(current);
                return;
            }
            if (InputHelper.Confirm) ActivatePanelControl(controller, current);
        }

        /// <summary>
        /// Speaks a control according to its kind: input text without rich text tags, slider value,
        /// toggle state, or the label alone. A missing label is replaced by the generic control
        /// label.
        /// </summary>
        private void AnnouncePanelControl(PanelControl control) {
            if (control == null) return;
            string label = string.IsNullOrEmpty(control.Label) ? Loc.Get("editor_ui_control") : control.Label;
            try {
                if (control.Kind == PanelControlKind.Input) {
                    InputField input = control.Component as InputField;
                    string value = input != null ? GameTextReader.StripRichText(input.text ?? string.Empty) : string.Empty;
                    ScreenReader.SayQueued(Loc.Get("editor_ui_input", label, string.IsNullOrEmpty(value) ? Loc.Get("editor_empty") : value));
                } else if (control.Kind == PanelControlKind.Slider) {
                    Slider slider = control.Component as Slider;
                    string value = slider != null ? SliderValue(slider) : string.Empty;
                    ScreenReader.SayQueued(Loc.Get("editor_ui_value", label, value));
                } else if (control.Kind == PanelControlKind.Toggle) {
                    ButtonToggle toggle = control.Component as ButtonToggle;
                    string value = toggle != null && toggle.is_checked ? Loc.Get("toggle_on") : Loc.Get("toggle_off");
                    ScreenReader.SayQueued(Loc.Get("editor_ui_toggle", label, value));
                } else if (control.Kind == PanelControlKind.NativeAction) {
                    string description = DescribeNativeAction(control);
                    ScreenReader.SayQueued(string.IsNullOrEmpty(description) ? label : label + ". " + description);
                } else {
                    ScreenReader.SayQueued(label);
                }
            } catch { }
        }

        /// <summary>
        /// Confirm behaves differently by kind. An input takes keyboard focus and the menu turns
        /// off. A slider ignores Confirm. A native action turns the menu off only when it reports
        /// true. A toggle calls the matching editor method and reads the new state. A plain button
        /// is clicked, after turning the menu off, only when it is interactable.
        /// </summary>
        private void ActivatePanelControl(LevelEditorController controller, PanelControl control) {
            try {
                if (control.Kind == PanelControlKind.Input) {
                    InputField input = control.Component as InputField;
                    if (input == null || !input.interactable) return;
                    _active = false; _browsingPanelControls = false;
                    input.Select(); input.ActivateInputField();
                    return;
                }
                if (control.Kind == PanelControlKind.Slider) return;
                if (control.Kind == PanelControlKind.NativeAction) {
                    if (InvokePanelNativeAction(controller, control.FieldName)) {
                        _active = false; _browsingPanelControls = false;
                    }
                    return;
                }
                if (control.Kind == PanelControlKind.Toggle) {
                    InvokeEditorToggle(controller, control.FieldName);
                    AnnouncePanelControl(control);
                    return;
                }
                Button button = control.Component as Button;
                if (button != null && button.interactable) { _active = false; _browsingPanelControls = false; button.onClick.Invoke(); }
            } catch { }
        }

        /// <summary>
        /// Steps a panel slider by 1 for whole numbers, or else by a hundredth of its range with a
        /// minimum of 0.001. Example: a range of 0 to 255 without whole numbers steps by 2.55. The
        /// value is clamped, and then the editor's matching apply method is called. It returns
        /// false when the clamp leaves the value unchanged.
        /// </summary>
        private bool AdjustPanelSlider(LevelEditorController controller, PanelControl control, int direction) {
            try {
                Slider slider = control.Component as Slider;
                if (slider == null || !slider.interactable) return false;
                float range = slider.maxValue - slider.minValue;
                float step = slider.wholeNumbers ? 1f : Mathf.Max(range / 100f, 0.001f);
                float value = Mathf.Clamp(slider.value + direction * step, slider.minValue, slider.maxValue);
                if (Mathf.Abs(value - slider.value) < 0.00001f) return false;
                slider.value = value;
                ApplyEditorSlider(controller, control.FieldName);
                return true;
            } catch { return false; }
        }

        /// <summary>
        /// Calls the editor method that goes with each slider field. The six color sliders refresh
        /// the preview and recolor all notes. Sliders without a case, such as difficulty, only have
        /// their value changed.
        /// </summary>
        private static void ApplyEditorSlider(LevelEditorController controller, string fieldName) {
            switch (fieldName) {
                case "settings_sld_spacing": controller.adjustSpacing(); break;
                case "settings_sld_zoom": controller.adjustZoom(0); break;
                case "settings_sld_timesig": controller.adjustTimesig(); break;
                case "settings_sld_audiooffset": controller.adjustTimeOffset(); break;
                case "settings_sld_tromb_vol": controller.changeTrombVol(false); break;
                case "sld_dim_bg": controller.adjustCustomBGDim(); break;
                case "sld_dim_vid": controller.adjustCustomBGVidDim(); break;
                case "settings_sld_color1_r":
                case "settings_sld_color1_g":
                case "settings_sld_color1_b":
                case "settings_sld_color2_r":
                case "settings_sld_color2_g":
                case "settings_sld_color2_b":
                    controller.updateColorPreview(); controller.refreshAllNoteColors(); break;
            }
        }

        /// <summary>
        /// Calls the editor's own click handler for each known toggle field. An unknown name does
        /// nothing, and the caller still announces the state it then reads.
        /// </summary>
        private static void InvokeEditorToggle(LevelEditorController controller, string fieldName) {
            switch (fieldName) {
                case "settings_tog_autotoot": controller.clickAutoTootToggle(); break;
                case "settings_tog_customcursor": controller.clickCustomCursor(); break;
                case "settings_tog_displaytones": controller.clickToggleToneDisplay(); break;
                case "settings_tog_playsoundsonclick": controller.clickPlayTromboneOnClick(); break;
                case "settings_tog_semitonelock": controller.clickToggleSemitoneLock(); break;
                case "settings_tog_showbg": controller.clickToggleBG(); break;
                case "settings_tog_showgrid": controller.clickShowGridToggle(); break;
            }
        }

        /// <summary>
        /// Lists the controls of the open panel in a fixed order, which is also the focus order. A
        /// known private field is added only when it is active and sits inside that panel. Native
        /// actions that depend on visible path texts or buttons come next, and any other labelled
        /// buttons in the panel come last. The list is built fresh on every call.
        /// </summary>
        private List<PanelControl> GetActivePanelControls(LevelEditorController controller) {
            var result = new List<PanelControl>();
            GameObject panel = GetActivePanel(controller);
            if (panel == null) return result;
            AddPanelInput(controller, panel, result, "settings_inp_tempo");
            AddPanelInput(controller, panel, result, "settings_inp_endpoint");
            AddPanelSlider(controller, panel, result, "settings_sld_spacing");
            AddPanelSlider(controller, panel, result, "settings_sld_zoom");
            AddPanelSlider(controller, panel, result, "settings_sld_timesig");
            AddPanelSlider(controller, panel, result, "settings_sld_audiooffset");
            AddPanelInput(controller, panel, result, "settings_inp_audiooffset");
            AddPanelInput(controller, panel, result, "settings_inp_meta_fullname");
            AddPanelInput(controller, panel, result, "settings_inp_meta_shortname");
            AddPanelInput(controller, panel, result, "settings_inp_meta_genre");
            AddPanelInput(controller, panel, result, "settings_inp_meta_artist");
            AddPanelSlider(controller, panel, result, "settings_sld_meta_difficulty");
            AddPanelInput(controller, panel, result, "settings_inp_meta_year");
            AddPanelInput(controller, panel, result, "settings_inp_meta_charter");
            AddPanelInput(controller, panel, result, "settings_inp_meta_description");
            AddPanelInput(controller, panel, result, "settings_inp_meta_tracktag");
            AddPanelSlider(controller, panel, result, "settings_sld_color1_r");
            AddPanelSlider(controller, panel, result, "settings_sld_color1_g");
            AddPanelSlider(controller, panel, result, "settings_sld_color1_b");
            AddPanelSlider(controller, panel, result, "settings_sld_color2_r");
            AddPanelSlider(controller, panel, result, "settings_sld_color2_g");
            AddPanelSlider(controller, panel, result, "settings_sld_color2_b");
            AddPanelToggle(controller, panel, result, "settings_tog_autotoot");
            AddPanelToggle(controller, panel, result, "settings_tog_customcursor");
            AddPanelToggle(controller, panel, result, "settings_tog_displaytones");
            AddPanelToggle(controller, panel, result, "settings_tog_playsoundsonclick");
            AddPanelToggle(controller, panel, result, "settings_tog_semitonelock");
            AddPanelToggle(controller, panel, result, "settings_tog_showbg");
            AddPanelToggle(controller, panel, result, "settings_tog_showgrid");
            AddPanelSlider(controller, panel, result, "settings_sld_tromb_vol");
            AddPanelSlider(controller, panel, result, "sld_dim_bg");
            AddPanelSlider(controller, panel, result, "sld_dim_vid");
            // The background image actions depend on the image path text being shown in this
            // panel. Clear is offered only while its native button is visible.
            if (IsFieldInsidePanel<Text>(controller, panel, "text_bgimg_path")) {
                AddNativeAction(result, "editor_action_load_background_image", "load_background_image");
                if (IsGameObjectFieldVisibleInPanel(controller, panel, "btn_clear_bg")) AddNativeAction(result, "editor_action_clear_background_image", "clear_background_image");
            }
            if (IsFieldInsidePanel<Text>(controller, panel, "text_bgvid_path")) {
                AddNativeAction(result, "editor_action_load_background_video", "load_background_video");
                if (IsGameObjectFieldVisibleInPanel(controller, panel, "btn_clear_vid")) AddNativeAction(result, "editor_action_clear_background_video", "clear_background_video");
            }
            if (IsFieldInsidePanel<InputField>(controller, panel, "settings_inp_meta_tracktag")) AddNativeAction(result, "editor_action_generate_tracktag", "generate_tracktag");
            if (IsGameObjectFieldVisibleInPanel(controller, panel, "btn_clear_waveform")) AddNativeAction(result, "editor_action_clear_waveform", "clear_waveform");
            AddRemainingNativePanelButtons(panel, result);
            return result;
        }

        /// <summary>
        /// A native action stores its action key in FieldName and has no Component.
        /// InvokePanelNativeAction uses that key.
        /// </summary>
        private static void AddNativeAction(List<PanelControl> result, string labelKey, string action) {
            result.Add(new PanelControl { Kind = PanelControlKind.NativeAction, Label = Loc.Get(labelKey), FieldName = action });
        }

        /// <summary>
        /// True when the field holds an active component placed inside the panel. IsChildOf is also
        /// true for the panel's own transform.
        /// </summary>
        private static bool IsFieldInsidePanel<T>(LevelEditorController controller, GameObject panel, string fieldName) where T : Component {
            T value = ReadPrivateField<T>(controller, fieldName);
            return value != null && value.gameObject.activeInHierarchy && value.transform.IsChildOf(panel.transform);
        }

        private static bool IsGameObjectFieldVisibleInPanel(LevelEditorController controller, GameObject panel, string fieldName) {
            try {
                FieldInfo field = typeof(LevelEditorController).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
                GameObject value = field != null ? field.GetValue(controller) as GameObject : null;
                return value != null && value.activeInHierarchy && value.transform.IsChildOf(panel.transform);
            } catch { return false; }
        }

        private static string DescribeNativeAction(PanelControl control) {
            return null;
        }

        /// <summary>
        /// Runs a native panel action. The return value tells ActivatePanelControl whether to turn
        /// the menu off: true for the two load actions, false for the clear and generate actions,
        /// so the menu stays open after those.
        /// </summary>
        private static bool InvokePanelNativeAction(LevelEditorController controller, string action) {
            try {
                switch (action) {
                    case "load_background_image": controller.clickLoadBGImg(); return true;
                    case "clear_background_image": controller.clickClearBG(); return false;
                    case "load_background_video": controller.clickLoadBGVid(); return true;
                    case "clear_background_video": controller.clickClearBGVid(); return false;
                    case "generate_tracktag": controller.clickGenerateTrackTag(); return false;
                    case "clear_waveform": controller.clearWaveForm(true); return false;
                }
            } catch { }
            return false;
        }

        /// <summary>
        /// Adds the panel's remaining buttons. The search includes inactive objects, but only
        /// active, interactable buttons are kept, and a button already listed as a Component is
        /// skipped. The label is taken from child text, then from the tooltip, then from an image
        /// description. A button with no label is left out.
        /// </summary>
        private static void AddRemainingNativePanelButtons(GameObject panel, List<PanelControl> result) {
            try {
                if (panel == null) return;
                Button[] buttons = panel.GetComponentsInChildren<Button>(true);
                for (int i = 0; i < buttons.Length; i++) {
                    Button button = buttons[i];
                    if (button == null || !button.interactable || !button.gameObject.activeInHierarchy) continue;
                    bool exists = false;
                    for (int j = 0; j < result.Count; j++) { if (ReferenceEquals(result[j].Component, button)) { exists = true; break; } }
                    if (exists) continue;
                    string label = GameTextReader.GetTextInChildren(button.gameObject);
                    if (string.IsNullOrEmpty(label)) label = ImageButtonReader.FindTooltipText(button);
                    if (string.IsNullOrEmpty(label)) label = ImageButtonReader.Describe(button);
                    if (string.IsNullOrEmpty(label)) continue;
                    result.Add(new PanelControl { Kind = PanelControlKind.Button, Component = button, Label = label });
                }
            } catch { }
        }

        /// <summary>
        /// Inputs, sliders and toggles are all added under the same rule: the field must exist, be
        /// active in the hierarchy and sit inside the open panel.
        /// </summary>
        private static void AddPanelInput(LevelEditorController controller, GameObject panel, List<PanelControl> result, string fieldName) {
            InputField input = ReadPrivateField<InputField>(controller, fieldName);
            if (input == null || !input.gameObject.activeInHierarchy || !input.transform.IsChildOf(panel.transform)) return;
            result.Add(new PanelControl { Kind = PanelControlKind.Input, Component = input, Label = GetControlLabel(input, fieldName), FieldName = fieldName });
        }

        private static void AddPanelSlider(LevelEditorController controller, GameObject panel, List<PanelControl> result, string fieldName) {
            Slider slider = ReadPrivateField<Slider>(controller, fieldName);
            if (slider == null || !slider.gameObject.activeInHierarchy || !slider.transform.IsChildOf(panel.transform)) return;
            result.Add(new PanelControl { Kind = PanelControlKind.Slider, Component = slider, Label = GetControlLabel(slider, fieldName), FieldName = fieldName });
        }

        private static void AddPanelToggle(LevelEditorController controller, GameObject panel, List<PanelControl> result, string fieldName) {
            ButtonToggle toggle = ReadPrivateField<ButtonToggle>(controller, fieldName);
            if (toggle == null || !toggle.gameObject.activeInHierarchy || !toggle.transform.IsChildOf(panel.transform)) return;
            result.Add(new PanelControl { Kind = PanelControlKind.Toggle, Component = toggle, Label = GetControlLabel(toggle, fieldName), FieldName = fieldName });
        }

        /// <summary>
        /// Reads a non-public controller field as T. A missing field, a value of another type, or a
        /// failed read gives null.
        /// </summary>
        private static T ReadPrivateField<T>(LevelEditorController controller, string fieldName) where T : Component {
            try {
                FieldInfo field = typeof(LevelEditorController).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
                return field != null ? field.GetValue(controller) as T : null;
            } catch { return null; }
        }

        /// <summary>
        /// Takes the first non-empty, active Text under the control's parent that is not inside the
        /// control itself, so the control's own text is not used as its label. When none is found,
        /// the localized name for the field is used.
        /// </summary>
        private static string GetControlLabel(Component control, string fieldName) {
            try {
                Transform parent = control != null ? control.transform.parent : null;
                if (parent != null) {
                    Text[] texts = parent.GetComponentsInChildren<Text>(false);
                    for (int i = 0; i < texts.Length; i++) {
                        if (texts[i] == null || texts[i].transform.IsChildOf(control.transform)) continue;
                        string text = GameTextReader.GetRenderedText(texts[i].gameObject);
                        if (!string.IsNullOrEmpty(text)) return text;
                    }
                }
            } catch { }
            return FallbackControlLabel(fieldName);
        }

        /// <summary>
        /// Both audio offset controls, the slider and the input, share one label. Unknown field
        /// names get the generic control label.
        /// </summary>
        private static string FallbackControlLabel(string fieldName) {
            switch (fieldName) {
                case "settings_inp_tempo": return Loc.Get("editor_input_tempo");
                case "settings_inp_endpoint": return Loc.Get("editor_input_endpoint");
                case "settings_sld_spacing": return Loc.Get("editor_setting_spacing");
                case "settings_sld_zoom": return Loc.Get("editor_setting_zoom");
                case "settings_sld_timesig": return Loc.Get("editor_setting_timesig");
                case "settings_sld_audiooffset":
                case "settings_inp_audiooffset": return Loc.Get("editor_input_audio_offset");
                case "settings_inp_meta_fullname": return Loc.Get("editor_input_fullname");
                case "settings_inp_meta_shortname": return Loc.Get("editor_input_shortname");
                case "settings_inp_meta_genre": return Loc.Get("editor_input_genre");
                case "settings_inp_meta_artist": return Loc.Get("editor_input_artist");
                case "settings_sld_meta_difficulty": return Loc.Get("editor_setting_difficulty");
                case "settings_inp_meta_year": return Loc.Get("editor_input_year");
                case "settings_inp_meta_charter": return Loc.Get("editor_input_charter");
                case "settings_inp_meta_description": return Loc.Get("editor_input_description");
                case "settings_inp_meta_tracktag": return Loc.Get("editor_input_tracktag");
                case "settings_sld_color1_r": return Loc.Get("editor_setting_color1_red");
                case "settings_sld_color1_g": return Loc.Get("editor_setting_color1_green");
                case "settings_sld_color1_b": return Loc.Get("editor_setting_color1_blue");
                case "settings_sld_color2_r": return Loc.Get("editor_setting_color2_red");
                case "settings_sld_color2_g": return Loc.Get("editor_setting_color2_green");
                case "settings_sld_color2_b": return Loc.Get("editor_setting_color2_blue");
                case "settings_tog_autotoot": return Loc.Get("editor_setting_autotoot");
                case "settings_tog_customcursor": return Loc.Get("editor_setting_customcursor");
                case "settings_tog_displaytones": return Loc.Get("editor_setting_displaytones");
                case "settings_tog_playsoundsonclick": return Loc.Get("editor_setting_playonclick");
                case "settings_tog_semitonelock": return Loc.Get("editor_setting_semitonelock");
                case "settings_tog_showbg": return Loc.Get("editor_setting_showbg");
                case "settings_tog_showgrid": return Loc.Get("editor_setting_showgrid");
                case "settings_sld_tromb_vol": return Loc.Get("editor_setting_trombvol");
                case "sld_dim_bg": return Loc.Get("editor_setting_background_image_opacity");
                case "sld_dim_vid": return Loc.Get("editor_setting_background_video_opacity");
                default: return Loc.Get("editor_ui_control");
            }
        }

        /// <summary>
        /// Returns the first active panel in the editor's panel array, or null when none is active
        /// or the field cannot be read.
        /// </summary>
        private GameObject GetActivePanel(LevelEditorController controller) {
            try {
                if (_editorPanelsField == null) _editorPanelsField = typeof(LevelEditorController).GetField("editor_panels", BindingFlags.Instance | BindingFlags.NonPublic);
                GameObject[] panels = _editorPanelsField != null ? _editorPanelsField.GetValue(controller) as GameObject[] : null;
                if (panels == null) return null;
                for (int i = 0; i < panels.Length; i++) if (panels[i] != null && panels[i].activeInHierarchy) return panels[i];
            } catch { }
            return null;
        }

        /// <summary>
        /// Whole-number sliders are read with no decimals, other sliders with up to three. Example:
        /// 0.5 reads as "0.5" and 12 reads as "12".
        /// </summary>
        private static string SliderValue(Slider slider) {
            if (slider == null) return string.Empty;
            if (slider.wholeNumbers) return slider.value.ToString("0");
            return slider.value.ToString("0.###");
        }

        /// <summary>
        /// Looks for the current interval in a fixed list, checking only as many entries as there
        /// are time buttons. The index found is passed to clickTimeBtn and used to read a button
        /// label, so entry i is taken to match button i. Example: an interval of 0.25 is index 7
        /// when there are at least 8 buttons. No match gives -1, which blocks grid adjustment and
        /// makes the label fall back to the number.
        /// </summary>
        private static int FindCurrentIntervalIndex(LevelEditorController controller) {
            float[] defaults = { 8f, 4f, 3f, 2f, 1f, 0.5f, 1f / 3f, 0.25f, 1f / 6f, 0.125f, 1f / 12f, 0.0625f, 1f / 32f, 1f / 64f, 1f / 128f };
            int count = GetGridIntervalCount(controller);
            for (int i = 0; i < defaults.Length && i < count; i++) if (Mathf.Abs(controller.current_time_interval - defaults[i]) < 0.0001f) return i;
            return -1;
        }

        private static int GetGridIntervalCount(LevelEditorController controller) {
            return controller != null && controller.gui_btns_time != null ? controller.gui_btns_time.Length : 0;
        }

        /// <summary>
        /// Reads the label of the matching time button. Without a match or a label it falls back to
        /// the interval written as a number.
        /// </summary>
        private static string ReadGridIntervalLabel(LevelEditorController controller) {
            try {
                int index = FindCurrentIntervalIndex(controller);
                if (index >= 0 && controller.gui_btns_time != null && index < controller.gui_btns_time.Length) {
                    string text = GameTextReader.GetTextInChildren(controller.gui_btns_time[index]);
                    if (!string.IsNullOrEmpty(text)) return text;
                }
            } catch { }
            return controller != null ? controller.current_time_interval.ToString("0.###") : string.Empty;
        }

        /// <summary>
        /// Reads the jukebox's non-public volume slider and caches the field handle.
        /// </summary>
        private Slider GetVolumeSlider(LEJukeboxController jukebox) {
            if (jukebox == null) return null;
            if (_volumeSliderField == null) _volumeSliderField = typeof(LEJukeboxController).GetField("jukebox_sld_volume", BindingFlags.Instance | BindingFlags.NonPublic);
            return _volumeSliderField != null ? _volumeSliderField.GetValue(jukebox) as Slider : null;
        }

        /// <summary>
        /// Prefers the jukebox's own volume text, then the slider as a percentage, and finally the
        /// empty label.
        /// </summary>
        private string ReadVolume(LEJukeboxController jukebox) {
            try {
                if (jukebox == null) return Loc.Get("editor_empty");
                if (_volumeTextField == null) _volumeTextField = typeof(LEJukeboxController).GetField("text_volume_level", BindingFlags.Instance | BindingFlags.NonPublic);
                Text text = _volumeTextField != null ? _volumeTextField.GetValue(jukebox) as Text : null;
                string value = text != null ? GameTextReader.GetRenderedText(text.gameObject) : null;
                if (!string.IsNullOrEmpty(value)) return value;
                Slider slider = GetVolumeSlider(jukebox);
                return slider != null ? GameTextReader.GetSliderPercent(slider) : Loc.Get("editor_empty");
            } catch { return Loc.Get("editor_empty"); }
        }

        /// <summary>
        /// Speed is audio_pitch with one decimal and an "x" suffix. Example: 0.5 reads as "0.5x".
        /// </summary>
        private static string ReadSpeed(LEJukeboxController jukebox) {
            if (jukebox == null) return string.Empty;
            return jukebox.audio_pitch.ToString("0.0") + "x";
        }

        /// <summary>
        /// Counts the button as available only when it is active and its y scale is at least 0.95.
        /// This test decides whether the Alt+H hotkey, the menu command and the track information
        /// action are offered.
        /// </summary>
        private static bool IsHighScoreButtonAvailable(LevelEditorController controller) {
            try {
                FieldInfo field = typeof(LevelEditorController).GetField("btn_highscore", BindingFlags.Instance | BindingFlags.NonPublic);
                GameObject button = field != null ? field.GetValue(controller) as GameObject : null;
                return button != null && button.activeInHierarchy && button.transform.localScale.y >= 0.95f;
            } catch { return false; }
        }

        /// <summary>
        /// Offers the workshop upload only while its button is shown and interactable.
        /// </summary>
        private static bool WorkshopAvailable(LevelEditorController controller) {
            try {
                FieldInfo field = typeof(LevelEditorController).GetField("btn_steamworkshop", BindingFlags.Instance | BindingFlags.NonPublic);
                Button button = field != null ? field.GetValue(controller) as Button : null;
                return button != null && button.gameObject.activeInHierarchy && button.interactable;
            } catch { return false; }
        }

        /// <summary>
        /// Reads and unboxes the non-public autotoot flag. A missing field, a null controller or a
        /// failed cast all give false.
        /// </summary>
        private static bool IsAutoTootEnabled(LevelEditorController controller) {
            try {
                FieldInfo field = typeof(LevelEditorController).GetField("autotoot_active", BindingFlags.Instance | BindingFlags.NonPublic);
                return field != null && controller != null && (bool)field.GetValue(controller);
            } catch { return false; }
        }

        /// <summary>
        /// The order of the values here does not set the menu order. BuildGroups decides which
        /// groups are listed and in what order.
        /// </summary>
        private enum BrowseGroup {
            Root,
            Playback,
            Project,
            Panels,
            Timeline,
            Create,
            SelectedObject,
            Selection,
            Information,
            PianoRecorder,
            ExitHelp
        }

        /// <summary>
        /// The order must match the modulo-4 cycling in HandleEventChainActions. Back is index 3
        /// and is handled by the default branches.
        /// </summary>
        private enum ChainAction { Insert, Rename, Delete, Back }

        /// <summary>
        /// These values are identifiers only. Menu order comes from BuildCommands, and the same
        /// command can appear in more than one group.
        /// </summary>
        private enum Command {
            NewTrack, LoadTrack, SaveTrack, SaveAs, Package, PlayTest, Workshop, Quit, Help,
            Panels, LoadAudio, PlayPause, Rewind, FastForward, ToggleSpeed, ToggleMute,
            BackingVolume, ToggleAutoToot, ToggleTromboneMute, ToggleTooltip,
            PreviousNote, NextNote, CalculateHighScore, GridInterval, TrackInfo,
            DeleteBetweenSelectionMarkers, TimelineObjects,
            NewNoteAtPlayhead, NewLyricAtPlayhead, NewBackgroundEventAtPlayhead,
            NewImprovZoneAtPlayhead, EditSelectedLyric, EditSelectedBackgroundEvent, Undo,
            MoveSelectedNoteEarlier, MoveSelectedNoteLater, LowerSelectedNotePitch,
            RaiseSelectedNotePitch, DeleteSelectedNote, ToggleSelectedNoteDetails,
            EditSelectedNoteLength,
            LowerSelectedNoteEndPitch, RaiseSelectedNoteEndPitch,
            MoveSelectedImprovZoneEarlier, MoveSelectedImprovZoneLater,
            ShortenSelectedImprovZone, LengthenSelectedImprovZone,
            MoveSelectedLyricEarlier, MoveSelectedLyricLater,
            DeleteSelectedLyric, MoveSelectedBackgroundEventEarlier,
            MoveSelectedBackgroundEventLater, DeleteSelectedBackgroundEvent,
            DeleteSelectedImprovZone, OpenCopyMenu,
            SetSelectionStart, SetSelectionEnd, ClearSelection,
            MovePlayheadToSelectedObject, PlayheadPosition,
            SelectionInformation, EventChains, PianoRecorder
        }

        /// <summary>
        /// Button entries carry a Component, native actions carry an action key in FieldName
        /// instead, and the other kinds carry both.
        /// </summary>
        private enum PanelControlKind { Button, Input, Slider, Toggle, NativeAction }
        /// <summary>
        /// None means no prompt is open. Every other value routes Enter in HandlePrompt to its own
        /// action.
        /// </summary>
        private enum PromptKind { None, ChainName, ChainRename, ChainMultiplier, JumpBeat }

        /// <summary>
        /// One merged timeline row. Kind is the 0 to 3 code from RebuildUnifiedTimeline, Index is
        /// the position in that kind's editor list, and Beat is the sort key.
        /// </summary>
        private sealed class TimelineEntry {
            public int Kind;
            public int Index;
            public float Beat;
        }

        /// <summary>
        /// One listed panel control, with the component to act on, its spoken label, and the
        /// controller field name or native action key used to dispatch it.
        /// </summary>
        private sealed class PanelControl {
            public PanelControlKind Kind;
            public Component Component;
            public string Label;
            public string FieldName;
        }

        /// <summary>
        /// A statistic row names a non-public Text field and its label key. The calculate row has
        /// no field and sets IsCalculateAction instead.
        /// </summary>
        private sealed class TrackInfoEntry {
            public string FieldName;
            public string LabelKey;
            public bool IsCalculateAction;
        }

        /// <summary>
        /// Cleared and refilled on every rebuild, never replaced, so timeline indices refer to the
        /// latest rebuild.
        /// </summary>
        private readonly List<TimelineEntry> _unifiedEntries = new List<TimelineEntry>();
        /// <summary>
        /// Replaced with a fresh list from EditorEventChainStore whenever chains are saved, renamed
        /// or deleted, and emptied by Reset.
        /// </summary>
        private List<string> _chainNames = new List<string>();

    }
}
