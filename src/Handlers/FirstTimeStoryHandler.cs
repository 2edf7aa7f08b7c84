/*
 * Speaks the first-time story intro through the screen reader and lets Escape or Enter skip it.
 * Each Update call first looks up the FirstTimeStoryAnims controller and its text-slides object,
 * and tries again on later frames until both exist. It then queues an intro line once. A cancel or
 * confirm press calls the game's skipIntro unless the game's private clicked_skip flag shows a
 * skip has already begun; on other frames the newest active slide is read. Reset clears every
 * cached object and counter so the next story screen starts fresh.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    public class FirstTimeStoryHandler
    {
        private bool _initialized;
        private bool _announced;
        private FirstTimeStoryAnims _controller;
        private TextSlidesController _tsc;
        private GameObject _textSlidesObj;
        private FieldInfo _clickedSkipField;
        /// <summary>
        /// Starts at -1 so that the slide at index 0 counts as newer than anything read so far.
        /// </summary>
        private int _lastSlideIndex = -1;

        public void Update()
        {
            if (!_initialized)
            {
                _controller = UnityEngine.Object.FindObjectOfType<FirstTimeStoryAnims>();
                if (_controller == null) return;
                _tsc = _controller.tsc;
                if (_tsc == null) return;
                _textSlidesObj = _tsc.textslides_obj;
                // Looked up by reflection because the flag is private; if no such field exists,
                // NativeSkipStarted reports false and the keys keep working.
                _clickedSkipField = typeof(FirstTimeStoryAnims).GetField(
                    "clicked_skip", BindingFlags.NonPublic | BindingFlags.Instance);
                _initialized = true;
                DebugLogger.Log(LogCategory.Handler, "FirstTimeStoryHandler initialized");
            }

            if (!_announced)
            {
                _announced = true;
                ScreenReader.SayQueued(Loc.Get("story_intro"));
            }

            // Once the game's own skip is under way, nothing more is read and skipIntro is not
            // called a second time.
            if (NativeSkipStarted()) return;

            if (InputHelper.Cancel || InputHelper.Confirm)
            {
                DebugLogger.LogInput("Escape/Enter", "Skip intro");
                _controller.skipIntro();
            }
            else
            {
                ReadCurrentSlide();
            }
        }

        private bool NativeSkipStarted()
        {
            try
            {
                // A failed lookup or a value that is not a bool is caught and treated as "no skip
                // yet".
                return _clickedSkipField != null && (bool)_clickedSkipField.GetValue(_controller);
            }
            catch { return false; }
        }

        private void ReadCurrentSlide()
        {
            if (_textSlidesObj == null) return;
            int count = _textSlidesObj.transform.childCount;
            for (int i = 0; i < count; i++)
            {
                var child = _textSlidesObj.transform.GetChild(i).gameObject;
                if (!child.activeInHierarchy) continue;
                // A slide that stays active is not spoken again; the first active slide after
                // the last one read is spoken and the loop stops.
                if (i <= _lastSlideIndex) continue;
                _lastSlideIndex = i;
                string text = GameTextReader.GetVisibleNonButtonText(child);
                if (!string.IsNullOrEmpty(text))
                {
                    DebugLogger.Log(LogCategory.Handler, $"Story slide {i}: {text}");
                    ScreenReader.SayQueued(text);
                }
                break;
            }
        }

        public void Reset()
        {
            _initialized = false;
            _announced = false;
            _controller = null;
            _tsc = null;
            _textSlidesObj = null;
            _clickedSkipField = null;
            _lastSlideIndex = -1;
        }
    }
}
