/*
 * Tests the mod on a built title screen: TitleScreen makes the controller and its buttons, then
 * each test runs frames or taps keys and checks the Spoken list and click flags.
 */
using System.Linq;
using TromboneChampAccessibility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The mod as MelonLoader starts it, on the title screen the example shows.</summary>
    public class StartTests : ModTest
    {
        /// <summary>The title scene laid out as the example does: Play and Quit buttons, GUI object, version text.</summary>
        internal static TitleScreenController TitleScreen()
        {
            SceneManager.LoadScene("title");
            var title = new GameObject("TitleScreenController").AddComponent<TitleScreenController>();
            title.guiobj = new GameObject("GUI");
            title.buttons = new[] { Txt("Play", title.guiobj).gameObject, Txt("Quit", title.guiobj).gameObject };
            title.buttons[0].AddComponent<Button>();
            title.buttons[1].AddComponent<Button>();
            title.versiontxt = Txt("Version 1.0", title.guiobj);
            return title;
        }

        [Fact]
        public void TitleScreen_AnnouncedOnEntry_DownFocusesQuit_ReturnQuits()
        {
            TitleScreenController title = TitleScreen();
            // One frame lets the mod announce the screen: version text first, then the focused
            // Play button.
            Frames(1);
            Assert.EndsWith("Version 1.0", Spoken[0]);
            Assert.Equal("Play", Spoken[1]);

            Tap(KeyCode.DownArrow);
            Assert.Equal("Quit", Spoken.Last());
            Tap(KeyCode.Return);
            Assert.True(title.quitclicked);
        }

        [Fact]
        public void AccessibilitySwitch_SilencesHandlers_AndSpeaksItsState()
        {
            // The finally turns accessibility back on even if an assert fails, so later tests
            // don't start with it off.
            try
            {
                TitleScreenController title = TitleScreen();
                Tap(KeyCode.F10);
                Assert.Equal(new[] { Loc.Get("accessibility_off") }, Spoken);
                Tap(KeyCode.DownArrow);
                Tap(KeyCode.Return);
                // While off, Down and Return neither speak nor click, so Spoken holds only the off
                // message.
                Assert.Single(Spoken);
                Assert.False(title.clickedbtn);

                // Switching back on speaks the on message, then the focused button, still Play
                // because Down was ignored.
                Tap(KeyCode.F10);
                Assert.Equal(Loc.Get("accessibility_on"), Spoken[1]);
                Assert.Equal("Play", Spoken.Last());
            }
            finally { ModSettings.AccessibilityEnabled = true; }
        }
    }
}
