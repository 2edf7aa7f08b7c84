/*
 * Drives the level select with its leaderboard, collection chooser and delete modal, character
 * select for one player, the workshop and multiplayer, and the card collection through simulated
 * key taps, then checks both the spoken lines and the game state the taps changed. Each test
 * builds a screen with a factory such as LevelSelect, CharSelect or Cards and fills the
 * controller's fields with labeled objects. It runs a frame so the screen is announced, then
 * alternates Tap with assertions on Spoken and on the controller. The clicks lists record which
 * game methods ran, so an empty or exact list shows which keys were held back from the game's own
 * handlers. GlobalVariables is static and shared between tests, so LevelSelect sets the values it
 * depends on and some tests put changed values back before they return.
 */
using System.Collections.Generic;
using System.Linq;
using TromboneChampAccessibility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Level select, its leaderboard and collections, character select (single, workshop, multiplayer), card collection.</summary>
    public class SelectTests : ModTest
    {
        /// <summary>An object whose caption is a Text child.</summary>
        static GameObject Labeled(string s, GameObject parent = null)
        {
            // Labeled returns the outer object so callers can hide, show or parent it, while its
            // Text child carries the same string the spoken lines are expected to contain; passing
            // a parent nests it, as the leaderboard tabs and modal buttons need.
            var g = Obj(s, parent);
            Txt(s, g);
            return g;
        }

        /// <summary>
        /// Builds a level select holding two tracks: index 0 has difficulty 3, grade A and scores
        /// {0, 12500}, and index 1 has difficulty 7, no user_scores and json_format set. The scene
        /// is loaded first, and turbo, practice and sort are reset on every call so that a value
        /// left by an earlier test cannot change what is read.
        /// </summary>
        internal static LevelSelectController LevelSelect()
        {
            SceneManager.LoadScene("levelselect");
            GlobalVariables.turbomode = false;
            GlobalVariables.practicemode = 1f;
            GlobalVariables.sortmode = "default";
            var c = Obj("LevelSelectController").AddComponent<LevelSelectController>();
            // The first track is read as title, composer, difficulty, letter grade and score, and
            // the score is expected as 12500.ToString("n0"), so its group separator follows the
            // current culture.
            c.alltrackslist.Add(new SingleTrackData { difficulty = 3, user_scores = new SingleTrackData.UserScores { letter_grade = "A", scores = new[] { 0, 12500 } } });
            c.alltrackslist.Add(new SingleTrackData { difficulty = 7, json_format = true });
            c.longsongtitle = Txt("Song A");
            c.songcomposer = Txt("Composer A");
            // PLAY and TURBO are set on every level select; the submenu opens on Play and one Down
            // reaches Turbo, while the other entries appear only when a test assigns their
            // buttons.
            c.playbtnobj = Labeled("PLAY");
            c.btnturbo = Labeled("TURBO");
            return c;
        }

        [Fact]
        public void LevelSelect_ReadsSongs_AndDrivesSubMenu()
        {
            var c = LevelSelect();
            // One frame lets the screen and the selected track be announced before any key is
            // tapped.
            Frames(1);
            Assert.Contains(Loc.Get("levelselect_opened"), Spoken);
            // Worked example: for track 0 the expected line is "Song A, Composer A", the
            // difficulty-3 text, "A" and 12500 formatted with group separators, all joined with ",
            // ".
            Assert.Contains(string.Join(", ", "Song A", "Composer A", Loc.Get("levelselect_difficulty", 3), "A", 12500.ToString("n0")), Spoken);
            Tap(KeyCode.DownArrow); // the game's own Update moves to the next track
            // songindex goes from 0 to 1, so the next line read is the second track's, with
            // difficulty 7 and the no-score text in place of a grade and score.
            Assert.Equal(1, c.songindex);
            Assert.Contains(string.Join(", ", "Song A", "Composer A", Loc.Get("levelselect_difficulty", 7), Loc.Get("levelselect_noscore")), Spoken);

            // L opens the submenu, and from then on the arrows move between its entries rather
            // than between tracks.
            Tap(KeyCode.L);
            Assert.Contains(Loc.Get("levelselect_submenu_opened") + ", PLAY", Spoken);
            Tap(KeyCode.DownArrow); // held back from the game: the track stays
            Assert.Equal(1, c.songindex);
            Assert.Contains("TURBO: " + Loc.Get("toggle_off"), Spoken);
            // Enter on Turbo flips GlobalVariables.turbomode from false to true, and the new state
            // is read as on.
            Tap(KeyCode.Return);
            Assert.True(GlobalVariables.turbomode);
            Assert.Contains("TURBO: " + Loc.Get("toggle_on"), Spoken);
            Assert.Empty(c.clicks); // Enter did not reach the game's clickPlay
            // Escape closes only the submenu; back_clicked staying false shows that the game did
            // not also leave the screen.
            Tap(KeyCode.Escape);
            Assert.Contains(Loc.Get("levelselect_submenu_closed"), Spoken);
            Assert.False(c.back_clicked);
            // turbomode is static, so it is put back for later tests.
            GlobalVariables.turbomode = false;
        }

        [Fact]
        public void LevelSelect_Leaderboard_TabsRowsHelpAndClose()
        {
            var c = LevelSelect();
            // With window_open true the first frame reads the board instead of the tracks: its
            // title, the active tab and then each score row.
            var board = Obj("board").AddComponent<LeaderboardManager>();
            c.leaderboardmanager = board;
            board.window_open = true;
            board.txt_trackname = Txt("Song A scores", board.gameObject);
            board.tabs = new[] { Labeled("GLOBAL", board.gameObject), Labeled("FRIENDS", board.gameObject) };
            board.helppanel = Labeled("Scores reset weekly", board.gameObject);
            board.helppanel.SetActive(false);
            // scores and readytoclick are written through Set rather than assigned; readytoclick
            // is left false in the loading test, where Escape does not close the board.
            Set(board, "scores", new[] { Labeled("1 Alice 900", board.gameObject) });
            Set(board, "readytoclick", true);
            Frames(1);
            // Skip(1) drops the first announcement, leaving the title, GLOBAL as the active tab
            // and the single row, in that order.
            Assert.Equal(new[] { "Song A scores", "GLOBAL", "1 Alice 900" }, Spoken.Skip(1));
            // Right moves focus to FRIENDS and reads it, and Enter then selects that tab, making
            // activetab 1.
            Tap(KeyCode.RightArrow);
            Assert.Equal("FRIENDS", Spoken.Last());
            Tap(KeyCode.Return);
            Assert.Equal(1, Get(board, "activetab"));
            // L shows the help panel and reads its text; the first Escape hides only that panel,
            // and the second closes the board and deactivates it.
            Tap(KeyCode.L);
            Assert.Equal("Scores reset weekly", Spoken.Last());
            Tap(KeyCode.Escape);
            Assert.False(board.helppanel.activeSelf);
            Assert.True(board.gameObject.activeSelf);
            Tap(KeyCode.Escape);
            Assert.False(board.window_open);
            Assert.False(board.gameObject.activeSelf);
            Assert.False(c.back_clicked); // the Escape that closed the board did not also leave the screen
        }

        [Fact]
        public void LevelSelect_CollectionChooser_GuardHoldsBackChooserAndPlay()
        {
            var c = LevelSelect();
            // Assigning btn_collections_full adds a Collections entry, which is two Downs from
            // Play in this setup.
            c.btn_collections_full = Labeled("COLLECTIONS");
            var chooser = Obj("chooser").AddComponent<CollectionChooser>();
            // The chooser's name text starts empty; the names are expected to come from
            // all_collections, first Base game and then Favorites.
            chooser.txt_collection_name = Txt("", chooser.gameObject);
            chooser.all_collections.AddRange(new[] { "Base game", "Favorites" });
            c.collection_chooser = chooser;
            Frames(1);
            Tap(KeyCode.L);
            Tap(KeyCode.DownArrow); Tap(KeyCode.DownArrow);
            Assert.Equal(Loc.Get("levelselect_collections"), Spoken.Last());
            // Press and Frame are used instead of Tap so that Enter stays held across frames; the
            // guard has to keep the chooser's own Update from also acting on that same Enter.
            Engine.Press(KeyCode.Return);
            Engine.Frame(); // opens the chooser; its own Update does not take the same Enter
            Assert.Equal(CollectionChooser.window_states.open, chooser.window_state);
            // An empty chooser.clicks confirms that the held Enter was not passed on to the
            // chooser.
            Assert.Empty(chooser.clicks);
            c.clickPlay(); // a click on Play while the guard is on is held back
            Assert.Empty(c.clicks);
            // After Enter is released and three frames pass, the guard is off: the chooser reads
            // its first collection, Right moves to the next, and clickPlay is recorded once.
            Engine.Release(KeyCode.Return);
            Frames(3);
            Assert.Equal("Base game", Spoken.Last());
            Tap(KeyCode.RightArrow);
            Assert.Equal("Favorites", Spoken.Last());
            c.clickPlay();
            Assert.Equal(new[] { "clickPlay" }, c.clicks);
        }

        [Fact]
        public void LevelSelect_DeleteModal_AndFirstTimePopup()
        {
            var c = LevelSelect();
            c.songindex = 1; // a custom (json) track can be deleted
            c.btn_del_full = Labeled("DELETE");
            c.string_localizer = Obj("loc").AddComponent<StringLocalizer>();
            // The modal's text is built from these two localizer keys, with head and body joined
            // by the separator that the expected string shows.
            c.string_localizer.strings["popup_conf_deltrack_head"] = "Delete track?";
            c.string_localizer.strings["popup_conf_deltrack_body"] = "This cannot be undone";
            c.modal_confirm_container = Obj("modal");
            // YES and NO get Button components and are read in that order once Delete shows the
            // modal; the container starts hidden.
            Labeled("YES", c.modal_confirm_container).AddComponent<Button>();
            Labeled("NO", c.modal_confirm_container).AddComponent<Button>();
            c.modal_confirm_container.SetActive(false);
            // The first-time popup is active, so it is the last thing read on the first frame, and
            // Enter dismisses it before L opens the submenu.
            c.first_time_popupcanvas = Labeled("Welcome to track select");
            Frames(1);
            Assert.Equal("Welcome to track select", Spoken.Last());
            Tap(KeyCode.Return);
            Assert.False(c.first_time_popupcanvas.activeSelf);

            Tap(KeyCode.L);
            Tap(KeyCode.UpArrow); // wraps from Play to the last button, Delete
            Assert.Equal("DELETE", Spoken.Last());
            Tap(KeyCode.Return);
            // The modal is read as one line of head and body, followed by its first button.
            Assert.Equal(new[] { "Delete track?。This cannot be undone", "YES" }, Spoken.Skip(Spoken.Count - 2));
            Tap(KeyCode.DownArrow);
            Assert.Equal("NO", Spoken.Last());
            // Enter on NO hides the modal without any game method running.
            Tap(KeyCode.Return);
            Assert.False(c.modal_confirm_container.activeSelf);
            Assert.Empty(c.clicks); // NO cancels: no clickConfirmationOK
        }

        [Fact]
        public void LevelSelect_SortWrapsAndPracticeReadsPercent()
        {
            var c = LevelSelect();
            // With PRACTICE and SORT also set, two Downs from Play reach Practice and a third
            // reaches Sort.
            c.btnpractice = Labeled("PRACTICE");
            c.sortbutton = Labeled("SORT");
            // tag is set as the current sort mode, so that Enter on Sort has to wrap back to
            // default.
            GlobalVariables.sortmode = "tag";
            Frames(1);
            Tap(KeyCode.L);
            Tap(KeyCode.DownArrow); Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            // practicemode starts at 1 from LevelSelect, and a single Enter on Practice is
            // expected to leave it read as 75%.
            Assert.Equal("PRACTICE: 75%", Spoken.Last());
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return); // the last sort mode wraps to the first
            Assert.Equal("default", GlobalVariables.sortmode);
            Assert.Equal(Loc.Get("levelselect_sort", Loc.Get("sort_default")), Spoken.Last());
        }

        [Fact]
        public void LevelSelect_Leaderboard_LoadingAndNotReady()
        {
            var c = LevelSelect();
            var board = Obj("board").AddComponent<LeaderboardManager>();
            c.leaderboardmanager = board;
            board.window_open = true;
            // An active loading spinner makes the board read the loading text instead of its tabs
            // and rows.
            board.loadingspinner = Obj("spinner", board.gameObject);
            Frames(1);
            Assert.Equal(Loc.Get("leaderboard_loading"), Spoken.Last());
            // Once the spinner is hidden and an error row exists, the next navigation key reads
            // the error.
            board.loadingspinner.SetActive(false);
            board.errors = new[] { Labeled("Could not connect", board.gameObject) };
            Tap(KeyCode.DownArrow);
            Assert.Equal("Could not connect", Spoken.Last());
            Tap(KeyCode.Escape); // not ready to click: stays open
            Assert.True(board.window_open);
            Assert.False(c.back_clicked);
        }

        /// <summary>
        /// Each button gets a labeled child as img_text, and its name is what is read; the buttons
        /// keep the order of the names passed in.
        /// </summary>
        static CharSelectButtonController[] Buttons(params string[] names) =>
            names.Select(n => { var b = Obj("btn " + n).AddComponent<CharSelectButtonController>(); b.img_text = Labeled(n, b.gameObject); return b; }).ToArray();

        /// <summary>
        /// Builds a character select with three characters (the third locked), two trombones, one
        /// sound set and two vibes with Calm preselected. No extras and no workshop are set, so
        /// tests that need those sections add them.
        /// </summary>
        static CharSelectController_new CharSelect()
        {
            SceneManager.LoadScene("charselect");
            var c = Obj("CharSelectController_new").AddComponent<CharSelectController_new>();
            c.char_names.AddRange(new[] { "Beezerly", "Appaloosa", "Kaizyle" });
            c.all_char_button_controllers = Buttons("Beezerly", "Appaloosa", "Kaizyle");
            // Kaizyle is locked so that a test can check that a locked choice is read with the
            // lock text but is not chosen.
            c.all_char_button_controllers[2].locked = true;
            c.tromb_names.AddRange(new[] { "Brass", "Silver" });
            c.all_tromb_button_controllers = Buttons("Brass", "Silver");
            c.all_sfx_buttons = Buttons("Default");
            c.all_vibe_buttons = new[] { "Calm", "Wild" }.Select(n =>
            {
                var b = Obj("vibe " + n).AddComponent<CharSelectCheckboxController>();
                b.text_obj = Labeled(n, b.gameObject);
                return b;
            }).ToArray();
            c.all_vibe_buttons[0].is_selected = true;
            return c;
        }

        [Fact]
        public void CharSelect_SectionsItemsLockedOkAndBack()
        {
            var c = CharSelect();
            Frames(1);
            // The opening frame speaks exactly two lines: the screen name and the first character.
            Assert.Equal(new[] { Loc.Get("charselect_opened"), Loc.Get("charselect_char", "Beezerly") }, Spoken);
            Tap(KeyCode.DownArrow);
            // chosen_puppet follows the focus, so Down both reads Appaloosa and selects it.
            Assert.Equal(1, c.chosen_puppet);
            Assert.Equal(Loc.Get("charselect_char", "Appaloosa"), Spoken.Last());
            Tap(KeyCode.DownArrow); // locked: the choice stays
            Assert.Equal(1, c.chosen_puppet);
            Assert.Equal("Kaizyle. " + Loc.Get("lock_key_locked"), Spoken.Last());
            // Right moves from section to section: Character, Trombone, Sound and Vibe, then back
            // to Character.
            Tap(KeyCode.RightArrow);
            Assert.Equal(Loc.Get("charselect_tromb", "Brass"), Spoken.Last());
            Tap(KeyCode.RightArrow);
            Assert.Equal(Loc.Get("charselect_sfx", "Default"), Spoken.Last());
            Tap(KeyCode.RightArrow);
            // Down in Vibe moves to Wild and selects it as a radio choice.
            Tap(KeyCode.DownArrow);
            Assert.True(c.all_vibe_buttons[1].is_selected);
            Assert.Equal(Loc.Get("charselect_vibe") + ": Wild. " + Loc.Get("radio_selected"), Spoken.Last());
            Tap(KeyCode.RightArrow); // no extras, no workshop: back to Character
            Assert.Equal(Loc.Get("charselect_char", "Appaloosa"), Spoken.Last());
            // Enter and Escape each reach the game exactly once, as clickOk and then clickBack.
            Tap(KeyCode.Return);
            Tap(KeyCode.Escape);
            Assert.Equal(new[] { "clickOk", "clickBack" }, c.clicks); // once each: the game's own Enter/Escape held back
        }

        [Fact]
        public void CharSelect_Workshop_NameSliderTextureSave()
        {
            var c = CharSelect();
            c.chosen_color = 8;
            // One Left from Character reaches the workshop entry here; the workshop starts hidden,
            // and Enter on that entry shows it.
            c.tromb_workshop = Obj("workshop");
            var w = c.tromb_workshop_script = c.tromb_workshop.AddComponent<TromboneCustomizer>();
            w.tromb_name_field = Obj("name", c.tromb_workshop).AddComponent<InputField>();
            w.tromb_name_field.text = "Horn";
            w.color_sliders = new[] { Obj("slider", c.tromb_workshop).AddComponent<Slider>() };
            w.color_sliders[0].value = 0.5f;
            // Two texture buttons let Right move the selection from texture 0 to 1.
            w.texture_buttons = new[] { Obj("tex0", c.tromb_workshop), Obj("tex1", c.tromb_workshop) };
            c.tromb_workshop.SetActive(false);
            Frames(1);
            Tap(KeyCode.LeftArrow);
            Assert.Equal(Loc.Get("charselect_workshop"), Spoken.Last());
            Tap(KeyCode.Return);
            Assert.True(c.tromb_workshop.activeSelf);
            Tap(KeyCode.Return); // edit the name
            Assert.True(w.tromb_name_field.isFocused);
            // The text changes from Horn to Horns, and the next frame reads only the added
            // character "s".
            w.tromb_name_field.text = "Horns";
            Frames(1);
            Assert.Equal("s", Spoken.Last());
            // Enter ends editing and keeps the new name.
            Tap(KeyCode.Return);
            Assert.False(w.tromb_name_field.isFocused);
            Tap(KeyCode.DownArrow);
            Assert.Equal(Loc.Get("workshop_slider_0") + ": 0.5", Spoken.Last());
            // Right raises the slider by 0.01, from 0.5 to 0.51, which is compared to three
            // decimals and records updateColor1(0) for slider 0.
            Tap(KeyCode.RightArrow);
            Assert.Equal(0.51f, w.color_sliders[0].value, 3);
            Tap(KeyCode.DownArrow);
            // Right among the textures moves from texture 0 to 1 and records setTexture(1).
            Tap(KeyCode.RightArrow);
            Assert.Equal(1, w.selected_texture_index);
            Tap(KeyCode.DownArrow); Tap(KeyCode.DownArrow);
            Assert.Equal(Loc.Get("workshop_save"), Spoken.Last());
            Tap(KeyCode.Return);
            // The workshop calls are recorded in the order they were made; Save hides the
            // workshop, keeps Horns, and calls no character select method.
            Assert.Equal(new[] { "updateColor1(0)", "setTexture(1)", "saveAndExit" }, w.clicks);
            Assert.False(c.tromb_workshop.activeSelf);
            Assert.Equal("Horns", w.tromb_name_field.text);
            Assert.Empty(c.clicks);
        }

        [Fact]
        public void CharSelect_ExtrasSkipHidden_AndWorkshopEscapes()
        {
            var c = CharSelect();
            c.all_extras_buttons = new[] { "Hat", "Cape", "Wig" }.Select(n =>
            {
                var b = Obj("extra " + n).AddComponent<CharSelectCheckboxController>();
                b.text_obj = Labeled(n, b.gameObject);
                return b;
            }).ToArray();
            // Deactivating Cape's object is what makes it hidden for navigation.
            c.all_extras_buttons[1].gameObject.SetActive(false);
            c.tromb_workshop = Obj("workshop");
            c.workshopbuttons = new[] { Obj("workshop button") };
            var w = c.tromb_workshop_script = c.tromb_workshop.AddComponent<TromboneCustomizer>();
            w.tromb_name_field = Obj("name", c.tromb_workshop).AddComponent<InputField>();
            w.tromb_name_field.text = "Horn";
            c.tromb_workshop.SetActive(false);
            Frames(1);
            // Two Lefts from Character pass Workshop and reach Extras, whose entries are read as
            // checkboxes, with Hat unselected.
            Tap(KeyCode.LeftArrow); Tap(KeyCode.LeftArrow);
            Assert.Equal(Loc.Get("charselect_extra") + ": Hat. " + Loc.Get("radio_unselected"), Spoken.Last());
            Tap(KeyCode.DownArrow); // the hidden Cape is skipped
            Assert.True(c.all_extras_buttons[2].is_selected);
            Assert.Equal(Loc.Get("charselect_extra") + ": Wig. " + Loc.Get("radio_selected"), Spoken.Last());

            // Right goes back to Workshop, the first Enter opens it, and the second starts editing
            // the name.
            Tap(KeyCode.RightArrow);
            Tap(KeyCode.Return);
            Tap(KeyCode.Return);
            // Hornet is typed and then abandoned.
            w.tromb_name_field.text = "Hornet";
            Frames(1);
            Tap(KeyCode.Escape); // leaves editing and restores the name
            Assert.Equal("Horn", w.tromb_name_field.text);
            Assert.True(c.tromb_workshop.activeSelf);
            Tap(KeyCode.Escape); // then leaves the workshop
            // cancelAndExit is the only workshop call, and no character select call ran.
            Assert.Equal(new[] { "cancelAndExit" }, w.clicks);
            Assert.False(c.tromb_workshop.activeSelf);
            Assert.Empty(c.clicks);
        }

        [Fact]
        public void CharSelectMP_ReadsPlayersAndSpeaksChanges()
        {
            SceneManager.LoadScene("charselect_mp");
            // Two players are active, and every per-slot array has four entries; player 2 has
            // character 1 and control 1.
            GlobalVariables.numplayers = 2;
            GlobalVariables.chosen_characters_mp = new[] { 0, 1, 0, 0 };
            GlobalVariables.chosen_vibe_mp = new int[4];
            GlobalVariables.chosen_trombone_mp = new int[4];
            GlobalVariables.chosen_soundset_mp = new int[4];
            GlobalVariables.chosen_controls_mp = new[] { 0, 1, 0, 0 };
            var c = Obj("CharSelectControllerMP").AddComponent<CharSelectControllerMP>();
            // all_slot_names lists names per slot: characters, vibes, then the trombone, sound set
            // and control lists, so player 2's character 1 reads Kaizyle and control 1 reads Pad.
            Set(c, "all_slot_names", new[] { new List<string> { "Beezerly", "Kaizyle" }, new List<string> { "Calm", "Wild" },
                new List<string> { "Brass" }, new List<string> { "Default" }, new List<string> { "Keyboard", "Pad" } });
            Frames(1);
            // P builds the expected line for player p by putting the slot text made from key and v
            // into the per-player template.
            string P(int p, string key, string v) => Loc.Get("charselectmp_value", p, Loc.Get(key, v));
            Assert.Equal(Loc.Get("charselectmp_opened", 2), Spoken[0]);
            Assert.Contains(P(2, "charselect_char", "Kaizyle"), Spoken);
            Assert.Contains(P(2, "charselectmp_control", "Pad"), Spoken);
            // The opening lines end with player 1, the player controlling at first.
            Assert.Equal(Loc.Get("charselectmp_player", 1), Spoken.Last());
            // After control moves to index 1 and player 2's vibe becomes 1, the next frame reads
            // player 2 and then the new vibe, Wild.
            Set(c, "which_player_controlling", 1);
            GlobalVariables.chosen_vibe_mp[1] = 1;
            Frames(1);
            Assert.Equal(new[] { Loc.Get("charselectmp_player", 2), P(2, "charselectmp_vibe", "Wild") }, Spoken.Skip(Spoken.Count - 2));
            int n = Spoken.Count;
            // While navigating_away_from_scene is set, a change to player 1's character is not
            // spoken, so Spoken.Count stays at n.
            Set(c, "navigating_away_from_scene", true);
            GlobalVariables.chosen_characters_mp[0] = 1;
            Frames(1);
            Assert.Equal(n, Spoken.Count);
            // numplayers is static and is put back.
            GlobalVariables.numplayers = 1;
        }

        /// <summary>
        /// Builds the card collection with a toot counter, one localized card whose name,
        /// description and date use the _1 keys, and a new save in which the first card's status is
        /// 2, read as an owned count of 2.
        /// </summary>
        static CardSceneController Cards()
        {
            SceneManager.LoadScene("collection");
            var c = Obj("CardSceneController").AddComponent<CardSceneController>();
            c.tootcounter = Txt("Toots: 50");
            c.cardStringLocalizer = Obj("cardloc").AddComponent<StringLocalizer>();
            c.cardStringLocalizer.strings["name_1"] = "Baboon";
            c.cardStringLocalizer.strings["description_1"] = "A monkey";
            c.cardStringLocalizer.strings["date_1"] = "1900";
            GlobalVariables.localsave = new SavedCardCollection();
            GlobalVariables.localsave.cardcollectionstatus[0] = 2;
            return c;
        }

        [Fact]
        public void Cards_GridDetailConfirmAndEscapeThroughPatch()
        {
            var c = Cards();
            c.confirmcanvasobj = Obj("confirm");
            c.confirmwarningtext = Txt("Buy a pack?", c.confirmcanvasobj);
            // Each entry of confirmationbuttons is the Text inside a labeled object, so its
            // transform.parent is that object; hiding it for OK 2 lets Down go from OK straight to
            // Cancel.
            c.confirmationbuttons = new[] { "OK", "OK 2", "Cancel" }.Select(s => Labeled(s, c.confirmcanvasobj).GetComponentInChildren<Text>()).ToArray();
            c.confirmationbuttons[1].transform.parent.gameObject.SetActive(false);
            c.confirmcanvasobj.SetActive(false);
            Frames(1);
            // The opening frame reads the screen, the counter text and then the Back item, which
            // has focus.
            Assert.Equal(new[] { Loc.Get("cards_opened"), "Toots: 50", Loc.Get("cards_back") }, Spoken);
            // Right moves from Back to Buy pack and then to card 1.
            Tap(KeyCode.RightArrow);
            Assert.Equal(Loc.Get("cards_buypack"), Spoken.Last());
            Tap(KeyCode.RightArrow);
            // Card 1 takes Baboon from name_1 and its owned count from cardcollectionstatus[0] =
            // 2; Enter on it records clickCard(0) with the zero-based index.
            Assert.Equal(Loc.Get("cards_card_named", 1, "Baboon", Loc.Get("cards_owned_count", 2)), Spoken.Last());
            Tap(KeyCode.Return);
            // screenstate 2 is the detail view, which is read as the detail line followed by its
            // Close item.
            Assert.Equal(2, c.screenstate);
            Assert.Contains(Loc.Get("cards_detail", "Baboon", "A monkey", "1900"), Spoken);
            Assert.Equal(Loc.Get("cards_detail_close"), Spoken.Last());
            Tap(KeyCode.Escape); // closes the detail only; the game's own Escape is held back
            Assert.Equal(1, c.screenstate);
            // Left back to Buy pack and Enter record buyPack, and the dialog is then read as its
            // text followed by OK.
            Tap(KeyCode.LeftArrow);
            Tap(KeyCode.Return);
            Assert.Equal(new[] { "Buy a pack?", "OK" }, Spoken.Skip(Spoken.Count - 2));
            Tap(KeyCode.DownArrow);
            Assert.Equal("Cancel", Spoken.Last());
            Tap(KeyCode.Escape); // cancels the dialog once; the game's own Escape is held back
            Assert.False(c.confirmcanvasobj.activeSelf);
            // The three calls are in the order they happened, and a single clickConfirmationCancel
            // shows that Escape reached the game only through the dialog.
            Assert.Equal(new[] { "clickCard(0)", "buyPack", "clickConfirmationCancel" }, c.clicks);
        }

        [Fact]
        public void Cards_SackFlipContinueChestAndDemon()
        {
            var c = Cards();
            c.sackcanvas = Obj("sack");
            c.clicksacktext = Txt("Click the sack!", c.sackcanvas);
            // screenstate 5 with a sack canvas makes the first frame read the sack prompt; Enter
            // moves to 4, the card flipping stage.
            c.screenstate = 5;
            var cards = new GameObject[4];
            // Four opening cards each show their back and are ready_for_interaction; Enter on a
            // card reads its front, and Right moves to the next card.
            for (int i = 0; i < 4; i++)
            {
                cards[i] = Obj("opencard" + (i + 1));
                var s = cards[i].AddComponent<CardOpeningScript>();
                s.my_card_back = Obj("back", cards[i]);
                s.my_card_front = Labeled("Front " + i, cards[i]);
                s.my_card_front.SetActive(false);
                s.ready_for_interaction = true;
            }
            c.opencard1 = cards[0]; c.opencard2 = cards[1]; c.opencard3 = cards[2]; c.opencard4 = cards[3];
            c.opencardscontinue = Labeled("CONTINUE");
            c.opencardscontinue.SetActive(false);
            Frames(1);
            Assert.Equal("Click the sack!", Spoken.Last());
            Tap(KeyCode.Return);
            Assert.Equal(4, c.screenstate);
            Assert.Equal(Loc.Get("cards_flippy_back"), Spoken.Last());
            for (int i = 0; i < 4; i++)
            {
                Tap(KeyCode.Return);
                Assert.Equal("Front " + i, Spoken.Last());
                if (i < 3) Tap(KeyCode.RightArrow);
            }
            // CONTINUE is read once it becomes active, and Enter on it returns to screenstate 1.
            c.opencardscontinue.SetActive(true);
            Frames(1);
            Assert.Equal("CONTINUE", Spoken.Last());
            Tap(KeyCode.Return);
            Assert.Equal(1, c.screenstate);

            // An open ChestOpening is announced and takes the keys: Enter reads a value, and
            // Escape is kept from the game, which the final clickBack check confirms.
            c.unlockwindowscript = Obj("chest").AddComponent<ChestOpening>();
            c.unlockwindowscript.screenopen = true;
            Frames(1);
            Assert.Equal(Loc.Get("chest"), Spoken.Last());
            Tap(KeyCode.Return);
            Assert.Equal("1", Spoken.Last());
            Tap(KeyCode.Escape); // swallowed by the patch while the chest is open
            c.unlockwindowscript.screenopen = false;

            c.demoncanvas = Obj("demon");
            // demonask holds three card indices, all 0, so the demand names card 1, Baboon, three
            // times and is followed by the first button.
            c.demonask = new[] { 0, 0, 0 };
            c.ddiag = c.demoncanvas.AddComponent<DemonDialogue>();
            c.ddiag.btn1obj = Obj("b1", c.demoncanvas);
            c.ddiag.btntext1 = Txt("Give", c.ddiag.btn1obj);
            c.ddiag.btn2obj = Obj("b2", c.demoncanvas);
            c.ddiag.btntext2 = Txt("Refuse", c.ddiag.btn2obj);
            Frames(1);
            Assert.Equal(new[] { Loc.Get("cards_demon_wants", "Baboon", "Baboon", "Baboon"), "Give" }, Spoken.Skip(Spoken.Count - 2));
            Tap(KeyCode.DownArrow);
            Assert.Equal("Refuse", Spoken.Last());
            // Enter on the second button, Refuse, sets clickedbtn to 2.
            Tap(KeyCode.Return);
            Assert.Equal(2, c.ddiag.clickedbtn);
            // A text box added after the choice is read only once its text has stopped changing.
            c.ddiag.txtbox = Txt("Bring me three cards", c.demoncanvas);
            Frames(30); // read once the text has held still
            Assert.Equal("Bring me three cards", Spoken.Last());
            Assert.DoesNotContain("clickBack", c.clicks);
        }

        [Fact]
        public void Cards_MultiPurchase_PlusMinusAndFastBuy()
        {
            var c = Cards();
            c.purchasemultiplecanvasobj = Obj("multi");
            c.multipurchase_hero_text = Txt("How many packs?", c.purchasemultiplecanvasobj);
            // multipurchase_text starts at 1, and each change of the count is read as the new
            // number.
            c.multipurchase_text = Txt("1", c.purchasemultiplecanvasobj);
            c.btn_fast_multipurchase = Labeled("FAST", c.purchasemultiplecanvasobj);
            Frames(1);
            // Focus starts on the increase item, and Enter raises the count to 2.
            Assert.Equal(new[] { "How many packs?", Loc.Get("cards_quantity_increase") }, Spoken.Skip(Spoken.Count - 2));
            Tap(KeyCode.Return);
            Assert.Equal("2", Spoken.Last());
            // Two Downs reach the decrease item, and Enter lowers the count back to 1.
            Tap(KeyCode.DownArrow); Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Assert.Equal("1", Spoken.Last());
            int n = Spoken.Count;
            Tap(KeyCode.Return); // at the floor: nothing changes, nothing said
            Assert.Equal(n, Spoken.Count);
            Assert.Equal(1, c.multipurchase_count);
            // Two more Downs reach FAST; Enter records clickMultiPurchaseOK(True) and hides the
            // purchase canvas.
            Tap(KeyCode.DownArrow); Tap(KeyCode.DownArrow);
            Assert.Equal("FAST", Spoken.Last());
            Tap(KeyCode.Return);
            Assert.Equal(new[] { "clickMultiPurchaseOK(True)" }, c.clicks);
            Assert.False(c.purchasemultiplecanvasobj.activeSelf);
        }
    }
}
