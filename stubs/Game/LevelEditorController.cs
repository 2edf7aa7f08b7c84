// Stand-in for the game's LevelEditorController (the level editor screen).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorController : MonoBehaviour
{
    // main and NORMAL are the same state 0 (the mod uses both spellings).
    public enum editorstates { main = 0, NORMAL = 0, playing = 1, default_jukebox = 2, STATS = 3, lockedin = 4 }

    public enum modal_actions { NONE, UNLOAD_LEVEL }

    public class LevelEditorNote
    {
        public SingleNoteController note_controller;
    }

    public class LevelEditorSecondaryObject
    {
        public string _lyrictext;
        public Text _text1;
        public float _position;
        public float _length;
        public int _eventtype;
        public RectTransform _rect;
        public RectTransform _rect_handletwo;
        public GameObject _obj;
    }

    // ---- public state ----
    public float lvl_tempo;
    public float lvl_endpoint;
    public float current_beat;
    public float current_time_interval = 1f;
    public float current_editor_length = 1f;
    public float one_half_step = 13.75f;
    public float trombaudio_additional_tone_offset;
    public float xpos_per_beat = 100f;
    public editorstates current_editor_state = editorstates.main;
    public List<LevelEditorNote> list_allnotes = new List<LevelEditorNote>();
    public List<LevelEditorSecondaryObject> list_alllyrics = new List<LevelEditorSecondaryObject>();
    public List<LevelEditorSecondaryObject> list_allbgevents = new List<LevelEditorSecondaryObject>();
    public List<LevelEditorSecondaryObject> list_allimprovzones = new List<LevelEditorSecondaryObject>();
    public List<LevelEditorSecondaryObject> list_allselectionmarkers = new List<LevelEditorSecondaryObject>();
    public int currently_selected_note_index = -1;
    public int currently_selected_lyric_index = -1;
    public int currently_selected_bgevent_index = -1;
    public int currently_selected_improvzone_index = -1;
    public LEJukeboxController jukebox_script;
    public GameObject[] gui_btns_time;
    public RectTransform pointer_rect;
    public RectTransform trombaudio_recttransform_controller;

    // What the plain methods record.
    public bool trombaudio_active;
    public bool tromb_muted;
    public bool waveform_shown;
    public bool zoomed;
    public bool highscore_calculated;
    public int last_save_click = -1;
    public int last_saveas_click = -1;
    public bool load_opened;
    public bool new_track_clicked;
    public bool package_clicked;
    public bool quit_and_play_clicked;
    public bool quit_clicked;
    public bool help_clicked;
    public string last_copy;
    public bool pasted_at_playhead;
    public bool pasted_at_selection;
    public int last_bgevent_category = -1;
    public modal_actions pending_modal_action;
    public modal_actions last_confirmed_modal_action;
    public float audio_offset;
    public float note_spacing;
    public float zoom;
    public float timesig;
    public float time_offset;
    public float tromb_vol;
    public float bg_dim;
    public float bgvid_dim;
    public int video_syncs;
    public int color_refreshes;

    // ---- private state the mod reads by name ----
    private string save_filepath;
    private float left_bounds_xpos = 60f;
    private float timer_newnotetoot;
    private bool autotoot_active;

    private GameObject modal_fullobj;
    private GameObject[] modal_windows;
    private CanvasGroup modal_canvasgroup;
    private GameObject error_popup;
    private Text txt_error_popup;
    private GameObject undo_popup;
    private Text txt_undo_popup;
    private Text val_info_maxscore_srank;
    private Text val_info_maxscore_absmax;
    private Text val_info_notes;
    private Text val_info_lyrics;
    private Text val_info_bgevents;
    private Text val_info_improvzones;
    private Text val_info_length;
    private Text text_bgimg_path;
    private Text text_bgvid_path;
    private GameObject popup_bgevent_videowarning;
    private GameObject popup_lyric;
    private GameObject popup_bgevent;
    private GameObject menu_copy;
    private InputField lyric_inputfield;
    private InputField bgevent_inputfield;
    private InputField tooltip_length;
    private LEToolTipController tooltip;
    private LEGUITab[] editor_tab_scripts;
    private GameObject[] editor_panels;
    private GameObject btn_clear_bg;
    private GameObject btn_clear_vid;
    private GameObject btn_clear_waveform;
    private GameObject btn_highscore;
    private Button btn_steamworkshop;

    private InputField settings_inp_tempo;
    private InputField settings_inp_endpoint;
    private InputField settings_inp_audiooffset;
    private InputField settings_inp_meta_fullname;
    private InputField settings_inp_meta_shortname;
    private InputField settings_inp_meta_genre;
    private InputField settings_inp_meta_artist;
    private InputField settings_inp_meta_year;
    private InputField settings_inp_meta_charter;
    private InputField settings_inp_meta_description;
    private InputField settings_inp_meta_tracktag;

    private Slider settings_sld_spacing;
    private Slider settings_sld_zoom;
    private Slider settings_sld_timesig;
    private Slider settings_sld_audiooffset;
    private Slider settings_sld_meta_difficulty;
    private Slider settings_sld_color1_r;
    private Slider settings_sld_color1_g;
    private Slider settings_sld_color1_b;
    private Slider settings_sld_color2_r;
    private Slider settings_sld_color2_g;
    private Slider settings_sld_color2_b;
    private Slider settings_sld_tromb_vol;
    private Slider sld_dim_bg;
    private Slider sld_dim_vid;

    private ButtonToggle settings_tog_autotoot;
    private ButtonToggle settings_tog_customcursor;
    private ButtonToggle settings_tog_displaytones;
    private ButtonToggle settings_tog_playsoundsonclick;
    private ButtonToggle settings_tog_semitonelock;
    private ButtonToggle settings_tog_showbg;
    private ButtonToggle settings_tog_showgrid;

    private readonly List<Action> undo_stack = new List<Action>();

    // The grid intervals of the gui_btns_time buttons, in button order.
    private static readonly float[] time_intervals = { 8f, 4f, 3f, 2f, 1f, 0.5f, 1f / 3f, 0.25f, 1f / 6f, 0.125f, 1f / 12f, 0.0625f, 1f / 32f, 1f / 64f, 1f / 128f };

    private void Update()
    {
        parseInput();
        parseMouseInput();
    }

    // The editor's keyboard shortcuts.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void parseInput()
    {
        bool control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        if (Input.GetKeyDown(KeyCode.Space) && jukebox_script != null) jukebox_script.clickJukeboxControl(0);
        else if (Input.GetKeyDown(KeyCode.Tab)) toggleToolTip();
        else if (control && Input.GetKeyDown(KeyCode.Z)) doUndo(true);
        else if (Input.GetKeyDown(KeyCode.W)) clickShowWaveForm();
        else if (Input.GetKeyDown(KeyCode.G)) clickShowGridToggle();
        else if (Input.GetKeyDown(KeyCode.RightArrow)) adjustPlayheadPos(1f, false);
        else if (Input.GetKeyDown(KeyCode.LeftArrow)) adjustPlayheadPos(-1f, false);
        else if (Input.GetKeyDown(KeyCode.Delete)) tryToDeleteNote(-1, true);
    }

    // During playback the pitch pointer follows the mouse.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void parseMouseInput()
    {
        if (current_editor_state == editorstates.playing && pointer_rect != null)
            pointer_rect.anchoredPosition = new Vector2(pointer_rect.anchoredPosition.x, Input.mousePosition.y);
    }

    // ---- time ----
    public float convertBeatToXpos(float beat) { return beat * xpos_per_beat; }

    public float convertBeatToTimestamp(float beat) { return beat * 60f / lvl_tempo; }

    public float snapToIncrementValue(float value, float increment)
    {
        return increment > 0f ? Mathf.Round(value / increment) * increment : value;
    }

    public void adjustPlayheadPos(float steps, bool snap)
    {
        current_beat = Mathf.Clamp(current_beat + steps * current_time_interval, 0f, lvl_endpoint);
    }

    public void clickTimeBtn(int index)
    {
        if (index >= 0 && index < time_intervals.Length) current_time_interval = time_intervals[index];
    }

    private void syncBGVid() { video_syncs++; }

    // ---- notes ----
    public void createNewNote(float xpos, float xlen, float y, float change, bool select, bool fromUndo, bool fromPaste)
    {
        GameObject go = new GameObject("note");
        SingleNoteController snc = go.AddComponent<SingleNoteController>();
        snc.editor_controller = this;
        snc.rectTransform_parent = go.AddComponent<RectTransform>();
        snc.rectTransform_parent.anchoredPosition = new Vector2(xpos, y);
        GameObject dot = new GameObject("dottwo");
        dot.transform.SetParent(go.transform);
        snc.rectTransform_dottwo = dot.AddComponent<RectTransform>();
        snc.rectTransform_dottwo.anchoredPosition = new Vector2(xlen, change);
        snc.calculatePositionValues();
        list_allnotes.Add(new LevelEditorNote { note_controller = snc });
        reindexNotes();
        if (!fromUndo) undo_stack.Add(() => removeNote(list_allnotes.FindIndex(n => n.note_controller == snc)));
        updateAllTrackInfo();
    }

    public void clickNewNote()
    {
        createNewNote(convertBeatToXpos(current_beat), convertBeatToXpos(current_editor_length), 0f, 0f, true, false, false);
        selectNote(list_allnotes.Count - 1);
    }

    public void selectNextNote(int direction)
    {
        if (list_allnotes.Count == 0) return;
        int index = currently_selected_note_index < 0 ? 0 : currently_selected_note_index + direction;
        selectNote(Mathf.Clamp(index, 0, list_allnotes.Count - 1));
    }

    private void selectNote(int index)
    {
        deselectCurrentlySelectedNote();
        if (index < 0 || index >= list_allnotes.Count) return;
        list_allnotes[index].note_controller.selectNote(true, false);
        currently_selected_note_index = index;
    }

    public void deselectCurrentlySelectedNote()
    {
        if (currently_selected_note_index >= 0 && currently_selected_note_index < list_allnotes.Count)
            list_allnotes[currently_selected_note_index].note_controller.selectNote(false, false);
        currently_selected_note_index = -1;
    }

    private void tryToDeleteNote(int index, bool makeUndo)
    {
        if (index < 0) index = currently_selected_note_index;
        if (index < 0 || index >= list_allnotes.Count) return;
        SingleNoteController n = list_allnotes[index].note_controller;
        float x = n.rectTransform_parent.anchoredPosition.x, y = n.rectTransform_parent.anchoredPosition.y;
        float len = n.rectTransform_dottwo.anchoredPosition.x, change = n.rectTransform_dottwo.anchoredPosition.y;
        deselectCurrentlySelectedNote();
        removeNote(index);
        if (makeUndo) undo_stack.Add(() => createNewNote(x, len, y, change, false, true, false));
    }

    private void removeNote(int index)
    {
        if (index < 0 || index >= list_allnotes.Count) return;
        if (currently_selected_note_index == index) currently_selected_note_index = -1;
        else if (currently_selected_note_index > index) currently_selected_note_index--;
        Destroy(list_allnotes[index].note_controller.gameObject);
        list_allnotes.RemoveAt(index);
        reindexNotes();
        updateAllTrackInfo();
    }

    private void reindexNotes()
    {
        for (int i = 0; i < list_allnotes.Count; i++) list_allnotes[i].note_controller.my_index = i;
    }

    private void changeNoteTime(int direction)
    {
        if (currently_selected_note_index < 0) return;
        SingleNoteController n = list_allnotes[currently_selected_note_index].note_controller;
        n.storeInitialPositions();
        Vector2 p = n.rectTransform_parent.anchoredPosition;
        n.rectTransform_parent.anchoredPosition = new Vector2(p.x + direction * convertBeatToXpos(current_editor_length), p.y);
        n.calculatePositionValues();
        n.createUndo();
    }

    private void changeNotePitch(int direction)
    {
        if (currently_selected_note_index < 0) return;
        SingleNoteController n = list_allnotes[currently_selected_note_index].note_controller;
        n.storeInitialPositions();
        Vector2 p = n.rectTransform_parent.anchoredPosition;
        n.rectTransform_parent.anchoredPosition = new Vector2(p.x, p.y + direction * one_half_step);
        n.calculatePositionValues();
        n.createUndo();
    }

    public void changeNoteLength()
    {
        float length;
        if (currently_selected_note_index < 0 || tooltip_length == null || !TryParse(tooltip_length.text, out length)) return;
        SingleNoteController n = list_allnotes[currently_selected_note_index].note_controller;
        n.rectTransform_dottwo.anchoredPosition = new Vector2(convertBeatToXpos(length), n.rectTransform_dottwo.anchoredPosition.y);
        n.calculatePositionValues();
    }

    public void renderNoteLine(LevelEditorNote note, GameObject line) { }

    public void finishedDraggingNote(bool makeUndo)
    {
        if (currently_selected_note_index >= 0 && currently_selected_note_index < list_allnotes.Count)
            list_allnotes[currently_selected_note_index].note_controller.calculatePositionValues();
    }

    public void checkForSlideConnections(int index) { }

    public void createNoteDragUndo(float startpos, float length, float y, float change, int index)
    {
        undo_stack.Add(() =>
        {
            if (index < 0 || index >= list_allnotes.Count) return;
            SingleNoteController n = list_allnotes[index].note_controller;
            n.rectTransform_parent.anchoredPosition = new Vector2(convertBeatToXpos(startpos), y);
            n.rectTransform_dottwo.anchoredPosition = new Vector2(convertBeatToXpos(length), change);
            n.calculatePositionValues();
        });
    }

    // Used by SingleNoteController.createUndo.
    public void addUndo(Action restore) { undo_stack.Add(restore); }

    public void doUndo(bool showPopup)
    {
        if (undo_stack.Count == 0) return;
        Action restore = undo_stack[undo_stack.Count - 1];
        undo_stack.RemoveAt(undo_stack.Count - 1);
        restore();
        if (showPopup && undo_popup != null) undo_popup.SetActive(true);
    }

    public void updateAllTrackInfo()
    {
        if (val_info_notes != null) val_info_notes.text = list_allnotes.Count.ToString();
        if (val_info_lyrics != null) val_info_lyrics.text = list_alllyrics.Count.ToString();
        if (val_info_bgevents != null) val_info_bgevents.text = list_allbgevents.Count.ToString();
        if (val_info_improvzones != null) val_info_improvzones.text = list_allimprovzones.Count.ToString();
        if (val_info_length != null) val_info_length.text = lvl_endpoint.ToString("0.###");
    }

    public void activateTromboneAudio(bool on, bool newNote) { trombaudio_active = on; }

    // ---- lyrics, background events, improv zones ----
    private LevelEditorSecondaryObject newSecondary(string name, float beat, float length)
    {
        GameObject go = new GameObject(name);
        RectTransform rect = go.AddComponent<RectTransform>();
        rect.anchoredPosition = new Vector2(beat, 0f);
        GameObject handle = new GameObject("handletwo");
        handle.transform.SetParent(go.transform);
        RectTransform handleRect = handle.AddComponent<RectTransform>();
        handleRect.anchoredPosition = new Vector2(length, 0f);
        GameObject label = new GameObject("text");
        label.transform.SetParent(go.transform);
        return new LevelEditorSecondaryObject { _position = beat, _length = length, _rect = rect, _rect_handletwo = handleRect, _obj = go, _text1 = label.AddComponent<Text>() };
    }

    public void createNewLyric(float beat, string text, bool makeUndo)
    {
        LevelEditorSecondaryObject o = newSecondary("lyric", beat, 0f);
        o._lyrictext = text;
        o._text1.text = text;
        addSecondary(list_alllyrics, o, makeUndo);
    }

    private void createNewBGEvent(float beat, float eventType, bool makeUndo)
    {
        LevelEditorSecondaryObject o = newSecondary("bgevent", beat, 0f);
        o._eventtype = (int)eventType;
        addSecondary(list_allbgevents, o, makeUndo);
    }

    private void createNewImprovZone(float beat, float length, bool makeUndo)
    {
        addSecondary(list_allimprovzones, newSecondary("improvzone", beat, length), makeUndo);
    }

    private void addSecondary(List<LevelEditorSecondaryObject> list, LevelEditorSecondaryObject o, bool makeUndo)
    {
        list.Add(o);
        sortSecondary(list);
        if (makeUndo) undo_stack.Add(() => { list.Remove(o); Destroy(o._obj); updateAllTrackInfo(); });
        updateAllTrackInfo();
    }

    private static void sortSecondary(List<LevelEditorSecondaryObject> list)
    {
        list.Sort((a, b) => a._position.CompareTo(b._position));
    }

    private List<LevelEditorSecondaryObject> listOf(LEHorizontalDragHandler.draggableType type)
    {
        switch (type)
        {
            case LEHorizontalDragHandler.draggableType.LYRIC: return list_alllyrics;
            case LEHorizontalDragHandler.draggableType.BGEVENT: return list_allbgevents;
            default: return list_allimprovzones;
        }
    }

    public void selectDraggableObject(LEHorizontalDragHandler.draggableType type, int index)
    {
        deselectCurrentlySelectedNote();
        currently_selected_lyric_index = type == LEHorizontalDragHandler.draggableType.LYRIC ? index : -1;
        currently_selected_bgevent_index = type == LEHorizontalDragHandler.draggableType.BGEVENT ? index : -1;
        currently_selected_improvzone_index = type == LEHorizontalDragHandler.draggableType.IMPROVZONE ? index : -1;
    }

    // Clicking a lyric or background event opens its popup.
    public void clickedDraggableObject(LEHorizontalDragHandler.draggableType type, int index)
    {
        selectDraggableObject(type, index);
        if (type == LEHorizontalDragHandler.draggableType.LYRIC && popup_lyric != null)
        {
            popup_lyric.SetActive(true);
            if (lyric_inputfield != null) { lyric_inputfield.text = list_alllyrics[index]._lyrictext ?? ""; lyric_inputfield.ActivateInputField(); }
        }
        else if (type == LEHorizontalDragHandler.draggableType.BGEVENT && popup_bgevent != null)
        {
            popup_bgevent.SetActive(true);
        }
    }

    public void finishedDraggingObject(LEHorizontalDragHandler.draggableType type, int index)
    {
        List<LevelEditorSecondaryObject> list = listOf(type);
        if (index < 0 || index >= list.Count) return;
        LevelEditorSecondaryObject o = list[index];
        o._position = o._rect.anchoredPosition.x;
        if (o._rect_handletwo != null) o._length = o._rect_handletwo.anchoredPosition.x;
        sortSecondary(list);
    }

    public void createSecondaryDragUndo(LEHorizontalDragHandler.draggableType type, int index, float oldBeat)
    {
        List<LevelEditorSecondaryObject> list = listOf(type);
        if (index < 0 || index >= list.Count) return;
        LevelEditorSecondaryObject o = list[index];
        undo_stack.Add(() => { o._position = oldBeat; o._rect.anchoredPosition = new Vector2(oldBeat, o._rect.anchoredPosition.y); sortSecondary(list); });
    }

    public void createImprovLengthChangeUndo(int index, float oldLength)
    {
        if (index < 0 || index >= list_allimprovzones.Count) return;
        LevelEditorSecondaryObject o = list_allimprovzones[index];
        undo_stack.Add(() => { o._length = oldLength; o._rect_handletwo.anchoredPosition = new Vector2(oldLength, o._rect_handletwo.anchoredPosition.y); });
    }

    private void deleteSecondary(List<LevelEditorSecondaryObject> list, ref int selected)
    {
        if (selected < 0 || selected >= list.Count) return;
        Destroy(list[selected]._obj);
        list.RemoveAt(selected);
        selected = -1;
        updateAllTrackInfo();
    }

    public void deleteLyric() { deleteSecondary(list_alllyrics, ref currently_selected_lyric_index); }
    public void deleteBGEvent() { deleteSecondary(list_allbgevents, ref currently_selected_bgevent_index); }
    public void deleteImprovZone() { deleteSecondary(list_allimprovzones, ref currently_selected_improvzone_index); }

    public void typeLyricText()
    {
        if (currently_selected_lyric_index < 0 || currently_selected_lyric_index >= list_alllyrics.Count || lyric_inputfield == null) return;
        LevelEditorSecondaryObject o = list_alllyrics[currently_selected_lyric_index];
        o._lyrictext = lyric_inputfield.text;
        if (o._text1 != null) o._text1.text = lyric_inputfield.text;
    }

    public void hideLyricPopup() { if (popup_lyric != null) popup_lyric.SetActive(false); }

    public void clickBGEventCategory(int category) { last_bgevent_category = category; }

    // -9999 reads the number typed in the popup's field.
    public void changeBGEvent(int eventType)
    {
        if (eventType == -9999 && (bgevent_inputfield == null || !int.TryParse(bgevent_inputfield.text, out eventType))) return;
        if (currently_selected_bgevent_index >= 0 && currently_selected_bgevent_index < list_allbgevents.Count)
            list_allbgevents[currently_selected_bgevent_index]._eventtype = eventType;
        hideBGEventPopup();
    }

    public void hideBGEventPopup() { if (popup_bgevent != null) popup_bgevent.SetActive(false); }

    // ---- selection markers and the copy menu ----
    // Marker -2 / 0 is the start, -1 / 1 the end.
    public void setSelectionMarker(int which)
    {
        int slot = which < 0 ? which + 2 : which;
        if (slot < 0 || slot > 1) return;
        while (list_allselectionmarkers.Count < 2)
            list_allselectionmarkers.Add(newSecondary("selectionmarker", 0f, 0f));
        LevelEditorSecondaryObject marker = list_allselectionmarkers[slot];
        marker._position = current_beat;
        marker._rect.anchoredPosition = new Vector2(current_beat, 0f);
        marker._obj.SetActive(true);
    }

    public void clickClearSelectionMarkers(bool keepMenu)
    {
        for (int i = 0; i < list_allselectionmarkers.Count; i++) list_allselectionmarkers[i]._obj.SetActive(false);
    }

    public void clickCopyButton() { if (menu_copy != null) menu_copy.SetActive(true); }
    public void clickCloseCopyMenu() { if (menu_copy != null) menu_copy.SetActive(false); }
    public void tryToCopy(string what) { last_copy = what; }
    public void clickPasteAtPlayhead() { pasted_at_playhead = true; }
    public void clickPasteAtSelection() { pasted_at_selection = true; }

    // Deletes the notes that start between the two selection markers.
    public void clickDeleteBetweenMarkers()
    {
        if (list_allselectionmarkers.Count < 2) return;
        float a = Mathf.Min(list_allselectionmarkers[0]._position, list_allselectionmarkers[1]._position);
        float b = Mathf.Max(list_allselectionmarkers[0]._position, list_allselectionmarkers[1]._position);
        deselectCurrentlySelectedNote();
        for (int i = list_allnotes.Count - 1; i >= 0; i--)
        {
            float s = list_allnotes[i].note_controller.val_startpos;
            if (s >= a && s <= b) removeNote(i);
        }
    }

    // ---- settings inputs and sliders ----
    private static bool TryParse(string text, out float value)
    {
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    public void adjustTempo() { float v; if (settings_inp_tempo != null && TryParse(settings_inp_tempo.text, out v)) lvl_tempo = v; }
    public void adjustEndpointValManually() { float v; if (settings_inp_endpoint != null && TryParse(settings_inp_endpoint.text, out v)) lvl_endpoint = v; }
    public void adjustAudioOffset() { float v; if (settings_inp_audiooffset != null && TryParse(settings_inp_audiooffset.text, out v)) audio_offset = v; }
    public void adjustSpacing() { if (settings_sld_spacing != null) note_spacing = settings_sld_spacing.value; }
    public void adjustZoom(int step) { if (settings_sld_zoom != null) zoom = settings_sld_zoom.value; }
    public void adjustTimesig() { if (settings_sld_timesig != null) timesig = settings_sld_timesig.value; }
    public void adjustTimeOffset() { if (settings_sld_audiooffset != null) time_offset = settings_sld_audiooffset.value; }
    public void changeTrombVol(bool fromSlider) { if (settings_sld_tromb_vol != null) tromb_vol = settings_sld_tromb_vol.value; }
    public void adjustCustomBGDim() { if (sld_dim_bg != null) bg_dim = sld_dim_bg.value; }
    public void adjustCustomBGVidDim() { if (sld_dim_vid != null) bgvid_dim = sld_dim_vid.value; }
    public void updateColorPreview() { color_refreshes++; }
    public void refreshAllNoteColors() { color_refreshes++; }

    private static void flip(ButtonToggle toggle) { if (toggle != null) toggle.is_checked = !toggle.is_checked; }

    public void clickAutoTootToggle() { autotoot_active = !autotoot_active; if (settings_tog_autotoot != null) settings_tog_autotoot.is_checked = autotoot_active; }
    public void toggleAutoToot() { clickAutoTootToggle(); }
    public void clickCustomCursor() { flip(settings_tog_customcursor); }
    public void clickToggleToneDisplay() { flip(settings_tog_displaytones); }
    public void clickPlayTromboneOnClick() { flip(settings_tog_playsoundsonclick); }
    public void clickToggleSemitoneLock() { flip(settings_tog_semitonelock); }
    public void clickToggleBG() { flip(settings_tog_showbg); }
    public void clickShowGridToggle() { flip(settings_tog_showgrid); }

    public void clickLoadBGImg()
    {
        SimpleFileBrowser.FileBrowser.ShowLoadDialog(paths => { if (text_bgimg_path != null) text_bgimg_path.text = paths[0]; }, null);
    }
    public void clickClearBG() { if (text_bgimg_path != null) text_bgimg_path.text = ""; }
    public void clickLoadBGVid()
    {
        SimpleFileBrowser.FileBrowser.ShowLoadDialog(paths => { if (text_bgvid_path != null) text_bgvid_path.text = paths[0]; }, null);
    }
    public void clickClearBGVid() { if (text_bgvid_path != null) text_bgvid_path.text = ""; }
    public void clickGenerateTrackTag()
    {
        if (settings_inp_meta_tracktag != null && settings_inp_meta_shortname != null)
            settings_inp_meta_tracktag.text = settings_inp_meta_shortname.text.Replace(" ", "").ToLowerInvariant();
    }
    public void clearWaveForm(bool hide) { waveform_shown = false; }

    // ---- panels and toolbar ----
    public void clickPanelButton(int index)
    {
        if (editor_panels != null)
            for (int i = 0; i < editor_panels.Length; i++) if (editor_panels[i] != null) editor_panels[i].SetActive(i == index);
        if (editor_tab_scripts != null)
            for (int i = 0; i < editor_tab_scripts.Length; i++) if (editor_tab_scripts[i] != null) editor_tab_scripts[i].tab_activated = i == index;
    }

    public void clickCalculateHighScore() { highscore_calculated = true; }
    public void clickShowWaveForm() { waveform_shown = !waveform_shown; }
    public void clickToggleZoomBtn() { zoomed = !zoomed; }
    public void clickTrombMuteButton() { tromb_muted = !tromb_muted; }
    public void toggleToolTip() { if (tooltip != null) tooltip.visible = !tooltip.visible; }

    // ---- modal ----
    private void showModal(modal_actions action)
    {
        pending_modal_action = action;
        if (modal_fullobj != null) modal_fullobj.SetActive(true);
        // The unload prompt is a confirm/cancel window.
        if (modal_windows != null && modal_windows.Length > 2 && modal_windows[2] != null) modal_windows[2].SetActive(true);
    }

    private void closeModal()
    {
        if (modal_windows != null)
            for (int i = 0; i < modal_windows.Length; i++) if (modal_windows[i] != null) modal_windows[i].SetActive(false);
        if (modal_fullobj != null) modal_fullobj.SetActive(false);
    }

    public void clickModalCancel() { pending_modal_action = modal_actions.NONE; closeModal(); }

    public void clickModalConfirm()
    {
        modal_actions action = pending_modal_action;
        last_confirmed_modal_action = action;
        pending_modal_action = modal_actions.NONE;
        closeModal();
        if (action == modal_actions.UNLOAD_LEVEL) openLoadDialog();
    }

    public void clickHideModalIntro(bool dontShowAgain) { closeModal(); }
    public void clickConfirmOutsideParent() { closeModal(); }
    public void clickGenericOKInModal() { closeModal(); }
    public void clickChangePackagePath() { }
    public void clickRevertPackagePath() { }

    // ---- project ----
    public void clickSaveLevel(int source) { last_save_click = source; }
    public void clickSaveLevelAs(int source) { last_saveas_click = source; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void clickLoad() { openLoadDialog(); }

    public string loaded_level_path;

    // Opens the file browser in the level's folder; the chosen file becomes the loaded level.
    private void openLoadDialog()
    {
        load_opened = true;
        string folder = string.IsNullOrEmpty(save_filepath) ? null : System.IO.Path.GetDirectoryName(save_filepath);
        SimpleFileBrowser.FileBrowser.ShowLoadDialog(paths => { loaded_level_path = paths[0]; save_filepath = paths[0]; }, null,
            SimpleFileBrowser.FileBrowser.PickMode.Files, folder, "Load");
    }

    public void clickNewTrack() { new_track_clicked = true; }

    public void clickPackageLevel()
    {
        package_clicked = true;
        if (modal_fullobj != null) modal_fullobj.SetActive(true);
        if (modal_windows != null && modal_windows.Length > 5 && modal_windows[5] != null) modal_windows[5].SetActive(true);
    }

    public void clickQuitAndPlay() { quit_and_play_clicked = true; }

    public void openWorkshopUploader()
    {
        SteamWorkshopUploader uploader = FindObjectOfType<SteamWorkshopUploader>();
        if (uploader != null) uploader.openWorkshopUploader(true);
    }

    public void clickQuit() { quit_clicked = true; }
    public void clickHelp() { help_clicked = true; }
}
