using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Handles the tutorial screen accessibility.
    /// Announces slide contents and handles navigation (arrow keys) and confirmation (Enter).
    /// The tutorial is a self-contained scene with prev/next slide navigation and
    /// a play button that can be started once it is shown.
    /// </summary>
    public class TutorialHandler
    {
        private bool _initialized;
        private bool _announced;
        /// <summary>
        /// Starts at -1 so the first Update after init announces the current slide. When the
        /// slidenum field is missing, GetSlideNum also returns -1, so no slide is ever announced.
        /// </summary>
        private int _lastSlideNum = -1;
        private TutorialController _controller;

        // Reflection for non-public field access
        private FieldInfo _slidenumField;
        private FieldInfo _buttonsClickableField;

        public void Update()
        {
            if (!_initialized)
            {
                _controller = UnityEngine.Object.FindObjectOfType<TutorialController>();
                // The controller may not exist yet while the scene loads; initialization retries
                // on each Update until it is found.
                if (_controller == null) return;

                _slidenumField = typeof(TutorialController).GetField("slidenum", BindingFlags.NonPublic | BindingFlags.Instance);
                _buttonsClickableField = typeof(TutorialController).GetField("buttons_clickable", BindingFlags.NonPublic | BindingFlags.Instance);

                _initialized = true;
                DebugLogger.Log(LogCategory.Handler, "TutorialHandler initialized");
            }

            if (!_announced)
            {
                _announced = true;
                // Queued rather than interrupting, so the slide announcement that follows in the
                // same frame is read after the intro.
                ScreenReader.SayQueued(Loc.Get("tutorial_intro"));
            }

            // Check for slide change
            int currentSlide = GetSlideNum();
            // Only a change in slide number triggers an announcement, so each slide is read once
            // per visit instead of every frame.
            if (currentSlide != _lastSlideNum)
            {
                _lastSlideNum = currentSlide;
                AnnounceSlide(currentSlide);
            }

            // Handle button input when buttons are clickable
            if (ButtonsClickable())
            {
                ProcessInput(currentSlide);
            }
        }

        private void ProcessInput(int currentSlide)
        {
            // Left/Up arrow: go to previous slide
            if (InputHelper.NavLeft || InputHelper.NavUp)
            {
                DebugLogger.LogInput("Left/Up", "Previous slide");
                _controller.prevSlide();
            }
            // Right/Down arrow: go to next slide
            else if (InputHelper.NavRight || InputHelper.NavDown)
            {
                DebugLogger.LogInput("Right/Down", "Next slide");
                _controller.nextSlide();
            }
            // Enter: start game from play button
            else if (InputHelper.Confirm)
            {
                if (_controller.btn_play_shown)
                {
                    DebugLogger.LogInput("Enter", "Start game from tutorial");
                    // Gated on btn_play_shown so Enter cannot skip past slides that have not yet
                    // shown the play button.
                    _controller.endTutorial();
                }
            }
        }

        private void AnnounceSlide(int slideNum)
        {
            // Read the tutorial_textfield directly
            if (_controller.tutorial_textfield != null)
            {
                string pageText = GameTextReader.GetText(_controller.tutorial_textfield.gameObject);
                string pageCounter = _controller.tutorial_pagecounter != null
                    ? _controller.tutorial_pagecounter.text
                    : "";

                // With no page counter, the text begins with ". " before the page text.
                string announcement = pageCounter + ". " + pageText;

                // If play button is visible, mention it
                if (_controller.btn_play_shown)
                {
                    string btnPlayText = _controller.btn_play != null
                        ? GameTextReader.GetTextInChildren(_controller.btn_play)
                        : null;
                    if (!string.IsNullOrEmpty(btnPlayText))
                    {
                        announcement += ". " + btnPlayText;
                    }
                }

                ScreenReader.SayQueued(announcement);
            }
        }

        private bool ButtonsClickable()
        {
            try
            {
                // Check the non-public field via reflection, with fallback to assuming clickable
                if (_buttonsClickableField != null)
                {
                    // A true from the game means its own slide transition has finished, so arrow
                    // presses are not sent while a slide is still animating.
                    return (bool)_buttonsClickableField.GetValue(_controller);
                }
                // Fallback: always allow input
                return true;
            }
            catch
            {
                // If reading the field throws, input is blocked rather than risking calls into a
                // controller in an unknown state.
                return false;
            }
        }

        private int GetSlideNum()
        {
            if (_slidenumField == null) return -1;
            return (int)_slidenumField.GetValue(_controller);
        }

        /// <summary>
        /// Must be called when leaving the scene; otherwise the stale controller and the announced
        /// flag carry over and the intro is not repeated.
        /// </summary>
        public void Reset()
        {
            _initialized = false;
            _announced = false;
            _lastSlideNum = -1;
            _controller = null;
            _slidenumField = null;
            _buttonsClickableField = null;
        }
    }
}
