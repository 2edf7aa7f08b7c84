/*
 * Checks that a gamepad moves focus on the title screen and confirms there just as DownArrow and
 * Enter do. One test uses a Rewired joystick and another uses Unity's joystick axis and button
 * when Rewired has no pad. A third shows that with no pad at all the keyboard still works and no
 * exception is written to the console. Each test clears the input it faked in a finally block, so
 * later tests start with no pad connected.
 */
using System;
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>A gamepad drives the title screen the way the arrows and Enter do.</summary>
    public class GamepadTests : ModTest
    {
        [Fact]
        public void RewiredStickDownMovesFocus_OnceWhileHeld_AndAActivates()
        {
            try
            {
                TitleScreenController title = StartTests.TitleScreen();
                Joystick pad = ReInput.PlugIn("Pad");
                Frames(1);
                int announced = Spoken.Count;

                // Axis 1 held at -1 for four frames moves focus exactly once, onto Quit.
                pad.SetAxis(1, -1f);
                Frames(4);
                Assert.Equal(announced + 1, Spoken.Count);
                Assert.Equal("Quit", Spoken.Last());

                pad.SetAxis(1, 0f);
                // Button 4 confirms the focused Quit button.
                pad.SetButton(4, true);
                Frames(1);
                Assert.True(title.quitclicked);
            }
            finally { ReInput.UnplugAll(); }
        }

        [Fact]
        public void UnityJoystick_WhenRewiredEmpty_VerticalAxisSteps_Button0Confirms()
        {
            try
            {
                TitleScreenController title = StartTests.TitleScreen();
                // Listing a joystick name with Rewired empty makes the Vertical axis and
                // JoystickButton0 drive focus.
                Engine.JoystickNames = new[] { "Pad" };
                Frames(1);
                Engine.SetAxis("Vertical", -1f);
                Frames(1);
                Assert.Equal("Quit", Spoken.Last());

                Engine.SetAxis("Vertical", 0f);
                Engine.Press(KeyCode.JoystickButton0);
                Frames(1);
                Assert.True(title.quitclicked);
            }
            finally
            {
                Engine.Release(KeyCode.JoystickButton0);
                Engine.SetAxis("Vertical", 0f);
                Engine.JoystickNames = new string[0];
                Frames(1);
            }
        }

        [Fact]
        public void NoPad_NoError_KeyboardStillDrives()
        {
            // Console output is captured so any logged exception text can be found after the run.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                StartTests.TitleScreen();
                Frames(2);
                Tap(KeyCode.DownArrow);
                Assert.Equal("Quit", Spoken.Last());
            }
            finally { Console.SetOut(console); }
            Assert.DoesNotContain("exception", log.ToString());
        }
    }
}
