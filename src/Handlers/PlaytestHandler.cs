/*
 * Speaks the playtest fact panel. Update finds the PlaytestAnims controller and announces the
 * panel's visible non-button text once, or a localized opened message when there is none. The text
 * is repeated on Up or Down. Confirm calls clickedOK and stops all further handling until Reset.
 */
using System;
using UnityEngine;

namespace TromboneChampAccessibility.Handlers
{
    public class PlaytestHandler
    {
        private bool _announced;
        private PlaytestAnims _controller;
        private bool _leaving;

        public void Update()
        {
            if (_controller == null)
            {
                _controller = UnityEngine.Object.FindObjectOfType<PlaytestAnims>();
                if (_controller == null) return;
            }
            // _leaving stays set until Reset, so after Confirm nothing more is announced or
            // handled while the controller remains.
            if (_leaving) return;

            if (!_announced)
            {
                _announced = true;
                var text = _controller.factpanel != null ? GameTextReader.GetVisibleNonButtonText(_controller.factpanel.gameObject) : null;
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
                else ScreenReader.SayQueued(Loc.Get("playtest_opened"));
            }

            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                // Unlike the first announcement, a repeat stays silent when no text is found.
                var text = _controller.factpanel != null ? GameTextReader.GetVisibleNonButtonText(_controller.factpanel.gameObject) : null;
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
            }
            else if (InputHelper.Confirm)
            {
                _leaving = true;
                _controller.clickedOK();
            }
        }

        /// <summary>
        /// Reset clears the controller and both flags, so the next panel is announced again.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _leaving = false;
            _controller = null;
        }
    }
}
