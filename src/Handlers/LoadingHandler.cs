/*
 * Speaks the loading screen through the screen reader. Each Update first looks for the scene's
 * LoadController, then queues a localized loading title once. It also queues the controller's fact
 * text once, as soon as that text reads non-empty. Reset clears all three fields so the next
 * loading screen is announced again.
 */
using System;

namespace TromboneChampAccessibility.Handlers
{
    public class LoadingHandler
    {
        private bool _titleAnnounced;
        private bool _factAnnounced;
        private LoadController _controller;

        public void Update()
        {
            if (_controller == null)
            {
                _controller = UnityEngine.Object.FindObjectOfType<LoadController>();
                // When no controller is found, nothing else runs, and the search repeats on later
                // calls until one exists.
                if (_controller == null) return;
            }

            // Announce "Loading" title on first frame
            if (!_titleAnnounced)
            {
                _titleAnnounced = true;
                ScreenReader.SayQueued(Loc.Get("loading_screen"));
            }

            // Announce fact text (waits for it to be set by async loader)
            if (!_factAnnounced && _controller.facttext != null)
            {
                var text = GameTextReader.GetText(_controller.facttext.gameObject);
                // An empty read leaves _factAnnounced false, so the fact text is polled again
                // every frame until it has content.
                if (!string.IsNullOrEmpty(text))
                {
                    _factAnnounced = true;
                    ScreenReader.SayQueued(text);
                }
            }
        }

        /// <summary>
        /// Clearing the controller forces a fresh search on the next Update.
        /// </summary>
        public void Reset()
        {
            _titleAnnounced = false;
            _factAnnounced = false;
            _controller = null;
        }
    }
}
