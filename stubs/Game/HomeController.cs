// Stand-in for the game's HomeController (main menu screen with its settings, credits and popups).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Most handlers log their own name into calls through Ran, which takes the compiler-supplied
/// caller member name, and show or hide one panel through Show, which skips null objects. Many
/// plain show and hide handlers log nothing. Credits paging ignores a page outside credits_pages,
/// so Prev on page 0 does nothing; a how-to page click activates only the child at that index.
/// hoverbtn clears hovered_button only when the button being left is the hovered one. A toggle's on
/// state is its third child, and a toggle with fewer than three children is left unchanged. The
/// language popup keeps previous_language_index until confirm, and cancel copies it back into
/// new_language_index. Folder pickers open the file browser in folder mode, passing the field's
/// text when it is not empty, and write the first chosen path into the field.
/// </summary>
public class HomeController : MonoBehaviour
{
    // Names of the game methods that ran, in order (button clicks, saves, native setting changes).
    public List<string> calls = new List<string>();
    public int hovered_button = -1;

    // Main menu
    public GameObject[] paneltxts;
    public string[] buttonstrings;
    public StringLocalizer string_localizer;
    public StringLocalizer string_localizer_settings;
    public string[] localized_settings_strings;

    // Popups and panels of the home screen
    public GameObject controltest_camera;
    public Text testing_zone_mouse_text;
    public GameObject popup_numplayers;
    public GameObject secretpanel;
    public GameObject[] new_content_popup_objs;
    public GameObject firsttime_obj;
    private GameObject keyboardPopupPanel;
    public GameObject howtoplaypanel;
    public GameObject[] howtobuttons;
    public GameObject howtocontent;
    private int howto_currentpage;
    public GameObject fullcreditspanel;
    public GameObject ext_credits_go;
    private RectTransform btn_open_ext_credits;
    public GameObject credits_prev_button;
    public GameObject credits_next_button;
    public GameObject[] credits_pages;
    private int credits_page;
    public GameObject fullquitpanel;
    public GameObject popup_reloadcollections_full;
    public GameObject popup_filereference_full;
    public GameObject popup_steamworkshop_full;
    public GameObject panel_customerrors_full;

    // Settings screen
    public GameObject fullsettingspanel;
    public GameObject graphicspanel;
    public GameObject controlspanel;
    public GameObject popup_accessibility;
    public GameObject latencypanel;
    public GameObject bufferpanel;
    public GameObject customspanel;
    public GameObject controlspanel_keyboard;
    private GameObject currentpopup;
    public Text txt_grouping_audio, txt_grouping_graphics, txt_grouping_controls, txt_grouping_timing,
        txt_grouping_accessibility, txt_grouping_allegiance, txt_grouping_language;
    public Slider set_sld_volume, set_sld_volume_tromb, set_sld_volume_airhorn, set_sld_volume_music,
        set_sld_mousespeed, set_sld_mousesmooth, set_sld_buffer;
    public Text vol_label_master, vol_label_tromb, vol_label_airhorn, vol_label_music, label_sens, label_smooth, label_buffer;
    public Toggle set_tog_mute_song_previews, set_tog_mute_menu_music, set_tog_mute_crowd_sounds, set_tog_streamer_mode,
        set_tog_vsync, set_tog_motionblur, set_tog_disable_custom_cursor, set_tog_disable_mouse, setting_tog_multkeysmute,
        set_tog_accessb_jumpscare, set_tog_accessb_flashing, set_tog_accessb_songbgs, set_tog_accessb_chestclicks,
        set_tog_accessb_hatches, set_tog_accessb_nobloom, set_tog_accessb_autotoot, set_tog_accessb_norainbow,
        set_tog_accessb_reversetootinput;
    public GameObject setting_tog_abs, setting_tog_rel, setting_tog_calibrate;
    public Dropdown set_drp_fullscreenmode, set_drp_resolution, set_drp_framerate, set_drp_antialiasing,
        set_drp_mousecontrol, set_drp_baboon_qty, set_drp_baboon_pref;
    public GameObject canvasyesno;
    public Text confirm_setting_headline;
    public Text countdowntext;
    public SettingsKeyboardButtonSelector[] keyboard_buttons;

    // Language row and its confirmation popup
    public GameObject[] language_buttons;
    public int previous_language_index;
    public int new_language_index;
    private GameObject language_popup_fullobj;
    private Text language_popup_text_obj;
    private Text language_popup_ok_obj;
    private Text language_popup_cancel_obj;
    private float waitforclick;

    // Collections page
    public InputField txt_customs_path, txt_tootmaker_path, txt_customsaddtl_path;
    public Toggle set_tog_collections_disable, set_tog_collections_hidetootmaker,
        set_tog_collections_hidefavorites, set_tog_collections_hideall;

    private void Ran([CallerMemberName] string name = null) { calls.Add(name); }
    private static void Show(GameObject go, bool on) { if (go != null) go.SetActive(on); }

    // Main menu buttons
    public void btnclick1() { Ran(); }
    public void btnclick2() { Ran(); }
    public void btnclick3() { Ran(); }
    public void btnclick4() { Ran(); }
    public void btnclick5() { Ran(); }
    public void btnclick6() { Ran(); }
    public void btnclick7() { Ran(); Show(fullsettingspanel, true); }
    public void btnclick8() { Ran(); }
    public void btnclick_leveleditor() { Ran(); }
    private void hoverbtn(int index, bool hover)
    {
        if (hover) hovered_button = index;
        else if (hovered_button == index) hovered_button = -1;
    }

    // Popups
    public void closeSecretPanel() { Show(secretpanel, false); }
    public void keyboardFirstTimeOK() { Ran(); Show(keyboardPopupPanel, false); }
    public void keyboardFirstTimeCancel() { Ran(); Show(keyboardPopupPanel, false); }
    public void hideNewContentPopup() { if (new_content_popup_objs != null) foreach (var go in new_content_popup_objs) Show(go, false); }
    public void hideFirstTimePopUp() { Show(firsttime_obj, false); }
    public void quitApp() { Ran(); }
    public void hideQuit() { Show(fullquitpanel, false); }

    // How to play
    public void clickHowToButton(int page)
    {
        howto_currentpage = page;
        if (howtocontent == null) return;
        for (int i = 0; i < howtocontent.transform.childCount; i++)
            howtocontent.transform.GetChild(i).gameObject.SetActive(i == page);
    }
    public void hideHowToPlay() { Show(howtoplaypanel, false); }

    // Credits
    public void hideCredits() { Show(fullcreditspanel, false); }
    public void clickOpenExtendedCreditsPage() { Show(ext_credits_go, true); }
    public void clickCloseExtendedCreditsPage() { Show(ext_credits_go, false); }
    public void clickCreditsPrev() { ShowCreditsPage(credits_page - 1); }
    public void clickCreditsNext() { ShowCreditsPage(credits_page + 1); }
    private void ShowCreditsPage(int page)
    {
        if (credits_pages == null || page < 0 || page >= credits_pages.Length) return;
        credits_page = page;
        for (int i = 0; i < credits_pages.Length; i++) Show(credits_pages[i], i == page);
    }

    // Settings screen
    public void hideSettings() { Show(fullsettingspanel, false); }
    private void openGraphicsPanel() { Show(graphicspanel, true); }
    private void closeGraphicsPanel() { Show(graphicspanel, false); }
    private void openControlsPanel() { Show(controlspanel, true); }
    public void saveCloseControlsPanel() { Ran(); Show(controlspanel, false); }
    private void openAccessibilityPanel() { Show(popup_accessibility, true); }
    private void closeAccessibilityPanel() { Show(popup_accessibility, false); }
    public void openLatencyPanel() { Show(latencypanel, true); }
    public void openBufferPanel() { Show(bufferpanel, true); }
    public void openKeyboardBindingPanel(bool open) { Show(controlspanel_keyboard, open); }
    public void openCustomsPanel(bool open) { Show(customspanel, open); }
    public void tryToSaveSettings() { Ran(); }
    public void changeVol() { Ran(); }
    public void changeTrombVol() { Ran(); }
    public void changeAirhornVol() { Ran(); }
    public void changeMusicVol() { Ran(); }
    public void clickMenuMusicToggle() { Ran(); }
    public void changeGraphicSetting() { Ran(); }
    public void changeboolvsync() { Ran(); }
    public void changeboolmotionblur() { Ran(); }
    public void changeboolcustomcursor() { Ran(); }
    public void toggleAbs() { toggleOn(setting_tog_abs, true); toggleOn(setting_tog_rel, false); }
    public void toggleRel() { toggleOn(setting_tog_rel, true); toggleOn(setting_tog_abs, false); }
    public void toggleCalibrate()
    {
        if (setting_tog_calibrate != null && setting_tog_calibrate.transform.childCount > 2)
            toggleOn(setting_tog_calibrate, !setting_tog_calibrate.transform.GetChild(2).gameObject.activeSelf);
    }
    // A radio-style toggle shows its "on" mark as its third child.
    public void toggleOn(GameObject toggle, bool on)
    {
        if (toggle != null && toggle.transform.childCount > 2) toggle.transform.GetChild(2).gameObject.SetActive(on);
    }
    public void setSensLabel() { if (label_sens != null && set_sld_mousespeed != null) label_sens.text = set_sld_mousespeed.value.ToString("0.##"); }
    public void setSmoothLabel() { if (label_smooth != null && set_sld_mousesmooth != null) label_smooth.text = set_sld_mousesmooth.value.ToString("0.##"); }
    public void setBufferLabelWithSound() { if (label_buffer != null && set_sld_buffer != null) label_buffer.text = set_sld_buffer.value.ToString("0.##"); }
    public void confirmResChange() { Ran(); Show(canvasyesno, false); }
    public void cancelResChange() { Ran(); Show(canvasyesno, false); }

    // Language
    public void changeLanguage(int newIndex) { new_language_index = newIndex; Show(language_popup_fullobj, true); }
    public void confirmLangPopup() { previous_language_index = new_language_index; Show(language_popup_fullobj, false); }
    public void cancelLangPopUp() { new_language_index = previous_language_index; Show(language_popup_fullobj, false); }

    // Audio buffer and key bindings panels
    public void applyBufferValues() { Ran(); Show(bufferpanel, false); }
    public void closeBufferPanel() { Show(bufferpanel, false); }
    public void saveKeyboardBindings() { Ran(); Show(controlspanel_keyboard, false); }
    public void cancelKeyboardBindings() { Show(controlspanel_keyboard, false); }

    // Collections page
    public void saveCloseCustomsPanel() { Ran(); Show(customspanel, false); }
    public void setCustomsPath() { PickFolder(txt_customs_path); }
    public void setTootmakerPath() { PickFolder(txt_tootmaker_path); }
    public void setCustomsAddtlPath() { PickFolder(txt_customsaddtl_path); }
    // A path is set by picking a folder in the file browser; the chosen folder goes into the field.
    private void PickFolder(InputField field)
    {
        FileBrowser.ShowLoadDialog(paths => { if (field != null) field.text = paths[0]; }, null,
            FileBrowser.PickMode.Folders, field != null && field.text != "" ? field.text : null);
    }
    public void clickResetPathCustoms() { Ran(); }
    public void clickResetPathTootmaker() { Ran(); }
    public void clickResetPathCustomsAddtl() { Ran(); }
    public void showFolderInFinder(int folder) { calls.Add("showFolderInFinder " + folder); }
    public void openSteamWorkshopOverlay() { Ran(); }
    public void clickReloadCustoms() { Show(popup_reloadcollections_full, true); }
    public void clickReloadPopupNo() { Show(popup_reloadcollections_full, false); }
    public void showFileReferencePopup() { Show(popup_filereference_full, true); }
    public void closeFileReferencePopup() { Show(popup_filereference_full, false); }
    public void showWorkshopHelpPopup() { Show(popup_steamworkshop_full, true); }
    public void closeWorkshopHelpPopup() { Show(popup_steamworkshop_full, false); }
    public void showCustomTrackErrorsPanel() { Show(panel_customerrors_full, true); }
    public void hideCustomTrackLoadingErrors() { Show(panel_customerrors_full, false); }
}
