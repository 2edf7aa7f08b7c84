/*
 * Each test loads the editor scene, builds only the editor objects it needs, and wires them into
 * private fields with Set. It then drives the mod with key taps and frames, and checks both what
 * was spoken and how the editor's state changed. The Editor helper fixes the tempo at 120 BPM, so
 * a beat lasts 0.5 s, and many expected strings are built by halving beats. Btn and Row give the
 * mod's readers the layout a real scene would: buttons ordered by height, and each control paired
 * with its label in a row. Tests that write files use a fresh temporary folder and delete it after
 * their last assertion.
 */
using System;
using System.IO;
using TromboneChampAccessibility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Drag = LEHorizontalDragHandler.draggableType;

namespace Tests
{
    /// <summary>The level editor: the mod's editor handlers over the stand-in editor.</summary>
    public class EditorTests : ModTest
    {
        /// <summary>
        /// Creates the named object through Obj, under parent when one is given, and returns a new
        /// component of type T on it. Nearly every fixture in these tests is built this way.
        /// </summary>
        static T Add<T>(string name, GameObject parent = null) where T : Component => Obj(name, parent).AddComponent<T>();

        /// <summary>
        /// The readers under test speak Text components, so this one helper makes both visible
        /// captions and the strings the tests later expect to hear.
        /// </summary>
        static Text Label(string text, GameObject parent)
        {
            Text t = Add<Text>("Text", parent);
            t.text = text;
            return t;
        }

        /// <summary>A button wired (as the scene's inspector would) to an editor method; y orders it on screen.</summary>
        static Button Btn(GameObject parent, float y, UnityEngine.Object target, string method, object arg = null)
        {
            // The button's object is named after the wired method, so every button in a dialog
            // gets a distinct name.
            Button b = Add<Button>(method, parent);
            // Only height sets the reading order. In the package dialog the path field sits at 10,
            // Change path at 5 and Cancel at 0, so DownArrow visits them in that order.
            b.transform.position = new Vector3(0f, y, 0f);
            // The runtime type of arg picks the overload: an int or a string adds a one-argument
            // persistent listener, and anything else, null included, adds a listener with no
            // argument. The handlers can then see the target and method, just as with inspector
            // wiring.
            if (arg is int i) b.onClick.AddPersistentListener(target, method, i);
            else if (arg is string s) b.onClick.AddPersistentListener(target, method, s);
            else b.onClick.AddPersistentListener(target, method);
            return b;
        }

        /// <summary>Each of these was spoken, among whatever else was.</summary>
        static void AssertSaid(params string[] texts)
        {
            // Each text is checked on its own and order is ignored. A failure message lists
            // everything spoken, joined by " | ", so the log shows what was said instead.
            foreach (string t in texts) Assert.True(Said(t), "not spoken: " + t + "\nspoken: " + string.Join(" | ", Spoken));
        }

        /// <summary>A control on a row of its own beside its label.</summary>
        static T Row<T>(string label, GameObject parent) where T : Component
        {
            // The row holds the label and then the control, whose object takes the label's name.
            // The workshop test relies on this pairing when it expects "Title" and later "Title:
            // My chart".
            GameObject row = Obj(label + "Row", parent);
            Label(label, row);
            return Add<T>(label, row);
        }

        /// <summary>
        /// The modifier stays down for every tapped key. One frame after the release lets the
        /// chord's effect settle before the caller asserts.
        /// </summary>
        static void Hold(KeyCode modifier, params KeyCode[] keys)
        {
            Engine.Press(modifier);
            Tap(keys);
            Engine.Release(modifier);
            Frames(1);
        }

        /// <summary>The editor scene at 120 BPM, 32 beats long, with one-beat notes at the given beats.</summary>
        static LevelEditorController Editor(params float[] noteBeats)
        {
            // The controller is added only after the scene loads, so it belongs to the editor
            // scene.
            SceneManager.LoadScene("leveleditor");
            LevelEditorController c = Add<LevelEditorController>("LevelEditor");
            c.lvl_tempo = 120f;
            c.lvl_endpoint = 32f;
            c.jukebox_script = Add<LEJukeboxController>("Jukebox");
            c.pointer_rect = Add<RectTransform>("Pointer");
            foreach (float beat in noteBeats)
                c.createNewNote(c.convertBeatToXpos(beat), c.convertBeatToXpos(1f), 0f, 0f, true, false, false);
            return c;
        }

        static string TempLevel()
        {
            // A GUID-named folder keeps each call apart from other runs. Only the folder is
            // created; the .tmb path is returned without a file.
            string dir = Path.Combine(Path.GetTempPath(), "editortests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "level.tmb");
        }

        // Readouts of the track, selection, playhead, playback, grid, feedback and settings.
        [Fact]
        public void Readouts_follow_the_editor()
        {
            // Two notes on a 32-beat track at 120 BPM give the track info below: 2 notes, 32.0
            // beats and 16.0 seconds.
            LevelEditorController c = Editor(0f, 2f);
            // The undo popup starts hidden. Its label is the text the Ctrl+Z step later expects to
            // hear.
            GameObject undo = Obj("UndoPopup", null, false);
            Set(c, "undo_popup", undo);
            Set(c, "txt_undo_popup", Label("Undid improv zone", undo));
            // The score and filename labels start with placeholders and are filled in near the
            // end, so their readouts are tested on a change.
            Text srank = Label("---", null), absmax = Label("---", null), file = Label("", null);
            Set(c, "val_info_maxscore_srank", srank);
            Set(c, "val_info_maxscore_absmax", absmax);
            Set(c.jukebox_script, "txt_filename", file);
            // A 0–10 slider at 1. It is set to 3 later, and the zoom readout is expected to speak
            // "3".
            Slider zoom = Add<Slider>("Zoom");
            zoom.maxValue = 10f;
            zoom.value = 1f;
            Set(c, "settings_sld_zoom", zoom);
            Frames(1);
            AssertSaid(Loc.Get("editor_opened"));
            AssertSaid(Loc.Get("editor_track_info", 2, "32.0", "16.0"));

            // Selects note 1 of 2. Its one-beat length at 120 BPM shows as 0.50 s in the readout,
            // and its pitch name is the one for y 0.
            c.selectNextNote(1);
            Frames(1);
            AssertSaid(Loc.Get("editor_note_info", 1, 2, "0.00", "0.50", "0") + ". " + NoteNames.FromY(0f));
            // One pitch step up; the expected name for y 13.75 implies a step of 13.75 units.
            Call(c, "changeNotePitch", 1);
            Frames(1);
            AssertSaid(NoteNames.FromY(13.75f));

            // An improv zone from beat 4 lasting 2 beats runs from 2 to 3 seconds at 120 BPM.
            Call(c, "createNewImprovZone", 4f, 2f, true);
            // Selecting by draggable type and index reads the zone count and then its details:
            // zone 1 of 1, beats 4.00 and 2.00, seconds 2.00 to 3.00.
            c.selectDraggableObject(Drag.IMPROVZONE, 0);
            Frames(1);
            AssertSaid(Loc.Get("editor_improvzone_count", 1));
            AssertSaid(Loc.Get("editor_improvzone_info", 1, 1, "4.00", "2.00", "2.00", "3.00"));

            // RightArrow moves the playhead one beat, from 0 to 1, which is read with its 0.5 s.
            Tap(KeyCode.RightArrow);
            Frames(1);
            Assert.Equal(1f, c.current_beat);
            AssertSaid(Loc.Get("editor_beat", "1.0", "0.5"));

            // Space toggles the jukebox. The spoken pair is the control's name followed by the new
            // state.
            Tap(KeyCode.Space);
            Assert.True(c.jukebox_script.playing);
            AssertSaid(Loc.Get("editor_ui_play_audio"), Loc.Get("editor_playing"));
            Tap(KeyCode.Space);
            AssertSaid(Loc.Get("editor_ui_pause_audio"), Loc.Get("editor_stopped"));

            // Time button 5 gives a grid of 0.500, as the expected readout shows.
            c.clickTimeBtn(5);
            Frames(1);
            AssertSaid(Loc.Get("editor_grid", "0.500"));

            // Ctrl+Z removes the improv zone. The popup's text and the new zone count of 0 are
            // both spoken.
            Hold(KeyCode.LeftControl, KeyCode.Z);
            Assert.Empty(c.list_allimprovzones);
            AssertSaid("Undid improv zone", Loc.Get("editor_improvzone_count", 0));

            // All five changes happen before one frame, so each readout must pick up its own
            // change even when several change together.
            srank.text = "9000";
            absmax.text = "12000";
            c.jukebox_script.audio_loaded = true;
            file.text = "song.ogg";
            c.toggleAutoToot();
            zoom.value = 3f;
            Frames(1);
            AssertSaid(Loc.Get("editor_maximum_score", "9000", "12000"));
            AssertSaid(Loc.Get("editor_audio_file", "song.ogg"));
            AssertSaid(Loc.Get("editor_autotoot", Loc.Get("toggle_on")), Loc.Get("editor_zoom", "3"));
        }

        // Modal windows, the package dialog, the lyric and background-event popups, the copy menu
        // and the editor's own text fields.
        [Fact]
        public void Dialogs_and_popups_are_read_and_driven()
        {
            // One note is enough for Ctrl+O to ask for confirmation before unloading.
            LevelEditorController c = Editor(0f);
            GameObject modal = Obj("Modal", null, false);
            // Eleven hidden windows under a hidden modal. Window 2 holds the unload question and
            // window 5 holds the package dialog.
            var windows = new GameObject[11];
            for (int i = 0; i < windows.Length; i++) windows[i] = Obj("Window" + i, modal, false);
            Label("Unload the current level?", windows[2]);
            InputField path = Add<InputField>("PackagePath", windows[5]);
            path.text = "/levels/out";
            path.transform.position = new Vector3(0f, 10f, 0f);
            Btn(windows[5], 5f, c, "clickChangePackagePath");
            Btn(windows[5], 0f, c, "clickModalCancel");
            Set(c, "modal_fullobj", modal);
            Set(c, "modal_windows", windows);
            // One lyric at beat 1 reading "la"; the popup later edits it.
            c.createNewLyric(1f, "la", true);
            GameObject lyricPopup = Obj("LyricPopup", null, false);
            InputField lyricField = Add<InputField>("LyricField", lyricPopup);
            Set(c, "popup_lyric", lyricPopup);
            Set(c, "lyric_inputfield", lyricField);
            // One background event at beat 2, one beat long, for the category popup to change.
            Call(c, "createNewBGEvent", 2f, 1f, true);
            GameObject bgPopup = Obj("BGEventPopup", null, false);
            Btn(bgPopup, 0f, c, "clickBGEventCategory", 2);
            Set(c, "popup_bgevent", bgPopup);
            GameObject copy = Obj("CopyMenu", null, false);
            // In the copy menu, Set selection start sits at y 0 and Copy notes at -1, so one
            // DownArrow goes from the first to the second.
            Btn(copy, 0f, c, "setSelectionMarker", 0);
            Btn(copy, -1f, c, "tryToCopy", "notes");
            Set(c, "menu_copy", copy);
            // A text field outside any popup, standing for the editor's own settings inputs.
            InputField tempo = Add<InputField>("Tempo");
            tempo.text = "120";
            Set(c, "settings_inp_tempo", tempo);
            Frames(1);

            // Ctrl+O with notes on the timeline asks first; Escape cancels.
            Hold(KeyCode.LeftControl, KeyCode.O);
            AssertSaid("Unload the current level?");
            Tap(KeyCode.Escape);
            // Escape closes the modal without loading anything.
            Assert.False(modal.activeSelf);
            Assert.False(c.load_opened);

            c.clickPackageLevel();
            // Two frames pass before the dialog's first control, the path field, is read with its
            // label and text.
            Frames(2);
            AssertSaid(Loc.Get("editor_ui_input", Loc.Get("editor_package_path"), "/levels/out"));
            // Down to Change path, down to Cancel, and Enter runs Cancel, which closes the modal.
            Tap(KeyCode.DownArrow);
            AssertSaid(Loc.Get("editor_package_change_path"));
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Assert.False(modal.activeSelf);

            // Clicking the lyric opens its popup. Changing "la" to "la la" speaks only the added "
            // la".
            c.clickedDraggableObject(Drag.LYRIC, 0);
            Frames(1);
            lyricField.text = "la la";
            Frames(1);
            Assert.Contains(" la", Spoken);
            // Enter writes the field's text into the lyric and closes the popup.
            Tap(KeyCode.Return);
            Assert.Equal("la la", c.list_alllyrics[0]._lyrictext);
            Assert.False(lyricPopup.activeSelf);

            c.clickedDraggableObject(Drag.BGEVENT, 0);
            Frames(1);
            AssertSaid(Loc.Get("editor_bgevent_popup"), Loc.Get("editor_bgevent_category"));
            // A digit key picks a category directly and closes the popup.
            Tap(KeyCode.Keypad3);
            Assert.Equal(3, c.list_allbgevents[0]._eventtype);
            Assert.False(bgPopup.activeSelf);

            c.clickCopyButton();
            Frames(1);
            AssertSaid(Loc.Get("editor_copy_set_selection_start"));
            // Enter on the first copy-menu item places selection marker 0, which shows its object.
            Tap(KeyCode.Return);
            Assert.True(c.list_allselectionmarkers[0]._obj.activeSelf);
            Tap(KeyCode.DownArrow);
            AssertSaid(Loc.Get("editor_copy_notes"));
            Tap(KeyCode.Return);
            // last_copy records the string argument of the button that ran.
            Assert.Equal("notes", c.last_copy);
            Tap(KeyCode.Escape);
            Assert.False(copy.activeSelf);

            // Focusing the field reads its label and value. Replacing "120" with "140" speaks the
            // changed character "4", and Enter commits 140.
            tempo.ActivateInputField();
            Frames(1);
            AssertSaid(Loc.Get("editor_ui_input", Loc.Get("editor_input_tempo"), "120"));
            tempo.text = "140";
            Frames(1);
            Assert.Contains("4", Spoken);
            Tap(KeyCode.Return);
            Assert.Equal(140f, c.lvl_tempo);
        }

        // Browse mode's groups, commands, the timeline, a prompt and the extra shortcuts.
        [Fact]
        public void Browse_mode_reads_and_runs_commands()
        {
            LevelEditorController c = Editor(0f, 2f);
            GameObject panel = Obj("SettingsPanel", null, false);
            LEGUITab tab = Add<LEGUITab>("SettingsTab");
            Label("Settings", tab.gameObject);
            Slider zoom = Row<Slider>("Zoom", panel);
            zoom.maxValue = 10f;
            zoom.value = 1f;
            Set(c, "editor_tab_scripts", new[] { tab });
            Set(c, "editor_panels", new[] { panel });
            Set(c, "settings_sld_zoom", zoom);
            Frames(1);
            // F6 turns browse mode on and starts on the playback group.
            Tap(KeyCode.F6);
            AssertSaid(Loc.Get("editor_ui_mode_on"), Loc.Get("editor_ui_group_playback"));
            // Two DownArrows and Enter reach the panel list, where the Settings tab is read by its
            // label.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_ui_panel", "Settings"));
            // Enter opens the panel and activates its tab, then reads the panel's controls from
            // the zoom row.
            Tap(KeyCode.Return);
            Assert.True(panel.activeSelf && tab.tab_activated);
            AssertSaid(Loc.Get("editor_ui_panel_controls"), Loc.Get("editor_ui_value", "Zoom", "1"));
            // RightArrow moves the 0–10 slider one step, from 1 to 1.1, and the editor's zoom
            // follows; the check is to three decimal places.
            Tap(KeyCode.RightArrow);
            Assert.Equal(1.1f, c.zoom, 3);
            // Two Escapes back out to the group list, and DownArrow reaches the timeline group.
            Tap(KeyCode.Escape);
            Tap(KeyCode.Escape);
            Tap(KeyCode.DownArrow);
            AssertSaid(Loc.Get("editor_ui_group_timeline"));
            // The first Enter opens the group and the second opens its note list, which starts on
            // note 1 of 2.
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_timeline_note", 1, 2, "0.00", "0.50", "0"));
            // Enter on the second note selects it, so the selected index is 1.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Assert.Equal(1, c.currently_selected_note_index);
            Tap(KeyCode.Escape);
            // The jump prompt opens holding "0". Backspace and 8 make it 8, and Enter moves the
            // playhead to beat 8, read as 4.00 s.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_ui_input", Loc.Get("editor_jump_beat_prompt"), "0"));
            Tap(KeyCode.Backspace);
            Tap(KeyCode.Alpha8);
            Tap(KeyCode.Return);
            Assert.Equal(8f, c.current_beat);
            AssertSaid(Loc.Get("editor_ui_playhead_position", "8", "4.00"));
            Tap(KeyCode.Return);
            // Clearing what was spoken means the check below needs the playhead item to be spoken
            // again after the cancel.
            Spoken.Clear();
            Tap(KeyCode.Escape);
            Heard(Loc.Get("editor_ui_playhead_position", "8", "4.00")); // a cancelled prompt goes back to its item

            // Ctrl+S, F7 and F8 keep their shortcuts in browse mode; F8 leaves it for the piano recorder.
            Hold(KeyCode.LeftControl, KeyCode.S);
            // Ctrl+S still reaches the editor's save.
            Assert.Equal(1, c.last_save_click);
            // F7 moves the playhead to beat 2, where the second note starts.
            Tap(KeyCode.F7);
            Assert.Equal(2f, c.current_beat);
            // The first Escape leaves the open group and the second turns browse mode off.
            Tap(KeyCode.Escape);
            Tap(KeyCode.Escape);
            AssertSaid(Loc.Get("editor_ui_mode_off"));
            Tap(KeyCode.F6);
            Tap(KeyCode.F8);
            AssertSaid(Loc.Get("editor_piano_mode_on"));

            // The stats view's playback group ends with the tooltips: it offers no creation commands.
            Tap(KeyCode.Escape);
            Tap(KeyCode.F6);
            // The state is set directly to STATS, without opening the stats view.
            c.current_editor_state = LevelEditorController.editorstates.STATS;
            Tap(KeyCode.Return);
            Spoken.Clear();
            // UpArrow from the group's first item lands on its last item, the tooltip toggle, so
            // there are no creation commands in this view.
            Tap(KeyCode.UpArrow);
            Heard(Loc.Get("editor_ui_toggle_tooltip"));
        }

        // The piano recorder.
        [Fact]
        public void Piano_recorder_records_selects_deletes_and_undoes()
        {
            // One note at beat 8, for the recorder's note list to read and for Delete and undo to
            // act on.
            LevelEditorController c = Editor(8f);
            Frames(1);
            Tap(KeyCode.F8);
            AssertSaid(Loc.Get("editor_piano_mode_on"), Loc.Get("editor_piano_mode_help"));
            // DownArrow reads note 1 of 1: beat 8, length 1 and its pitch name.
            Tap(KeyCode.DownArrow);
            AssertSaid(Loc.Get("editor_piano_note", 1, 1, "8", "1", NoteNames.FromY(0f)));
            // Delete removes the note and Ctrl+Z brings it back.
            Tap(KeyCode.Delete);
            Assert.Empty(c.list_allnotes);
            Hold(KeyCode.LeftControl, KeyCode.Z);
            Assert.Single(c.list_allnotes);

            // Alpha1 is the centre key; held for half a second at 120 BPM it records about one beat.
            Engine.Press(KeyCode.Alpha1);
            Frames(31);
            Engine.Release(KeyCode.Alpha1);
            Frames(1);
            AssertSaid(NoteNames.FromY(0f));
            // The recorded note starts at beat 0 but sits at index 1, after the restored note. The
            // length range allows for frame timing.
            SingleNoteController recorded = c.list_allnotes[1].note_controller;
            Assert.Equal(0f, recorded.val_startpos);
            Assert.InRange(recorded.val_length, 0.95f, 1.05f);

            float beat = c.current_beat;
            // RightArrow adds exactly one beat to wherever recording left the playhead. The
            // readout gives the beat to three decimals and the seconds as beat / 2.
            Tap(KeyCode.RightArrow);
            Assert.Equal(beat + 1f, c.current_beat);
            AssertSaid(Loc.Get("editor_ui_playhead_position", c.current_beat.ToString("0.###"), (c.current_beat / 2f).ToString("F2")));
            Tap(KeyCode.Escape);
            AssertSaid(Loc.Get("editor_piano_mode_off"));
            // After re-entering piano mode with audio loaded, F9 starts a preview playback.
            Tap(KeyCode.F8);
            c.jukebox_script.audio_loaded = true;
            Tap(KeyCode.F9);
            Assert.True(c.jukebox_script.playing);
            AssertSaid(Loc.Get("editor_piano_preview"));
        }

        // During playback with auto-toot off the arrows steer the pointer and hold the mouse back.
        [Fact]
        public void Arrows_steer_the_pointer_during_playback()
        {
            LevelEditorController c = Editor(0f);
            Frames(1);
            // Space starts playback with auto-toot off.
            Tap(KeyCode.Space);
            // Holding UpArrow for 30 frames raises the pointer to about 15 while x stays at 60.
            // Releasing the key drops it back to 0.
            Engine.Press(KeyCode.UpArrow);
            Frames(30);
            Assert.InRange(c.pointer_rect.anchoredPosition.y, 14f, 16f);
            Assert.Equal(60f, c.pointer_rect.anchoredPosition.x);
            Engine.Release(KeyCode.UpArrow);
            Frames(1);
            Assert.Equal(0f, c.pointer_rect.anchoredPosition.y);

            // With auto-toot on, the held arrow no longer moves the pointer.
            c.toggleAutoToot();
            Engine.Press(KeyCode.UpArrow);
            Frames(10);
            Engine.Release(KeyCode.UpArrow);
            Assert.Equal(0f, c.pointer_rect.anchoredPosition.y);
        }

        // Event chains saved beside the level, listed, inserted, renamed and deleted.
        [Fact]
        public void Event_chains_are_saved_inserted_renamed_and_deleted()
        {
            LevelEditorController c = Editor(0f, 1f);
            string level = TempLevel();
            // Chains are stored in a folder beside the level file.
            string chains = Path.Combine(Path.GetDirectoryName(level), ".TromboneChampAccessibility", "EventChains");
            Set(c, "save_filepath", level);
            // Marker -2 at beat 0 and marker -1 at beat 2 select the notes at beats 0 and 1. The
            // playhead is then left at beat 4.
            c.setSelectionMarker(-2);
            c.current_beat = 2f;
            c.setSelectionMarker(-1);
            c.current_beat = 4f;
            Frames(1);
            Tap(KeyCode.F6);
            // Six DownArrows and Enter open the chains group. Two more DownArrows and Enter reach
            // Save.
            for (int i = 0; i < 6; i++) Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_chain_save"));
            // Enter opens the name prompt, "ab" is typed and Enter saves both notes as ab.json.
            Tap(KeyCode.Return);
            Tap(KeyCode.A);
            Tap(KeyCode.B);
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_chain_saved", "ab", 2));
            Assert.True(File.Exists(Path.Combine(chains, "ab.json")));
            // UpArrow then DownArrow brings the cursor back onto the new chain, which offers its
            // menu.
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.DownArrow);
            AssertSaid(Loc.Get("editor_chain_menu", "ab"));

            // Inserted at the playhead (beat 4) at double speed.
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            Tap(KeyCode.Backspace);
            Tap(KeyCode.Alpha2);
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_chain_inserted", "ab", 2));
            Assert.Equal(4, c.list_allnotes.Count);
            Assert.Equal(4.5f, c.list_allnotes[3].note_controller.val_startpos);
            // Speed 2 halves offsets and lengths. The note one beat into the chain lands at 4 +
            // 1/2 = 4.5 and lasts 0.5.
            Assert.Equal(0.5f, c.list_allnotes[3].note_controller.val_length);

            // Rename's prompt holds the old name, so typing C gives "abc". The file is renamed,
            // not copied.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.C);
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_chain_renamed", "abc"));
            Assert.True(File.Exists(Path.Combine(chains, "abc.json")));
            Assert.False(File.Exists(Path.Combine(chains, "ab.json")));

            // The menu is reopened, and two DownArrows reach Delete, which asks before removing
            // the file.
            Tap(KeyCode.Return);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_chain_confirm_delete", "abc"));
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_chain_deleted", "abc"));
            Assert.False(File.Exists(Path.Combine(chains, "abc.json")));
            Directory.Delete(Path.GetDirectoryName(level), true);
        }


        // The workshop uploader's form, its fields, the file browser hand-over, an error, Upload and Close.
        [Fact]
        public void Workshop_uploader_form_is_read_edited_and_submitted()
        {
            LevelEditorController c = Editor();
            // The uploader's window starts hidden with a caption label, and each form field is a
            // labelled row.
            SteamWorkshopUploader u = Add<SteamWorkshopUploader>("Uploader");
            GameObject window = Obj("Window", null, false);
            Label("Upload to the workshop", window);
            InputField folder = Row<InputField>("Folder", window);
            InputField title = Row<InputField>("Title", window);
            Dropdown visibility = Row<Dropdown>("Visibility", window);
            visibility.options.Add(new Dropdown.OptionData("Public"));
            visibility.options.Add(new Dropdown.OptionData("Private"));
            // The caption shows the option chosen at the start.
            Label("Public", visibility.gameObject); // the caption shows the chosen option
            // The mature check's active state stands for the toggle, so it starts off.
            GameObject mature = Obj("MatureCheck", window, false);
            // An error popup with its message, hidden until the test shows it.
            GameObject error = Obj("UserError", null, false);
            Label("A title is needed", error);
            Set(u, "fullwindow_obj", window);
            Set(u, "field_trackfolder", folder);
            Set(u, "field_itemtitle", title);
            Set(u, "field_visibility", visibility);
            Set(u, "mature_check", mature);
            Set(u, "btn_submit", Add<Button>("Submit", window));
            Set(u, "btn_close_primary", Obj("Close", window));
            Set(u, "popup_usererror_go", error);
            Frames(1);
            // Opening the uploader reads the window's caption and then the first field, the
            // content folder.
            c.openWorkshopUploader();
            Frames(1);
            AssertSaid("Upload to the workshop", Loc.Get("workshop_upload_content_folder"));

            // The content folder is chosen in the file browser (Select picks the open folder), then the form is back.
            Tap(KeyCode.Return);
            // Two UpArrows reach Select, which picks the folder the browser has open. The field
            // then holds an existing directory.
            Assert.True(SimpleFileBrowser.FileBrowser.IsOpen);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.Return);
            Assert.False(SimpleFileBrowser.FileBrowser.IsOpen);
            Assert.True(Directory.Exists(folder.text));

            Tap(KeyCode.DownArrow);
            Tap(KeyCode.DownArrow);
            AssertSaid("Title");
            Tap(KeyCode.Return);
            // While the field has focus, W and Space go into the text and do not toggle the
            // waveform or playback.
            Tap(KeyCode.W); // typed into the field, not editor shortcuts
            Tap(KeyCode.Space);
            Assert.False(c.waveform_shown || c.jukebox_script.playing);
            title.text = "My chart";
            Label("My chart", title.gameObject); // the field shows its text
            Frames(1);
            AssertSaid("My chart");
            // Enter leaves the field, which then reads as label and value.
            Tap(KeyCode.Return);
            Assert.Equal(0, u.last_parsed_desc);
            Assert.False(title.isFocused);
            AssertSaid("Title: My chart");

            Tap(KeyCode.DownArrow);
            // RightArrow moves the dropdown to its second option, Private.
            Tap(KeyCode.RightArrow);
            Assert.Equal(1, visibility.value);
            AssertSaid("Visibility: Private");
            Tap(KeyCode.DownArrow);
            // Enter toggles the mature check on.
            Tap(KeyCode.Return);
            Assert.True(mature.activeSelf);
            AssertSaid(Loc.Get("workshop_upload_mature") + ": " + Loc.Get("toggle_on"));

            // A popup that appears is read out, and Enter dismisses it.
            error.SetActive(true);
            Frames(1);
            AssertSaid("A title is needed");
            Tap(KeyCode.Return);
            Assert.False(error.activeSelf);

            // DownArrow and Enter run Upload, and Escape closes the whole window.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Assert.True(u.upload_clicked);
            Tap(KeyCode.Escape);
            Assert.False(window.activeSelf);
        }

        // Ctrl+O opens the file browser on the level's folder; picking a file loads it.
        [Fact]
        public void Ctrl_O_loads_a_level_through_the_file_browser()
        {
            LevelEditorController c = Editor();
            string level = TempLevel();
            string dir = Path.GetDirectoryName(level);
            // The level's folder holds song.tmb and a subfolder, so the browser lists both a
            // folder and a file.
            File.WriteAllText(Path.Combine(dir, "song.tmb"), "{}");
            Directory.CreateDirectory(Path.Combine(dir, "old"));
            Set(c, "save_filepath", level);
            Frames(1);
            Hold(KeyCode.LeftControl, KeyCode.O);
            // The browser opens on the level's folder with Back as its first item. Three UpArrows
            // reach song.tmb.
            AssertSaid(Loc.Get("filebrowser_back"));
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.UpArrow);
            AssertSaid("song.tmb");
            Tap(KeyCode.Return);
            Assert.Equal(Path.Combine(dir, "song.tmb"), c.loaded_level_path);
            Assert.False(SimpleFileBrowser.FileBrowser.IsOpen);
            Directory.Delete(dir, true);
        }

        // Browse mode's "delete between selection markers" runs the editor's delete on Enter.
        [Fact]
        public void Delete_between_markers_runs_from_browse_mode()
        {
            // Notes at beats 0, 1 and 5 with a selection from 0 to 2, so only the note at beat 5
            // should survive.
            LevelEditorController c = Editor(0f, 1f, 5f);
            c.setSelectionMarker(-2);
            c.current_beat = 2f;
            c.setSelectionMarker(-1);
            Frames(1);
            Tap(KeyCode.F6);
            // Five DownArrows and Enter open the group; UpArrow from its first item reaches the
            // delete command.
            for (int i = 0; i < 5; i++) Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.UpArrow);
            AssertSaid(Loc.Get("editor_ui_delete_selection"));
            Tap(KeyCode.Return);
            Assert.Single(c.list_allnotes);
            Assert.Equal(5f, c.list_allnotes[0].note_controller.val_startpos);
        }

        // Event chains refuse what they cannot do, and say why.
        [Fact]
        public void Event_chain_errors_are_spoken()
        {
            LevelEditorController c = Editor(0f);
            Frames(1);
            Tap(KeyCode.F6);
            for (int i = 0; i < 6; i++) Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.UpArrow);
            // With no save path there is nowhere to store a chain, so Save reports that the level
            // is unsaved.
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_chain_error", Loc.Get("editor_chain_unsaved_level")));

            string level = TempLevel();
            Set(c, "save_filepath", level);
            // Once a path is set, Save goes further but stops because no selection exists.
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_chain_no_selection"));

            // A chain two beats long cannot go in one beat before the endpoint.
            c.setSelectionMarker(-2);
            c.current_beat = 2f;
            c.setSelectionMarker(-1);
            // The selection covers beats 0 to 2 and the playhead is at 31, one beat before the
            // endpoint at 32. The taps save a chain named "z" and try to insert it, which fails
            // with the endpoint error and adds no notes.
            c.current_beat = 31f;
            Tap(KeyCode.Return);
            Tap(KeyCode.Z);
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            AssertSaid(Loc.Get("editor_chain_error", Loc.Get("editor_chain_endpoint")));
            Assert.Single(c.list_allnotes);
            Directory.Delete(Path.GetDirectoryName(level), true);
        }

        // Browse mode and the piano recorder start only in the normal state; no note is recorded at the endpoint.
        [Fact]
        public void Modes_start_only_when_editing_and_record_only_before_the_end()
        {
            LevelEditorController c = Editor();
            Frames(1);
            // During playback F6 and F8 are ignored; only after Space stops playback does F8 start
            // the recorder.
            Tap(KeyCode.Space);
            Tap(KeyCode.F6);
            Tap(KeyCode.F8);
            Assert.False(Said(Loc.Get("editor_ui_mode_on")) || Said(Loc.Get("editor_piano_mode_on")));

            Tap(KeyCode.Space);
            Tap(KeyCode.F8);
            AssertSaid(Loc.Get("editor_piano_mode_on"));
            // A key pressed with the playhead at the endpoint records nothing.
            c.current_beat = c.lvl_endpoint;
            Tap(KeyCode.Alpha1);
            Assert.Empty(c.list_allnotes);
        }

        // The game's freeplay background runs only once the background holds more than ten objects.
        [Fact]
        public void Freeplay_background_waits_for_its_objects()
        {
            SceneManager.LoadScene("leveleditor");
            BGController bg = Add<BGController>("BG");
            bg.fullbgobject = Obj("Full");
            Obj("First", bg.fullbgobject);
            GameObject layer = Obj("Layer", bg.fullbgobject);
            // With ten parts in the layer the toggle leaves the background off; an eleventh part
            // lets it turn on.
            for (int i = 0; i < 10; i++) Obj("Part", layer);
            bg.toggleFreeplayBG();
            Assert.False(bg.freeplay_bg_shown);
            Obj("Part", layer);
            bg.toggleFreeplayBG();
            Assert.True(bg.freeplay_bg_shown);
        }
    }
}
