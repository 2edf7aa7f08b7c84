/*
 * Speaks the closing credits as each part becomes visible, polled every frame by Update. The first
 * frame that has a controller announces the screen. After that, every frame reads the newest
 * active text slide, the "you did it" object and the credits object, pulling their text through
 * GameTextReader. The slide index and the two flags are the only memory kept between frames. Reset
 * clears them so that a later visit is read again from the start.
 */
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Handles the closing credits screen. Reads dialog text slides as they appear,
    /// then announces "You did it!" followed by the credits as it rolls.
    /// </summary>
    public class ClosingCreditsHandler
    {
        private bool _announced;
        private ClosingCreditsController _controller;

        /// <summary>
        /// Slide container taken from the controller's tsc; it stays null when tsc is missing, and
        /// then no slides are read.
        /// </summary>
        private TextSlidesController _tsc;
        private GameObject _textSlidesObj;
        /// <summary>
        /// Child index of the last slide spoken; it only grows, so each slide is read at most once
        /// per visit.
        /// </summary>
        private int _lastSlideIndex = -1;

        /// <summary>
        /// Each flag is set only after non-empty text has been spoken, so an object that is active
        /// but not yet filled is tried again next frame.
        /// </summary>
        private bool _youDidItAnnounced;
        private bool _creditsAnnounced;

        public void Update()
        {
            // Repeats each frame until the controller is found; the slide container is cached
            // along with it.
            if (_controller == null)
            {
                _controller = UnityEngine.Object.FindObjectOfType<ClosingCreditsController>();
                if (_controller == null) return;

                _tsc = _controller.tsc;
                if (_tsc != null) _textSlidesObj = _tsc.textslides_obj;
            }

            if (!_announced)
            {
                _announced = true;
                ScreenReader.SayQueued(Loc.Get("credits_opened"));
            }

            // The slide, the "you did it" text and the credits are checked every frame in this
            // order, so parts that appear together are queued in that order.
            ReadActiveSlide();
            ReadYouDidIt();
            ReadCredits();
        }

        private void ReadActiveSlide()
        {
            try
            {
                if (_textSlidesObj == null) return;
                for (int i = 0; i < _textSlidesObj.transform.childCount; i++)
                {
                    var child = _textSlidesObj.transform.GetChild(i).gameObject;
                    // Only the first active child is read each frame; a slide at or before the
                    // last one spoken is skipped, so one still fading out is not read again.
                    if (child.activeInHierarchy && i > _lastSlideIndex)
                    {
                        // The index is stored even when the slide has no visible text, so an empty
                        // slide is not checked again.
                        _lastSlideIndex = i;
                        string text = GameTextReader.GetVisibleNonButtonText(child);
                        if (!string.IsNullOrEmpty(text))
                            ScreenReader.SayQueued(text);
                        break;
                    }
                }
            }
            catch { }
        }

        private void ReadYouDidIt()
        {
            // Any exception is swallowed and the flag stays unset, so the read is tried again on
            // the next frame.
            try
            {
                if (!_youDidItAnnounced && _controller.youdidit_text != null &&
                    _controller.youdidit_text.activeInHierarchy)
                {
                    string text = GameTextReader.GetVisibleNonButtonText(_controller.youdidit_text);
                    if (!string.IsNullOrEmpty(text))
                    {
                        _youDidItAnnounced = true;
                        ScreenReader.SayQueued(text);
                    }
                }
            }
            catch { }
        }

        private void ReadCredits()
        {
            try
            {
                if (!_creditsAnnounced && _controller.credits_obj != null &&
                    _controller.credits_obj.activeInHierarchy)
                {
                    string text = GameTextReader.GetVisibleNonButtonText(_controller.credits_obj);
                    if (!string.IsNullOrEmpty(text))
                    {
                        _creditsAnnounced = true;
                        ScreenReader.SayQueued(text);
                    }
                }
            }
            catch { }
        }

        public void Reset()
        {
            // Restores the starting state so that a later visit finds the controller again and
            // reads every slide from the first one.
            _announced = false;
            _controller = null;
            _tsc = null;
            _textSlidesObj = null;
            _lastSlideIndex = -1;
            _youDidItAnnounced = false;
            _creditsAnnounced = false;
        }
    }
}
