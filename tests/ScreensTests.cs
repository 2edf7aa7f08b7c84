/*
 * Drives each game screen through the loaded mod: a test loads a named scene, adds the game's
 * controller to a new object, fills its fields with hand-built objects and Text, then steps frames
 * and taps keys. Two kinds of check follow. Heard compares the exact lines spoken in order and
 * clears the log, so each check sees only new speech. Plain asserts read the controller fields
 * that the key presses changed. Fields are set before the first Frames call, and objects are
 * switched on between frames, so each step shows what is spoken when a screen, panel or slide
 * appears.
 */
using TromboneChampAccessibility;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Boot, save slots, story and the small screens, each through the loaded mod.</summary>
    public class ScreensTests : ModTest
    {
        /// <summary>
        /// Loads the scene before creating the controller and returns the component, so the test
        /// can fill its public fields before any frame runs.
        /// </summary>
        static T Screen<T>(string scene) where T : Component
        {
            SceneManager.LoadScene(scene);
            return new GameObject(typeof(T).Name).AddComponent<T>();
        }

        /// <summary>
        /// The label sits on a child object, not on the object holding the Button, so whatever is
        /// spoken for the button comes from its child Text.
        /// </summary>
        static GameObject Btn(string text, GameObject parent = null)
        {
            var go = Obj(text, parent);
            go.AddComponent<Button>();
            Txt(text, go);
            return go;
        }

        [Fact]
        public void Boot_LoadedWarningsSetupPopupAndLoadError()
        {
            var b = Screen<BrandingController>("branding");
            b.saveanim = Obj("saveanim").AddComponent<SaveAnimController>();
            b.saveanim.savecanvas = Obj("savecanvas").AddComponent<CanvasGroup>();
            b.saveanim.savetext = Txt("Do not turn off").gameObject;
            b.epwarningcg = Obj("ep").AddComponent<CanvasGroup>();
            b.epwarningtxt1 = Txt("Flashing lights").gameObject;
            b.epwarningtxt2 = Txt("Take care").gameObject;
            // One frame yields three lines: the mod's loaded notice, the save text, and both
            // warning texts joined with ". " into a single line.
            Frames(1);
            Heard(Loc.Get("mod_loaded"), "Do not turn off", "Flashing lights. Take care");

            // The popup starts inactive and is switched on only after its four options and Apply
            // exist.
            var popup = Obj("setup", null, false);
            Txt("Setup", popup);
            b.first_time_setup_objects = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                // Each option's children are Text (0), a box with a Button (1) and a marker (2).
                // Only option 1's marker starts active, and the check on the line after the key
                // taps reads child 2 as that marker.
                var option = b.first_time_setup_objects[i] = Obj("option", popup);
                Txt("Option " + (i + 1), option);
                Obj("box", option).AddComponent<Button>();
                Obj("marker", option, i == 0);
            }
            Btn("Apply", popup);
            b.first_time_mac_popup = popup;
            popup.SetActive(true);
            Frames(1);
            // First the whole popup is read as its title plus every option text, then the focused
            // first option with the on word, because its marker is active.
            Heard("Setup. Option 1. Option 2. Option 3. Option 4", "Option 1. " + Loc.Get("toggle_on"));
            // Focus order is options 1 to 4, then Apply. Down reaches option 2 (off). Return
            // toggles it without a spoken line. Up returns to option 1, and a second Up wraps to
            // Apply.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.UpArrow);
            Tap(KeyCode.UpArrow);
            Heard("Option 2. " + Loc.Get("toggle_off"), "Option 1. " + Loc.Get("toggle_on"), "Apply");
            // Return on option 2 switched on its marker, child 2.
            Assert.True(b.first_time_setup_objects[1].transform.GetChild(2).gameObject.activeSelf);
            // Return on Apply sets macsettingsapplied and hides the popup.
            Tap(KeyCode.Return);
            Assert.True(b.macsettingsapplied);
            Assert.False(popup.activeSelf);

            // The error object is created active, so its text is expected after a single frame.
            b.failed_to_load_error = Obj("error");
            Txt("2 tracks failed to load", b.failed_to_load_error);
            Frames(1);
            Heard("2 tracks failed to load");
        }

        [Fact]
        public void SaveSlots_SlotsDeleteButtonPopupAndClick()
        {
            // Only slot 1 holds a save and has label and data objects; slots 2 and 3 are null in
            // all three arrays.
            var c = Screen<SaveSlotController>("saveslot");
            c.titletext = Txt("Choose a save").gameObject;
            c.allsaves = new[] { new SavedCardCollection(), null, null };
            var labels = Obj("labels");
            Txt("Level", labels);
            var data = Obj("data");
            Txt("5", data);
            c.allTextLabels = new[] { labels, null, null };
            c.allTextData = new[] { data, null, null };
            c.allempties = new[] { Txt("Empty").gameObject, Txt("Empty").gameObject, Txt("Empty").gameObject };
            c.allDeleteButtons = new[] { Btn("Delete"), Btn("Delete"), Btn("Delete") };
            c.fullyesnoobj = Obj("popup", null, false);
            c.string_localizer = Obj("loc").AddComponent<StringLocalizer>();
            c.string_localizer.strings["saveslot_popup_delete"] = "Delete this save?";
            c.string_localizer.strings["saveslot_delete_yes"] = "Yes, delete";
            c.string_localizer.strings["saveslot_delete_no"] = "No, keep it";
            Frames(1);
            // Slot 1 is read as the localized select line with number 1, then its label and data
            // joined, giving "Level 5".
            Heard("Choose a save", Loc.Get("saveslot_select", 1) + ". Level 5");

            // Down moves from slot 1 to its delete button. Return opens the delete popup, which
            // speaks its prompt and then No first. Down reaches Yes. All three popup lines come
            // from string_localizer, not from Text objects.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.DownArrow);
            Heard("Delete", "Delete this save?", "No, keep it", "Yes, delete");
            Assert.Equal("deletesave", c.popup_mode);
            // Escape closes the popup without confirming and puts focus back on slot 1.
            Tap(KeyCode.Escape);
            Heard(Loc.Get("saveslot_select", 1) + ". Level 5");
            Assert.False(c.popupconfirmed);

            // Two Downs pass slot 1's delete button and land on slot 2, read with Empty.
            // hoveredbtn and clickedslot are zero-based, so slot 2 gives 1.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.DownArrow);
            Heard("Delete", Loc.Get("saveslot_select", 2) + ". Empty");
            Assert.Equal(1, c.hoveredbtn);
            Tap(KeyCode.Return);
            Assert.Equal(1, c.clickedslot);
        }

        [Fact]
        public void Loading_TitleThenFactOnceSet()
        {
            // The fact text starts empty. Two frames yield only the loading title. Once the text
            // is set, it is spoken within the next two frames.
            var c = Screen<LoadController>("loading");
            c.facttext = Txt("");
            Frames(2);
            Heard(Loc.Get("loading_screen"));
            c.facttext.text = "Trombones are brass";
            Frames(2);
            Heard("Trombones are brass");
        }

        [Fact]
        public void Playtest_NoticeRepeatAndOkOnce()
        {
            // The panel holds the notice and an OK button. One frame reads the notice, and Down
            // reads it again.
            var c = Screen<PlaytestAnims>("playtest");
            c.factpanel = Obj("panel");
            Txt("This is a playtest", c.factpanel);
            Btn("OK", c.factpanel);
            Frames(1);
            Tap(KeyCode.DownArrow);
            Heard("This is a playtest", "This is a playtest");
            // Two Returns on OK count only one click.
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            Assert.Equal(1, c.okclicks);
        }

        [Fact]
        public void Lock_KeysStatesClicksAndClose()
        {
            // Two keys and a Close button. haskeys marks only the left key as held, and
            // readytoanimate lets input through; compare the test where it stays unset.
            var c = Screen<LockController>("lock");
            c.textcanvas = Obj("text");
            Txt("Two locks", c.textcanvas);
            c.buttonspanel = Obj("buttons");
            c.keys = new[] { Obj("left", c.buttonspanel), Obj("right", c.buttonspanel) };
            c.closebutton = Btn("Close", c.buttonspanel);
            c.haskeys = new[] { true, false };
            c.readytoanimate = true;
            Frames(1);
            // The lock text is spoken, then key 1 with its held state, since haskeys[0] is true.
            Heard("Two locks", Loc.Get("lock_key", 1) + ". " + Loc.Get("lock_key_has"));

            // Return on key 1 opens it silently. Right reads key 2 as locked, and Return is
            // pressed on it. Left reads key 1 as open now. Up reaches Close. Both entries of
            // opened end true.
            Tap(KeyCode.Return);
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.LeftArrow);
            Tap(KeyCode.UpArrow);
            Heard(Loc.Get("lock_key", 2) + ". " + Loc.Get("lock_key_locked"),
                  Loc.Get("lock_key", 1) + ". " + Loc.Get("lock_key_open"), "Close");
            Assert.Equal(new[] { true, true }, c.opened);
            Tap(KeyCode.Return);
            Assert.True(c.panelclosed);
        }

        [Fact]
        public void Tutorial_SlidesPrevNextAndPlay()
        {
            // Return on the first slide speaks the intro, then the page counter and the slide text
            // joined, but does not end the tutorial while the play button is not shown.
            var c = Screen<TutorialController>("tutorial");
            c.tutorial_textfield = Txt("Aim with the mouse");
            c.tutorial_pagecounter = Txt("1/2");
            c.btn_play = Btn("Play");
            Frames(1);
            Tap(KeyCode.Return);
            Heard(Loc.Get("tutorial_intro"), "1/2. Aim with the mouse");
            Assert.False(c.tutorialended);

            c.tutorial_textfield.text = "Click to toot";
            c.tutorial_pagecounter.text = "2/2";
            // With btn_play_shown set, Right reads the second slide and appends the play button's
            // label.
            c.btn_play_shown = true;
            Tap(KeyCode.RightArrow);
            Heard("2/2. Click to toot. Play");
            // Left returns to slide 0. slidenum is read by reflection because it is not public.
            // Return still ends the tutorial, so ending depends on btn_play_shown and not on the
            // slide number.
            Tap(KeyCode.LeftArrow);
            Assert.Equal(0, Get(c, "slidenum"));
            Tap(KeyCode.Return);
            Assert.True(c.tutorialended);
        }

        [Fact]
        public void Story_IntroSlidesAndSkip()
        {
            // The second slide starts inactive and is switched on while the first is still active.
            // The first is then switched off, and each slide is expected once, in order of
            // appearance, after the intro line.
            var c = Screen<FirstTimeStoryAnims>("story");
            c.tsc = Obj("tsc").AddComponent<TextSlidesController>();
            c.tsc.textslides_obj = Obj("slides");
            var first = Txt("Long ago", c.tsc.textslides_obj).gameObject;
            var second = Txt("A trombone", c.tsc.textslides_obj, false).gameObject;
            Frames(2);
            second.SetActive(true); // the next slide comes in while the first fades out
            Frames(3);
            first.SetActive(false);
            Frames(2);
            Heard(Loc.Get("story_intro"), "Long ago", "A trombone");
            // Escape sets the non-public clicked_skip field, read by reflection.
            Tap(KeyCode.Escape);
            Assert.True((bool)Get(c, "clicked_skip"));
        }

        [Fact]
        public void FinalLevel_OpenedAndEachNewSlide()
        {
            // Same overlapping-slide pattern as the story test, but the slides sit directly under
            // allslides with no TextSlidesController.
            var c = Screen<FinalLevelController>("finallevel");
            c.allslides = Obj("slides");
            var first = Txt("The end nears", c.allslides).gameObject;
            var second = Txt("One last song", c.allslides, false).gameObject;
            Frames(2);
            second.SetActive(true); // the next slide comes in while the first fades out
            Frames(3);
            first.SetActive(false);
            Frames(2);
            Heard(Loc.Get("finallevel_opened"), "The end nears", "One last song");
        }

        [Fact]
        public void Credits_SlidesYouDidItAndCredits()
        {
            // Both slides are active from the start and are read once each, in child order. The
            // two later objects are read only when each is switched on.
            var c = Screen<ClosingCreditsController>("credits");
            c.tsc = Obj("tsc").AddComponent<TextSlidesController>();
            c.tsc.textslides_obj = Obj("slides");
            Txt("Thank you", c.tsc.textslides_obj);
            Txt("Goodbye", c.tsc.textslides_obj); // two slides active at once: each is read once
            c.youdidit_text = Obj("youdidit", null, false);
            Txt("You did it!", c.youdidit_text);
            c.credits_obj = Obj("credits", null, false);
            Txt("Made by many", c.credits_obj);
            Frames(2);
            c.youdidit_text.SetActive(true);
            Frames(1);
            c.credits_obj.SetActive(true);
            Frames(2);
            Heard(Loc.Get("credits_opened"), "Thank you", "Goodbye", "You did it!", "Made by many");
        }

        [Fact]
        public void LanguageChange_SpeaksInTheNewLanguage()
        {
            // Switching the locale to "de" after loading the language scene makes the mod speak
            // its line in German within two frames.
            SceneManager.LoadScene(SceneHelper.LanguageChangeScene);
            LocalizationSettings.SelectedLocale = Locale.CreateLocale("de");
            try
            {
                Frames(2);
                Heard("Sprache geaendert");
            }
            finally
            {
                // The locale is reset and Loc refreshed even if the check fails. The mod is loaded
                // once per process and tests run one at a time, so a leftover German locale would
                // change the lines expected by later tests.
                LocalizationSettings.SelectedLocale = null;
                Loc.RefreshLanguage();
            }
        }

        [Fact]
        public void TootVessel_LatchChestPopupDialogueAndRoom()
        {
            // The popup body, continue button, blocker and latch start inactive, so only the
            // opened notice is spoken at first. The latch gets five buttons, and its non-public
            // num_s is set to 3 for the score line.
            var v = Screen<TootVesselSceneScript>("tootvessel");
            v.popupobj = Obj("popup");
            var body = Obj("body", v.popupobj, false);
            v.popuptxt = Txt("Open it?", body);
            v.btn1txt = Txt("Yes", body);
            v.btn2txt = Txt("No", body);
            v.btn_cont_dialogue = Obj("cont", null, false);
            v.diagsub = Txt("");
            v.dialogueBGBlocker = Obj("blocker", null, false);
            var latch = Obj("latch", null, false).AddComponent<LatchController>();
            latch.latchbuttons = new GameObject[5];
            for (int i = 0; i < 5; i++) latch.latchbuttons[i] = Obj("latch" + i, latch.gameObject);
            Set(latch, "num_s", 3);
            var chest = Obj("chest").AddComponent<ChestOpening>();
            chest.prizepanel = Obj("prize", chest.gameObject, false);
            Txt("'Gold card'", chest.prizepanel);
            chest.okbtn = Btn("OK", chest.prizepanel);
            Frames(1);
            Heard(Loc.Get("tootvessel_opened"));

            // Activating the latch speaks the score with 3. Each Return speaks a progress line
            // with 1. Escape speaks the failed line and hides the latch.
            latch.gameObject.SetActive(true);
            Frames(1);
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            Tap(KeyCode.Escape);
            Heard(Loc.Get("tootvessel_latch_score", 3), Loc.Get("tootvessel_latch_progress", 1),
                  Loc.Get("tootvessel_latch_progress", 1), Loc.Get("tootvessel_latch_failed"));
            Assert.False(latch.gameObject.activeSelf);

            // With screenopen set, Return speaks the chest line and "1". Opening the prize panel
            // reads the card name without its quotes, then focuses OK. Return on OK clears
            // screenopen.
            chest.screenopen = true;
            Tap(KeyCode.Return);
            chest.prizepanel.SetActive(true);
            Frames(1);
            Tap(KeyCode.Return);
            Heard(Loc.Get("chest"), "1", "Gold card", "OK");
            Assert.False(chest.screenopen);

            // Showing the popup body reads the prompt and Yes. Down reads No, and Return records
            // "no".
            body.SetActive(true);
            Frames(1);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Heard("Open it?", "Yes", "No");
            Assert.Equal("no", v.popupanswer);

            // Blocker and continue button showing with a subtitle: the subtitle is spoken, and
            // Return counts one dialogue click.
            v.dialogueBGBlocker.SetActive(true);
            v.btn_cont_dialogue.SetActive(true);
            v.diagsub.text = "Welcome aboard";
            Frames(1);
            Tap(KeyCode.Return);
            Heard("Welcome aboard");
            Assert.Equal(1, v.diagclicks);
            v.dialogueBGBlocker.SetActive(false);

            // With the blocker hidden, Return clicks the hatch. Holding L sets tooting only while
            // the key is down. Escape goes home only after the non-public user_can_leave is set.
            Tap(KeyCode.Return);
            Assert.True(v.hatchclicked);
            Engine.Press(KeyCode.L);
            Frames(1);
            Assert.True(v.tooting);
            Engine.Release(KeyCode.L);
            Frames(1);
            Assert.False(v.tooting);
            Tap(KeyCode.Escape);
            Assert.False(v.returnedhome);
            Set(v, "user_can_leave", true);
            Tap(KeyCode.Escape);
            Assert.True(v.returnedhome);
        }

        [Fact]
        public void TootVesselPostGame_PopupDialogueCardsGridAndOrb()
        {
            // Here the popup body is active from the start, so the prompt and Yes are read on
            // opening, and Return answers with the focused Yes.
            var p = Screen<TootVesselPostGameScript>("tootvesselpost");
            p.popupobj = Obj("popup");
            var body = Obj("body", p.popupobj);
            p.popuptxt = Txt("Take a card?", body);
            p.btn1txt = Txt("Yes", body);
            p.btn2txt = Txt("No", body);
            p.btn_cont_dialogue = Obj("cont", null, false);
            p.diagsub = Txt("You came back");
            p.dialogueBGBlocker = Obj("blocker", null, false);
            p.card_grid_panel = Obj("floorcards", null, false);
            p.bgelements_initial = new GameObject[6];
            p.bgelements_initial[4] = Obj("card1");
            p.bgelements_initial[5] = Obj("card2", null, false);
            var grid = Obj("grid", null, false);
            grid.AddComponent<RectTransform>();
            Set(p, "gridcard_panel", grid);
            Frames(1);
            Tap(KeyCode.Return);
            Heard(Loc.Get("tootvessel_postgame_opened"), "Take a card?", "Yes");
            Assert.Equal("yes", p.popupanswer);

            // The subtitle is not spoken within the first 20 frames but is spoken by frame 50.
            p.dialogueBGBlocker.SetActive(true);
            p.btn_cont_dialogue.SetActive(true);
            Frames(20);
            Assert.Empty(Spoken);
            Frames(30);
            Heard("You came back");
            Tap(KeyCode.Return);
            Assert.Equal(1, p.diagclicks);
            p.dialogueBGBlocker.SetActive(false);

            // Floor cards come from bgelements_initial slots 4 and 5; slots 0 to 3 stay null. An
            // active card is read as available and an inactive one as unavailable. Return on card
            // 2 speaks only the unavailable word and clicks nothing. Up goes back to card 1, and
            // Return clicks it as index 0.
            string available = Loc.Get("tootvessel_card_available"), unavailable = Loc.Get("tootvessel_card_unavailable");
            p.card_grid_panel.SetActive(true);
            Frames(1);
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.UpArrow);
            Heard(Loc.Get("tootvessel_floor_card", 1, available), Loc.Get("tootvessel_floor_card", 2, unavailable),
                  unavailable, Loc.Get("tootvessel_floor_card", 1, available));
            Tap(KeyCode.Return);
            Assert.Equal(0, p.clickedfloorcard);
            p.card_grid_panel.SetActive(false);

            // A gold status of 1 at index 0 makes grid card 1 available. localsave is global, so
            // the finally block restores 0 for later tests.
            GlobalVariables.localsave.cardcollectionstatus_gold[0] = 1;
            try
            {
                grid.SetActive(true);
                Spoken.Clear();
                Frames(1);
                Heard(Loc.Get("tootvessel_grid_card", 1, available));
                Tap(KeyCode.Return);
                // Return clicks grid card 1 as index 0, and Escape hides the grid.
                Assert.Equal(0, p.clickedgridcard);
                Tap(KeyCode.Escape);
                Assert.False(grid.activeSelf);
            }
            finally { GlobalVariables.localsave.cardcollectionstatus_gold[0] = 0; }

            // Forcing the non-public scene_phase to "orb_room": Return speaks the orb hint and
            // clicks the orb, and Escape leaves once user_can_leave is set.
            Set(p, "scene_phase", "orb_room");
            Spoken.Clear();
            Frames(1);
            Tap(KeyCode.Return);
            Heard(Loc.Get("tootvessel_orb_hint"));
            Assert.True(p.orbclicked);
            Set(p, "user_can_leave", true);
            Tap(KeyCode.Escape);
            Assert.True(p.returnedhome);
        }

        // ----- shared rules -----

        [Fact]
        public void VesselEscape_AnswersOrIsSwallowedBeforeTheGameLeaves()
        {
            // Leaving is allowed, but while the popup body is active, Escape answers "no" instead
            // of leaving.
            var v = Screen<TootVesselSceneScript>("tootvessel");
            v.popupobj = Obj("popup");
            Obj("body", v.popupobj);
            v.chestscript = Obj("chest").AddComponent<ChestOpening>();
            Set(v, "user_can_leave", true);
            Frames(1);
            Tap(KeyCode.Escape);
            Assert.Equal("no", v.popupanswer);
            // With the chest screen open, Escape also stays in the vessel.
            v.chestscript.screenopen = true;
            Tap(KeyCode.Escape);
            Assert.False(v.returnedhome);

            // In the post-game scene, an open floor-card panel keeps Escape from leaving.
            var p = Screen<TootVesselPostGameScript>("tootvesselpost");
            p.card_grid_panel = Obj("floorcards");
            Set(p, "user_can_leave", true);
            Frames(1);
            Tap(KeyCode.Escape);
            Assert.False(p.returnedhome);
        }

        [Fact]
        public void SaveSlotPopup_NewSavePromptAndButtonFallbacks()
        {
            // With mode newsave and save_popup_interacting 2, the prompt is built from two
            // localized parts around slot number 3 (2 + 1). The button is read from its visible
            // Text, "Cancel", not from the localized "Oops, no text". The second button is focused
            // first.
            var c = Screen<SaveSlotController>("saveslot");
            c.fullyesnoobj = Obj("popup", null, false);
            c.popup_prompt_text = Txt("Visible prompt", c.fullyesnoobj);
            c.string_localizer = Obj("loc").AddComponent<StringLocalizer>();
            c.string_localizer.strings["saveslot_popup_new_01"] = "New game in slot #";
            c.string_localizer.strings["saveslot_popup_new_02"] = "?";
            c.string_localizer.strings["saveslot_new_no"] = "Oops, no text";
            c.button_localizers = new LocalizeStringEvent[2];
            for (int i = 0; i < 2; i++)
            {
                c.button_localizers[i] = Obj("button", c.fullyesnoobj).AddComponent<LocalizeStringEvent>();
                Txt(i == 0 ? "Create" : "Cancel", c.button_localizers[i].gameObject);
            }
            Frames(1);
            c.popup_mode = "newsave";
            c.save_popup_interacting = 2;
            c.fullyesnoobj.SetActive(true);
            Spoken.Clear();
            Frames(1);
            Heard("New game in slot #3?", "Cancel");

            // In any other mode, the visible prompt Text is read. Return on Cancel leaves
            // popupconfirmed false and returns focus to slot 1, read without label data since none
            // is set.
            c.popup_mode = "other";
            c.fullyesnoobj.SetActive(false);
            Frames(1);
            c.fullyesnoobj.SetActive(true);
            Spoken.Clear();
            Frames(1);
            Tap(KeyCode.Return);
            Heard("Visible prompt", "Cancel", Loc.Get("saveslot_select", 1));
            Assert.False(c.popupconfirmed);
        }

        [Fact]
        public void Boot_WarningWaitsForFadeAndStateUsesGameText()
        {
            // With alpha 0.3 the warning stays silent; at 0.8 it is spoken. epwarningtxt1 is
            // unset, so the joined line begins with the ". " separator.
            var b = Screen<BrandingController>("branding");
            b.epwarningcg = Obj("ep").AddComponent<CanvasGroup>();
            b.epwarningcg.alpha = 0.3f;
            b.epwarningtxt2 = Txt("Take care").gameObject;
            Frames(1);
            Heard(Loc.Get("mod_loaded"));
            b.epwarningcg.alpha = 0.8f;
            Frames(1);
            Heard(". Take care");

            // The setup options have no marker children, so each reads as off, using the game's
            // localized word from string_localizer. Spoken[1] is the first option because
            // Spoken[0] is the popup summary.
            b.string_localizer = Obj("loc").AddComponent<StringLocalizer>();
            b.string_localizer.strings["settings_toggle_off"] = "Desactivado";
            b.first_time_setup_objects = new GameObject[4];
            b.first_time_mac_popup = Obj("setup");
            for (int i = 0; i < 4; i++) Txt("Option " + (i + 1), b.first_time_setup_objects[i] = Obj("option", b.first_time_mac_popup));
            Frames(1);
            Assert.Equal("Option 1. Desactivado", Spoken[1]);
        }

        [Fact]
        public void LockAndTutorial_InputWaitsForTheGameButEscapeCloses()
        {
            // readytoanimate is not set, so Return on a key does nothing, yet Escape still closes
            // the panel.
            var c = Screen<LockController>("lock");
            c.buttonspanel = Obj("buttons");
            c.keys = new[] { Obj("left", c.buttonspanel), Obj("right", c.buttonspanel) };
            c.closebutton = Obj("close", c.buttonspanel);
            Frames(1);
            Tap(KeyCode.Return);
            Assert.False(c.panelclosed);
            Tap(KeyCode.Escape);
            Assert.True(c.panelclosed);

            // With the non-public buttons_clickable set to false, Right leaves slidenum at 0.
            var t = Screen<TutorialController>("tutorial");
            Set(t, "buttons_clickable", false);
            Frames(1);
            Tap(KeyCode.RightArrow);
            Assert.Equal(0, Get(t, "slidenum"));
        }
    }
}
