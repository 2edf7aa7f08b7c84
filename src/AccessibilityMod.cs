/*
 * Connects the mod to MelonLoader and drives every screen handler. The constructor builds one
 * instance of each handler and keeps their Update and Reset methods in two fixed-order arrays,
 * with the language-change handler kept apart. At start-up the localisation and the Tolk
 * screen-reader bridge are loaded, and each scene load resets every handler and refreshes the
 * language. Each frame the pad is refreshed, four function keys flip ModSettings switches and
 * speak the new state, and, only while accessibility is on, the handlers run in array order.
 */
using System;
using DavyKager;
using MelonLoader;
using TromboneChampAccessibility.Handlers;
using UnityEngine;

[assembly: MelonInfo(typeof(TromboneChampAccessibility.AccessibilityMod), "Accessibility Mod", "1.0.0", "Accessibility Mod authors")]
[assembly: MelonGame(null, null)]

namespace TromboneChampAccessibility
{
    /// <summary>
    /// The class MelonLoader starts: creates the screen handlers, resets them on each scene load,
    /// and each frame reads the pad, the four switch keys, then runs the handlers in order.
    /// </summary>
    public class AccessibilityMod : MelonMod
    {
        /// <summary>
        /// Called in this order every frame; the language-change handler is not in it, since it
        /// runs only in its own scene.
        /// </summary>
        private readonly Action[] _updates;
        private readonly Action[] _resets;
        private readonly LanguageChangerHandler _languageChanger = new LanguageChangerHandler();

        public AccessibilityMod()
        {
            var start = new StartHandler(); var title = new TitleHandler(); var saveSlot = new SaveSlotHandler();
            var home = new HomeHandler(); var levelSelect = new LevelSelectHandler(); var charSelect = new CharSelectHandler();
            var charSelectMP = new CharSelectMPHandler(); var cardScene = new CardSceneHandler(); var gameplay = new GameplayHandler();
            var gameplaySwitch = new GameplaySwitchHandler(); var pause = new PauseHandler(); var points = new PointsHandler();
            var tootVessel = new TootVesselHandler(); var tootVesselPostGame = new TootVesselPostGameHandler();
            var tutorial = new TutorialHandler(); var firstTimeStory = new FirstTimeStoryHandler(); var finalLevel = new FinalLevelHandler();
            var closingCredits = new ClosingCreditsHandler(); var lockScreen = new LockHandler(); var loading = new LoadingHandler();
            var playtest = new PlaytestHandler(); var levelEditor = new LevelEditorHandler();
            _updates = new Action[] { start.Update, title.Update, saveSlot.Update, home.Update, levelSelect.Update, charSelect.Update,
                charSelectMP.Update, cardScene.Update, gameplay.Update, gameplaySwitch.Update, pause.Update, points.Update,
                tootVessel.Update, tootVesselPostGame.Update, tutorial.Update, firstTimeStory.Update, finalLevel.Update,
                closingCredits.Update, lockScreen.Update, loading.Update, playtest.Update, levelEditor.Update };
            // Unlike the update list, this one ends with the language-change handler's reset, so
            // that handler also starts fresh after any scene load.
            _resets = new Action[] { start.Reset, title.Reset, saveSlot.Reset, home.Reset, levelSelect.Reset, charSelect.Reset,
                charSelectMP.Reset, cardScene.Reset, gameplay.Reset, gameplaySwitch.Reset, pause.Reset, points.Reset,
                tootVessel.Reset, tootVesselPostGame.Reset, tutorial.Reset, firstTimeStory.Reset, finalLevel.Reset,
                closingCredits.Reset, lockScreen.Reset, loading.Reset, playtest.Reset, levelEditor.Reset, _languageChanger.Reset };
        }

        public override void OnInitializeMelon()
        {
            Loc.Initialize();
            Tolk.Load();
            MelonLogger.Msg("Accessibility Mod loaded.");
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            // Resets run before the language refresh, on every scene load, whichever scene it is.
            foreach (Action reset in _resets) reset();
            Loc.RefreshLanguage();
        }

        public override void OnUpdate()
        {
            // Comes first because the handlers read pad edges through InputHelper, which needs
            // this frame's refresh.
            GamepadInput.Refresh();
            // The switch keys are read before the master-switch test below, so F10 can turn
            // accessibility back on while everything else is off.
            if (Input.GetKeyDown(KeyCode.F10)) ModSettings.AccessibilityEnabled = Switch(!ModSettings.AccessibilityEnabled, "accessibility");
            if (Input.GetKeyDown(KeyCode.F11)) ModSettings.LyricsEnabled = Switch(!ModSettings.LyricsEnabled, "lyrics");
            if (Input.GetKeyDown(KeyCode.F12)) ModSettings.NoteReaderEnabled = Switch(!ModSettings.NoteReaderEnabled, "notereader");
            if (Input.GetKeyDown(KeyCode.F5)) ModSettings.PianoNoteAnnounceEnabled = Switch(!ModSettings.PianoNoteAnnounceEnabled, "piano_announce");
            if (!ModSettings.AccessibilityEnabled) return;
            foreach (Action update in _updates) update();
            // Tested by active scene name, so it runs only while the game is switching language.
            if (SceneHelper.IsLanguageChange) _languageChanger.Update();
        }

        /// <summary>Speaks a switch's new state ("lyrics" + "_on"/"_off") and returns it.</summary>
        private static bool Switch(bool on, string key)
        {
            // For example Switch(false, "lyrics") queues Loc's "lyrics_off" text and returns
            // false, which the caller stores as the new setting.
            ScreenReader.SayQueued(Loc.Get(key + (on ? "_on" : "_off")));
            return on;
        }
    }
}
