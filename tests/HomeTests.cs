/*
 * Exercises the mod on the home scene. Each test loads the scene, adds a HomeController and builds
 * only the panels and controls it uses, then steps frames and presses keys while the mod reads and
 * operates them. Assertions check the spoken lines through Heard, whether panels are active,
 * control values, and the controller's calls list, which records game methods by name and
 * argument. Buttons get persistent listeners on named controller methods, so pressing one through
 * the mod is what puts that name in calls.
 */
using TromboneChampAccessibility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The home menu, its popups, the settings and their panels, each through the loaded mod.</summary>
    public class HomeTests : ModTest
    {
        /// <summary>
        /// Loads the home scene, then adds a bare HomeController. Every panel a test needs is
        /// assigned afterwards, so the panels a test leaves out stay null.
        /// </summary>
        static HomeController Home()
        {
            SceneManager.LoadScene("home");
            return new GameObject("HomeController").AddComponent<HomeController>();
        }

        /// <summary>
        /// Creates a Button under parent at local x and y, with a child label when text is given.
        /// When a method name is given, a persistent listener calling it on target is added, so a
        /// click reaches that method by name.
        /// </summary>
        static Button Btn(string text, GameObject parent, string method = null, Object target = null, float y = 0, float x = 0)
        {
            var b = Obj("Button", parent, true, y, x).AddComponent<Button>();
            if (text != null) Txt(text, b.gameObject);
            if (method != null) b.onClick.AddPersistentListener(target, method);
            return b;
        }

        // ---- main menu ----

        [Fact]
        public void MainMenu_ReadsButtonsWrapsAndClicks()
        {
            var hc = Home();
            // Nine panel texts and nine descriptions; each menu button is read as its label, then
            // its description.
            hc.paneltxts = new GameObject[9];
            hc.buttonstrings = new string[9];
            for (int i = 0; i < 9; i++)
            {
                hc.paneltxts[i] = Obj("panel" + i);
                Txt("Button " + i, hc.paneltxts[i]);
                hc.buttonstrings[i] = "About " + i;
            }
            Frames(1);
            Heard("Button 0. About 0", Loc.Get("home_opened"));
            Assert.Equal(0, hc.hovered_button);

            // Up from the first button wraps to the last (8), and Return on it calls
            // btnclick_leveleditor. Down wraps back to 0, and Return there calls btnclick1.
            Tap(KeyCode.UpArrow);
            Heard("Button 8. About 8");
            Tap(KeyCode.Return);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("Button 0. About 0");
            Assert.Equal(new[] { "btnclick_leveleditor", "btnclick1" }, hc.calls);
            // Clicking leaves the highlight on the button that was clicked.
            Assert.Equal(0, hc.hovered_button);

            // The settings button opens the game's panel and the accessible settings on top.
            hc.fullsettingspanel = Obj("settings");
            Txt("Audio", hc.fullsettingspanel).name = "txt_grouping_audio";
            hc.set_sld_volume = Obj("vol", hc.fullsettingspanel).AddComponent<Slider>();
            hc.fullsettingspanel.SetActive(false);
            // Six Downs from button 0 reach button 6, whose click is btnclick7. The panel was
            // hidden, so after the click it must be showing, and the mod reads its first category.
            for (int i = 0; i < 6; i++) Tap(KeyCode.DownArrow);
            Spoken.Clear();
            Tap(KeyCode.Return);
            Assert.Contains("btnclick7", hc.calls);
            Assert.True(hc.fullsettingspanel.activeSelf);
            Heard(Loc.Get("settings_opened"), "Audio");
        }

        // ---- home popups ----

        [Fact]
        public void Popups_ReadAndCloseThroughTheGame()
        {
            var hc = Home();
            // Three popups are shown at once: new content, first time, and the keyboard question
            // with OK and Cancel.
            hc.new_content_popup_objs = new[] { Obj("newcontent") };
            Txt("New songs", hc.new_content_popup_objs[0]);
            hc.firsttime_obj = Obj("firsttime");
            Txt("Welcome", hc.firsttime_obj);
            var keyboard = Obj("keyboardpopup");
            Txt("Play with the keyboard?", keyboard);
            Btn("OK", keyboard);
            Btn("Cancel", keyboard);
            Set(hc, "keyboardPopupPanel", keyboard);
            Frames(1);
            // Return closes the new-content popup and Escape closes the first-time one. Down then
            // Return picks Cancel on the keyboard question, which the game receives as
            // keyboardFirstTimeCancel.
            Tap(KeyCode.Return);
            Frames(1);
            Tap(KeyCode.Escape);
            Frames(1);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("New songs", "Welcome", "Play with the keyboard?", "OK", "Cancel", Loc.Get("home_opened"));
            Assert.False(hc.new_content_popup_objs[0].activeSelf || hc.firsttime_obj.activeSelf || keyboard.activeSelf);
            Assert.Equal(new[] { "keyboardFirstTimeCancel" }, hc.calls);

            // While the control test is showing, a change in its text between frames is read out
            // again.
            hc.controltest_camera = Obj("controltest");
            hc.testing_zone_mouse_text = Txt("Keys: A");
            Frames(1);
            hc.testing_zone_mouse_text.text = "Keys: A S";
            Tap(KeyCode.LeftArrow);
            hc.controltest_camera.SetActive(false);
            Heard("Keys: A", "Keys: A S");

            // Number of players: the navigator walks its buttons top to bottom and presses one.
            hc.popup_numplayers = Obj("numplayers");
            Txt("How many players?", hc.popup_numplayers);
            var counts = Obj("buttons", hc.popup_numplayers);
            int pressed = 0;
            // Buttons are placed lower as the count grows, so 1 players is on top. n is copied
            // inside the loop so each listener keeps its own number, not the final i.
            for (int i = 1; i <= 4; i++) { int n = i; Btn(n + " players", counts, y: -n).onClick.AddListener(() => pressed = n); }
            Frames(1);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("How many players?", "1 players", "2 players");
            Assert.Equal(2, pressed);
            hc.popup_numplayers.SetActive(false);

            hc.secretpanel = Obj("secret");
            var row = Obj("row", hc.secretpanel);
            Txt("Code", row);
            Obj("field", row).AddComponent<InputField>();
            Frames(1);
            Tap(KeyCode.Escape);
            Heard("Code", "Code");
            Assert.False(hc.secretpanel.activeSelf);

            hc.fullquitpanel = Obj("quit");
            Txt("Quit the game?", hc.fullquitpanel);
            Btn("Yes", hc.fullquitpanel);
            Btn("No", hc.fullquitpanel);
            Frames(1);
            // Down then Return picks No, which closes the quit panel. With the panel shown again,
            // Return on its first button, Yes, calls quitApp.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("Quit the game?", "Yes", "No");
            Assert.False(hc.fullquitpanel.activeSelf);
            hc.fullquitpanel.SetActive(true);
            Frames(1);
            Tap(KeyCode.Return);
            Assert.Contains("quitApp", hc.calls);
        }

        // ---- how to play ----

        [Fact]
        public void HowToPlay_ReadsPagesAndTurnsThemThroughTheGame()
        {
            var hc = Home();
            // Three pages under the content object, with only the first shown, and one page button
            // per page.
            hc.howtoplaypanel = Obj("howto");
            hc.howtocontent = Obj("content", hc.howtoplaypanel);
            hc.howtobuttons = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                hc.howtobuttons[i] = Obj("page button", hc.howtoplaypanel);
                Txt("Page text " + (i + 1), Obj("page", hc.howtocontent, i == 0));
            }
            // Thirty frames pass before the first page is read, and again after each turn.
            Frames(30);
            Heard(Loc.Get("howtoplay_opened"), Loc.Get("howtoplay_page", 1, 3) + ". Page text 1");

            // Left from the first page wraps to the last, so howto_currentpage becomes 2 (page 3
            // of 3), and Right then wraps forward to page 1.
            Tap(KeyCode.LeftArrow);
            Frames(30);
            Assert.Equal(2, (int)Get(hc, "howto_currentpage"));
            Tap(KeyCode.RightArrow);
            Frames(30);
            Heard(Loc.Get("howtoplay_page", 3, 3) + ". Page text 3", Loc.Get("howtoplay_page", 1, 3) + ". Page text 1");
            Tap(KeyCode.Escape);
            Assert.False(hc.howtoplaypanel.activeSelf);
        }

        // ---- credits and extended credits ----

        [Fact]
        public void Credits_ReadTextAndDriveExtendedPages()
        {
            var hc = Home();
            hc.fullcreditspanel = Obj("credits");
            Txt("Made by people", hc.fullcreditspanel);
            // The opener for the extended credits is a RectTransform with a Button and the label
            // More credits, set into the controller through Set by name.
            var open = Obj("open", hc.fullcreditspanel).AddComponent<RectTransform>();
            open.gameObject.AddComponent<Button>();
            Txt("More credits", open.gameObject);
            Set(hc, "btn_open_ext_credits", open);
            // The extended credits start hidden. They hold a Close button, two pages of which only
            // the first is shown, a hidden previous button and a Next button.
            hc.ext_credits_go = Obj("ext", null, false);
            Txt("Close", Btn(null, hc.ext_credits_go).gameObject);
            hc.credits_pages = new[] { Obj("p1", hc.ext_credits_go), Obj("p2", hc.ext_credits_go, false) };
            Txt("Page one", hc.credits_pages[0]);
            Txt("Page two", hc.credits_pages[1]);
            hc.credits_prev_button = Obj("prev", hc.ext_credits_go, false);
            hc.credits_next_button = Btn("Next", hc.ext_credits_go).gameObject;
            Frames(1);
            // Down then Return opens the extended credits, which read page one and then Next. Down
            // then Return on Next turns to page two.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Frames(1);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard(Loc.Get("credits_panel_opened"), "Made by people", "More credits", "Page one", "Next");
            Assert.True(hc.credits_pages[1].activeSelf);
            Assert.False(hc.credits_pages[0].activeSelf);

            // Down reaches Close, and its click hides the extended credits. A frame later, Escape
            // closes the credits panel.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("Close");
            Assert.False(hc.ext_credits_go.activeSelf);
            Frames(1);
            Tap(KeyCode.Escape);
            Assert.False(hc.fullcreditspanel.activeSelf);
        }

        // ---- settings ----

        [Fact]
        public void Settings_CategoriesRowsValuesAndClosing()
        {
            var hc = Home();
            var panel = hc.fullsettingspanel = Obj("settings");
            // Categories come from these grouping headers. Each panel holds rows of a label and a
            // control, read as "label: value".
            hc.txt_grouping_audio = Txt("Audio", panel);
            hc.txt_grouping_graphics = Txt("Graphics", panel);
            hc.txt_grouping_controls = Txt("Controls", panel);
            // Index 0 and 1 are the On and Off words and index 13 is the VSync label; the rows
            // here need only these.
            hc.localized_settings_strings = new string[20];
            hc.localized_settings_strings[0] = "On";
            hc.localized_settings_strings[1] = "Off";
            hc.localized_settings_strings[13] = "VSync";
            var volume = Obj("volume row", panel);
            volume.AddComponent<Text>().text = "Master volume";
            hc.set_sld_volume = Obj("slider", volume).AddComponent<Slider>();
            hc.set_sld_volume.value = 0.5f;
            hc.graphicspanel = Obj("graphics", panel, false);
            var res = Obj("resolution row", hc.graphicspanel);
            Txt("Resolution", res);
            hc.set_drp_resolution = Obj("dropdown", res).AddComponent<Dropdown>();
            hc.set_drp_resolution.options.Add(new Dropdown.OptionData("800 x 600"));
            hc.set_drp_resolution.options.Add(new Dropdown.OptionData("1920 x 1080"));
            hc.set_tog_vsync = Obj("vsync", hc.graphicspanel).AddComponent<Toggle>();
            hc.controlspanel = Obj("controls", panel, false);
            var mouse = Obj("mouse row", hc.controlspanel);
            Txt("Keyboard only", mouse);
            hc.set_tog_disable_mouse = Obj("toggle", mouse).AddComponent<Toggle>();
            Btn("Key bindings", hc.controlspanel, "openKeyboardBindingPanel", hc);

            Frames(1);
            // Return opens Audio, Right raises the volume by 0.05 from 0.5 to 0.55 (changeVol),
            // and Escape goes back to the category list.
            Tap(KeyCode.Return);
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.Escape);
            Heard(Loc.Get("settings_opened"), "Audio", "Master volume: 50%", "Master volume: 55%", "Audio");
            Assert.Equal(0.55f, hc.set_sld_volume.value, 3);

            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Assert.True(hc.graphicspanel.activeSelf);
            // Right picks the next resolution option (changeGraphicSetting), and Down then Return
            // switches VSync from Off to On (changeboolvsync).
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("Graphics", "Resolution: 800 x 600", "Resolution: 1920 x 1080", "VSync: Off", "VSync: On");
            Assert.True(hc.set_tog_vsync.isOn);

            // The game's resolution confirmation takes the keys while it is shown.
            hc.canvasyesno = Obj("yesno");
            hc.confirm_setting_headline = Txt("Keep these settings?", hc.canvasyesno);
            hc.countdowntext = Txt("10", hc.canvasyesno);
            Btn("Keep", hc.canvasyesno);
            Btn("Revert", hc.canvasyesno);
            // The countdown changes from 10 to 9 after the first read and is read again. Down then
            // Return on Revert calls cancelResChange and hides the confirmation.
            Frames(1);
            hc.countdowntext.text = "9";
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("Keep these settings?", "10", "Keep", "9", "Revert");
            Assert.False(hc.canvasyesno.activeSelf);

            Tap(KeyCode.Escape);
            Assert.False(hc.graphicspanel.activeSelf);
            // Down from Graphics reaches Controls. Inside it, Right switches Keyboard only on and
            // Down reaches the Key bindings button.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Assert.True(hc.controlspanel.activeSelf);
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.DownArrow);
            Heard("Graphics", "Controls", "Keyboard only: Off", "Keyboard only: On", "Key bindings");
            // The first Escape saves and closes the controls panel (saveCloseControlsPanel), and
            // the second closes the settings.
            Tap(KeyCode.Escape);
            Tap(KeyCode.Escape);
            Assert.False(hc.controlspanel.activeSelf || hc.fullsettingspanel.activeSelf);
            // The expected list is in the order of the actions above.
            Assert.Equal(new[] { "changeVol", "changeGraphicSetting", "changeboolvsync", "cancelResChange", "saveCloseControlsPanel" }, hc.calls);
        }

        [Fact]
        public void Settings_LanguageRowAndItsConfirmation()
        {
            var hc = Home();
            hc.fullsettingspanel = Obj("settings");
            hc.txt_grouping_language = Txt("Language", hc.fullsettingspanel);
            hc.string_localizer_settings = Obj("localizer").AddComponent<StringLocalizer>();
            // The language row takes its title from the settings localizer.
            hc.string_localizer_settings.strings["settings_language_title"] = "Game language";
            // One button per language; the row reads the selected one as its value.
            hc.language_buttons = new[] { Btn("English", hc.fullsettingspanel).gameObject, Btn("Deutsch", hc.fullsettingspanel).gameObject };
            var popup = Obj("language popup", null, false);
            // The popup and its text, OK and Cancel objects are set into the controller through
            // Set by name; the popup starts hidden.
            Set(hc, "language_popup_fullobj", popup);
            Set(hc, "language_popup_text_obj", Txt("Restart in this language?", popup));
            Set(hc, "language_popup_ok_obj", Txt("OK", popup));
            Set(hc, "language_popup_cancel_obj", Txt("Cancel", popup));
            Frames(1);
            // Return opens Language, and Right picks Deutsch, which brings up the confirmation
            // with OK read first.
            Tap(KeyCode.Return);
            Tap(KeyCode.RightArrow);
            Heard(Loc.Get("settings_opened"), "Language", "Game language: English", "Game language: Deutsch",
                "Restart in this language?", "OK");
            Assert.True(popup.activeSelf);

            // Cancel closes the popup and keeps previous_language_index at 0. Right and Return on
            // OK then confirm Deutsch, set the index to 1 and return to the settings.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("Cancel");
            Assert.False(popup.activeSelf);
            Assert.Equal(0, hc.previous_language_index);
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.Return);
            Heard("Game language: Deutsch", "Restart in this language?", "OK", Loc.Get("settings_opened"), "Language");
            Assert.Equal(1, hc.previous_language_index);
        }

        // ---- latency calibration ----

        [Fact]
        public void Calibration_SliderScrollModesResetAndConfirm()
        {
            var hc = Home();
            var root = Obj("latency");
            var lc = root.AddComponent<LatencyController>();
            hc.latencypanel = Obj("latencypanel", root);
            Txt("Tap along to the beat", hc.latencypanel);
            var sliderRow = Obj("slider row", hc.latencypanel);
            Txt("Offset", sliderRow);
            lc.slider_latency = Obj("slider", sliderRow).AddComponent<Slider>();
            // The offset slider runs from -100 to 100 ms, and the mode group starts on its second
            // button, Jump.
            lc.slider_latency.minValue = -100;
            lc.slider_latency.maxValue = 100;
            lc.scrolling_mode_radio_buttons = Obj("modes", hc.latencypanel).AddComponent<RadioButtonGroup>();
            lc.scrolling_mode_radio_buttons.current_value = 1;
            lc.scrolling_mode_radio_buttons.buttons = new GameObject[2];
            // Each mode row holds a circle object, registered as the radio button, and a text
            // label.
            for (int i = 0; i < 2; i++)
            {
                var mode = Obj("mode", lc.scrolling_mode_radio_buttons.gameObject);
                lc.scrolling_mode_radio_buttons.buttons[i] = Obj("circle", mode);
                Txt(i == 0 ? "Scroll" : "Jump", mode);
            }
            // The three buttons are given the names btn_reset, btn_confirm and btn_cancel.
            Btn("Reset", root).name = "btn_reset";
            Btn("Confirm", root).name = "btn_confirm";
            Btn("Cancel", root).name = "btn_cancel";

            Frames(1);
            // Right moves the offset by 1 ms. Down reaches Scroll, read as unselected, and Return
            // selects it, so current_value becomes 0.
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("Tap along to the beat. Offset. 0 ms", Loc.Get("calibration_help"), "1 ms",
                "Scroll, " + Loc.Get("radio_unselected"), "Scroll, " + Loc.Get("radio_selected"));
            Assert.Equal(0, lc.scrolling_mode_radio_buttons.current_value);

            // A new avg_latency value is read out within one frame as 42 ms.
            lc.avg_latency = 42;
            Frames(1);
            // Two Downs pass Jump and reach Reset, whose click reads the offset back as 0 ms. Down
            // and Return on Confirm call clickConfirm and return to the menu.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("42 ms", "Jump, " + Loc.Get("radio_unselected"), "Reset", "Reset. 0 ms", "Confirm", Loc.Get("home_opened"));
            Assert.Equal(new[] { "clickConfirm" }, lc.calls);
        }

        // ---- audio buffer ----

        [Fact]
        public void Buffer_OpenedFromSettingsAdjustsAndApplies()
        {
            var hc = Home();
            hc.fullsettingspanel = Obj("settings");
            hc.txt_grouping_timing = Txt("Timing", hc.fullsettingspanel);
            hc.localized_settings_strings = new string[20];
            // Index 18 is the label of the buffer entry in the timing category.
            hc.localized_settings_strings[18] = "Audio buffer";
            hc.bufferpanel = Obj("bufferpanel", hc.fullsettingspanel, false);
            hc.set_sld_buffer = Obj("slider", hc.bufferpanel).AddComponent<Slider>();
            hc.set_sld_buffer.value = 0.5f;
            Btn("Apply", hc.bufferpanel, "applyBufferValues", hc);
            Btn("Back", hc.bufferpanel, "closeBufferPanel", hc);
            Frames(1);
            // Return opens Timing, and Return again opens the buffer panel. The slider at 0.5 is
            // read as 224, and one step Right as 228.
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            Frames(1);
            Tap(KeyCode.RightArrow);
            // Up from the slider wraps to Back, the last control, and Up again reaches Apply.
            // Return calls applyBufferValues and closes only the buffer panel.
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.Return);
            Heard(Loc.Get("settings_opened"), "Timing", "Audio buffer", "224", "228", "Back", "Apply");
            Assert.Equal(new[] { "applyBufferValues" }, hc.calls);
            Assert.False(hc.bufferpanel.activeSelf);
            Assert.True(hc.fullsettingspanel.activeSelf);
        }

        // ---- keyboard bindings ----

        [Fact]
        public void KeyBindings_GridOrderToggleAndSave()
        {
            var hc = Home();
            hc.localized_settings_strings = new[] { "On", "Off" };
            hc.fullsettingspanel = Obj("settings");
            hc.txt_grouping_controls = Txt("Controls", hc.fullsettingspanel);
            hc.controlspanel = Obj("controls", hc.fullsettingspanel, false);
            Btn("Key bindings", hc.controlspanel, "openKeyboardBindingPanel", hc);
            hc.controlspanel_keyboard = Obj("keyboard", null, false);
            var keys = new[] { ("D", 0f, 0f), ("A", 0f, 100f), ("S", 100f, 100f) }; // the bottom row first in the array
            hc.keyboard_buttons = new SettingsKeyboardButtonSelector[3];
            // Grid order comes from position, not array order: A and S share the top row at y 100,
            // and D sits below at y 0.
            for (int i = 0; i < 3; i++)
                hc.keyboard_buttons[i] = Btn(keys[i].Item1, hc.controlspanel_keyboard, y: keys[i].Item3, x: keys[i].Item2)
                    .gameObject.AddComponent<SettingsKeyboardButtonSelector>();
            Btn("Save", hc.controlspanel_keyboard, "saveKeyboardBindings", hc);
            Btn("Cancel", hc.controlspanel_keyboard, "cancelKeyboardBindings", hc);
            Frames(1);
            // Two Returns open Controls and then the binding panel on A. Right reaches S, and
            // Return switches it on.
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.Return);
            // Down from the top row reaches D, two more Downs pass Save to reach Cancel, and Up
            // goes back to Save. Its click saves and closes the panel.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.Return);
            Heard(Loc.Get("settings_opened"), "Controls", "Key bindings", "A: Off", "S: Off", "S: On", "D: Off", "Save", "Cancel", "Save");
            // keyboard_buttons[2] is S.
            Assert.True(hc.keyboard_buttons[2].selected);
            Assert.Equal(new[] { "saveKeyboardBindings" }, hc.calls);
            Assert.False(hc.controlspanel_keyboard.activeSelf);
        }

        // ---- collections settings ----

        [Fact]
        public void Collections_RowsEditingPopupsAndSaveClose()
        {
            var hc = Home();
            hc.fullsettingspanel = Obj("settings");
            hc.localized_settings_strings = new[] { "On", "Off" };
            hc.string_localizer_settings = Obj("localizer").AddComponent<StringLocalizer>();
            // The page's name and the selector toggle's label come from the localizer.
            hc.string_localizer_settings.strings["settings_customs_name"] = "Collections";
            hc.string_localizer_settings.strings["settings_customs_showselector"] = "Show selector";
            hc.customspanel = Obj("customs", null, false);
            var row = Obj("path row", hc.customspanel);
            Txt("Songs folder", row);
            hc.txt_customs_path = Obj("field", row).AddComponent<InputField>();
            hc.txt_customs_path.text = "/songs";
            Btn("Choose", row, "setCustomsPath", hc);
            // Open's listener carries the argument 0, which the calls list records as
            // "showFolderInFinder 0".
            Btn("Open", row).onClick.AddPersistentListener(hc, "showFolderInFinder", 0);
            hc.set_tog_collections_disable = Obj("toggle", hc.customspanel).AddComponent<Toggle>();
            Btn("Reload", hc.customspanel, "clickReloadCustoms", hc);
            Frames(1);
            // Return opens the Collections page, which reads the path row as its label and text.
            Tap(KeyCode.Return);
            Heard(Loc.Get("settings_opened"), "Collections", "Songs folder: /songs");

            // Editing the path speaks what was typed, removed, and where the caret went.
            Tap(KeyCode.Return);
            // Return above started editing. The added 2 is read as the typed character, and the
            // change from /songs2 to /song2 as the removed s.
            hc.txt_customs_path.text = "/songs2";
            Frames(1);
            hc.txt_customs_path.text = "/song2";
            Tap(KeyCode.Backspace);
            Tap(KeyCode.Home);
            // Return leaves the field, reading its text and then the whole row again.
            Tap(KeyCode.Return);
            Heard("2", "s", Loc.Get("input_start_of_line"), "/song2", "Songs folder: /song2");
            Assert.False(hc.txt_customs_path.isFocused);

            // Down reaches Choose and then Open, each read with the row and a hint. Return on Open
            // calls showFolderInFinder with 0 and is read again. Down and Right then switch Show
            // selector on.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.RightArrow);
            string open = "Songs folder: /song2: Open. " + Loc.Get("collections_show_folder");
            Heard("Songs folder: /song2: Choose. " + Loc.Get("collections_choose_folder"), open, open, "Show selector: Off", "Show selector: On");
            Assert.Equal(new[] { "showFolderInFinder 0" }, hc.calls);

            // The page's popups are read and closed through the game.
            hc.popup_reloadcollections_full = Obj("reload", null, false);
            Txt("Reload all collections?", hc.popup_reloadcollections_full);
            // Down reaches Reload, read twice with Return. The reload popup is read, and Escape
            // closes it.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.Escape);
            Assert.False(hc.popup_reloadcollections_full.activeSelf);
            // The error panel is shown directly. Each error display's text is read in order, and
            // Escape closes the panel.
            hc.panel_customerrors_full = Obj("errors");
            Txt("Song A: bad chart", Obj("error", hc.panel_customerrors_full).AddComponent<CustomTrackErrorDisplay>().gameObject);
            Txt("Song B: no audio", Obj("error", hc.panel_customerrors_full).AddComponent<CustomTrackErrorDisplay>().gameObject);
            Frames(1);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Escape);
            string reload = "Reload. " + Loc.Get("collections_reload");
            Heard(reload, reload, "Reload all collections?", "Song A: bad chart", "Song B: no audio");
            Assert.False(hc.panel_customerrors_full.activeSelf);

            // Two Escapes save and close the Collections page (saveCloseCustomsPanel), then the
            // settings.
            Tap(KeyCode.Escape);
            Tap(KeyCode.Escape);
            Assert.Equal(new[] { "showFolderInFinder 0", "saveCloseCustomsPanel" }, hc.calls);
            Assert.False(hc.customspanel.activeSelf || hc.fullsettingspanel.activeSelf);
        }

        // ---- file browser from the collections page ----

        [Fact]
        public void FileBrowser_ListsFoldersEditsRenamesAndPicks()
        {
            // A temp folder with a unique name holds Alpha with Inner inside, Beta, and a text
            // file; it is deleted in finally.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "hometest-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "Alpha", "Inner"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "Beta"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "notes.txt"), "");
            try
            {
                var hc = Home();
                hc.customspanel = Obj("customs");
                var row = Obj("path row", hc.customspanel);
                Txt("Songs folder", row);
                hc.txt_customs_path = Obj("field", row).AddComponent<InputField>();
                hc.txt_customs_path.text = dir;
                Btn("Choose", row, "setCustomsPath", hc);
                Frames(1);
                // Down reaches Choose, Return opens the browser, and Escape must close it again.
                Tap(KeyCode.DownArrow);
                Tap(KeyCode.Return);
                Tap(KeyCode.Escape);
                Assert.False(SimpleFileBrowser.FileBrowser.IsOpen);
                // Reopened, four Ups walk Cancel, Select, Beta and Alpha, and Return enters Alpha,
                // where Inner is read.
                Tap(KeyCode.Return);
                Spoken.Clear();
                Tap(KeyCode.UpArrow);
                Tap(KeyCode.UpArrow);
                Tap(KeyCode.UpArrow);
                Tap(KeyCode.UpArrow);
                Tap(KeyCode.Return);
                string folder = Loc.Get("filebrowser_folder");
                Heard(Loc.Get("ui_cancel"), Loc.Get("filebrowser_select"), "Beta: " + folder, "Alpha: " + folder, "Inner: " + folder);

                // The name field keeps what was typed when left with Escape; the context menu renames it.
                for (int i = 0; i < 3; i++) Tap(KeyCode.UpArrow);
                // The three Ups reach the name field. Return focuses it, Inner is typed, and
                // Escape leaves the field with the text kept.
                Tap(KeyCode.Return);
                SetField("Inner");
                Tap(KeyCode.Escape);
                // Five Ups reach the path line, which reads the current folder, Alpha.
                for (int i = 0; i < 5; i++) Tap(KeyCode.UpArrow);
                Assert.True(Said(Loc.Get("filebrowser_path") + ": " + System.IO.Path.Combine(dir, "Alpha")));
                // Return, two Downs and Return reach the rename entry for Inner. Typing Renamed
                // and pressing Return renames the folder on disk and reopens the options menu.
                Tap(KeyCode.Return);
                Tap(KeyCode.DownArrow);
                Tap(KeyCode.DownArrow);
                Spoken.Clear();
                Tap(KeyCode.Return);
                SetField("Renamed");
                Tap(KeyCode.Return);
                Frames(2);
                Assert.True(System.IO.Directory.Exists(System.IO.Path.Combine(dir, "Alpha", "Renamed")));
                Assert.Equal(new[] { Loc.Get("filebrowser_filename") + ": Inner", "Renamed", Loc.Get("ui_options") }, Spoken);

                // Five Ups reach Select, and Return closes the browser and writes the chosen
                // folder into the path field.
                for (int i = 0; i < 5; i++) Tap(KeyCode.UpArrow);
                Tap(KeyCode.Return);
                Assert.False(SimpleFileBrowser.FileBrowser.IsOpen);
                Assert.Equal(System.IO.Path.Combine(dir, "Alpha", "Renamed"), hc.txt_customs_path.text);
            }
            finally { System.IO.Directory.Delete(dir, true); }
        }

        /// <summary>Types into the focused field: its text changes and one frame runs.</summary>
        static void SetField(string text)
        {
            // Array.Find returns null when no field is focused, so setting text then throws and
            // fails the test at this call.
            System.Array.Find(Object.FindObjectsOfType<InputField>(), f => f.isFocused).text = text;
            Frames(1);
        }

        // ---- shared rules ----

        [Fact]
        public void Home_OverlaysTakeKeysFirstAndHiddenThingsAreNotOffered()
        {
            var hc = Home();
            hc.new_content_popup_objs = new[] { Obj("newcontent") };
            Txt("New songs", hc.new_content_popup_objs[0]);
            hc.fullsettingspanel = Obj("settings");
            // The settings panel is active but placed 800 units to the right, off screen, so the
            // mod must not treat it as open.
            hc.fullsettingspanel.transform.localPosition = new Vector3(800, 0, 0);
            Frames(1);
            // Return closes the new-content popup without calling the game. The next Return
            // reaches the menu and calls btnclick1.
            Tap(KeyCode.Return);
            Assert.Empty(hc.calls);
            Heard("New songs", Loc.Get("home_opened"));
            Tap(KeyCode.Return);
            Assert.Equal(new[] { "btnclick1" }, hc.calls); // settings still off screen: the menu has the keys
            hc.fullsettingspanel.transform.localPosition = new Vector3(0, 0, 0);
            // Back on screen and empty, the panel is announced as not found once per showing: once
            // now, and once after it is hidden and shown again.
            Frames(3);
            hc.fullsettingspanel.SetActive(false);
            Frames(1);
            hc.fullsettingspanel.SetActive(true);
            Frames(2);
            Heard(Loc.Get("settings_not_found"), Loc.Get("settings_not_found")); // once per showing of an empty panel
            hc.fullsettingspanel.SetActive(false);

            hc.fullcreditspanel = Obj("credits");
            Txt("Made by people", hc.fullcreditspanel);
            var open = Obj("open", hc.fullcreditspanel).AddComponent<RectTransform>();
            Txt("More credits", Btn(null, open.gameObject).gameObject);
            // A zero y scale hides the opener, so it is not offered. Down stays on the credits
            // text, and Return opens no extended credits.
            open.localScale = new Vector3(1, 0, 1);
            Set(hc, "btn_open_ext_credits", open);
            Frames(1);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard(Loc.Get("credits_panel_opened"), "Made by people", "Made by people");
            Assert.Null(hc.ext_credits_go);
        }

        [Fact]
        public void Settings_UnnamedCategoriesDroppedRadioTogglesAndSliderLimits()
        {
            var hc = Home();
            hc.fullsettingspanel = Obj("settings");
            hc.txt_grouping_controls = Txt("Controls", hc.fullsettingspanel);
            hc.set_sld_volume = Obj("volume", hc.fullsettingspanel).AddComponent<Slider>(); // audio has no header
            // Index 2 labels the mouse speed slider.
            hc.localized_settings_strings = new[] { "On", "Off", "Sensitivity" };
            hc.string_localizer_settings = Obj("localizer").AddComponent<StringLocalizer>();
            hc.string_localizer_settings.strings["settings_defaultmouse"] = "Default mouse";
            hc.string_localizer_settings.strings["settings_altmouse"] = "Alternative mouse";
            hc.controlspanel = Obj("controls", hc.fullsettingspanel, false);
            hc.setting_tog_abs = Obj("abs", hc.controlspanel);
            hc.setting_tog_rel = Obj("rel", hc.controlspanel);
            // Both mode objects get three children, and only rel's third child is hidden. The mod
            // reads that as Default mouse on and Alternative mouse off.
            for (int i = 0; i < 3; i++) { Obj("part", hc.setting_tog_abs); Obj("part", hc.setting_tog_rel, i != 2); }
            hc.set_sld_mousespeed = Obj("speed", hc.controlspanel).AddComponent<Slider>();
            hc.set_sld_mousespeed.value = 1;
            Frames(1);
            // The volume slider has no header, so audio is dropped and Controls is the only
            // category: Down reads it again, and Return opens it.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            // Return on Alternative mouse selects it, so Default mouse reads Off when Up comes
            // back to it. Right on the speed slider at its maximum of 1 leaves it at 100%.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.UpArrow);
            Heard(Loc.Get("settings_opened"), "Controls", "Controls", "Default mouse: On", "Alternative mouse: Off",
                "Alternative mouse: On", "Sensitivity: 100%", "Sensitivity: 100%", "Alternative mouse: On", "Default mouse: Off");
            Assert.Equal(1f, hc.set_sld_mousespeed.value);
        }

        [Fact]
        public void Popups_WaitForTheGameAndKeyGridSkipsUnavailableKeys()
        {
            var hc = Home();
            hc.fullsettingspanel = Obj("settings");
            hc.txt_grouping_language = Txt("Language", hc.fullsettingspanel);
            hc.language_buttons = new[] { Btn("English", hc.fullsettingspanel).gameObject, Btn("Deutsch", hc.fullsettingspanel).gameObject };
            hc.localized_settings_strings = new[] { "On", "Off" };
            hc.controlspanel_keyboard = Obj("keyboard", null, false);
            hc.keyboard_buttons = new SettingsKeyboardButtonSelector[3];
            for (int i = 0; i < 3; i++)
                hc.keyboard_buttons[i] = Btn("Key " + i, hc.controlspanel_keyboard, x: i).gameObject.AddComponent<SettingsKeyboardButtonSelector>();
            // The middle key is not interactable, so the grid skips it.
            hc.keyboard_buttons[1].GetComponent<Button>().interactable = false;
            Btn("Save", hc.controlspanel_keyboard, "saveKeyboardBindings", hc);
            Btn("Cancel", hc.controlspanel_keyboard, "cancelKeyboardBindings", hc);
            var popup = Obj("language popup");
            Set(hc, "language_popup_fullobj", popup);
            // While waitforclick is above zero, Return must not reach the popup; once it is zero,
            // Escape closes the popup.
            Set(hc, "waitforclick", 1f);
            Frames(1);
            Tap(KeyCode.Return);
            Assert.True(popup.activeSelf); // the game is not ready for a click yet
            Set(hc, "waitforclick", 0f);
            Tap(KeyCode.Escape);
            Assert.False(popup.activeSelf);
            Tap(KeyCode.Escape);
            Assert.False(hc.fullsettingspanel.activeSelf);

            // The binding panel is shown directly. Right from Key 0 skips Key 1 to Key 2, and the
            // Ups walk Key 0, Cancel and Save. Escape closes the panel with no save or cancel
            // call.
            hc.controlspanel_keyboard.SetActive(true);
            Spoken.Clear();
            Frames(1);
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.Escape);
            Heard("Key 0: Off", "Key 2: Off", "Key 0: Off", "Cancel", "Save");
            Assert.Empty(hc.calls);
            Assert.False(hc.controlspanel_keyboard.activeSelf);
        }
    }
}
