/*
 * Voices the title screen of TitleScreenController. When the controller is found, its private
 * button array, GUI root and version popup are cached by reflection, along with the handle of its
 * clicked flag. Each frame, if the version popup is showing, it reads and closes that popup.
 * Otherwise, while the GUI is active and no button has been clicked, it announces and navigates
 * three entries: entries 0 and 1 come from the buttons array and entry 2 is the version text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Handles main title screen button navigation and announcement.
    /// Title screen has: Play, Quit, and version info button.
    /// </summary>
    public class TitleHandler
    {
        private bool _announced;
        private int _currentIndex;
        private TitleScreenController _controller;
        /// <summary>
        /// Cached once in CacheObjects as object references; only the clicked flag is kept as a
        /// FieldInfo, because it must be read fresh every frame.
        /// </summary>
        private GameObject[] _buttons;
        private GameObject _gui;
        private GameObject _versionPopup;
        /// <summary>
        /// Set once the version popup has been read, and cleared when the popup is closed, so each
        /// opening is read again.
        /// </summary>
        private bool _versionAnnounced;
        private FieldInfo _clickedButtonField;

        public void Update()
        {
            if (_controller == null)
            {
                _controller = Object.FindObjectOfType<TitleScreenController>();
                if (_controller == null) return;
                CacheObjects();
            }

            if (VersionOpen())
            {
                HandleVersionPopup();
            }
            else
            {
                // Stops handling once the game's clickedbtn flag is set or while the GUI root is
                // hidden or missing.
                if (NativeExitStarted()) return;
                if (_gui == null || !_gui.activeInHierarchy) return;

                if (!_announced)
                {
                    _announced = true;
                    // The intro is the fixed title, followed by ". " and the rendered version text
                    // when that text is present, and then the focused entry.
                    string title = "Trombone Champ";
                    string version = _controller.versiontxt != null
                        ? GameTextReader.GetRenderedText(_controller.versiontxt.gameObject)
                        : null;
                    if (!string.IsNullOrEmpty(version))
                        title += ". " + version;
                    ScreenReader.SayQueued(title);
                    AnnounceButton();
                }

                if (InputHelper.NavDown || InputHelper.NavUp)
                {
                    // Three entries: down steps forward (0, 1, 2, 0) and up steps back (0, 2, 1, 0).
                    _currentIndex = (_currentIndex + (InputHelper.NavUp ? 2 : 1)) % 3;
                    AnnounceButton();
                }
                else if (InputHelper.Confirm)
                {
                    // Entry 0 calls clickPlay, entry 1 calls clickQuit, and entry 2 opens the
                    // version info.
                    if (_currentIndex == 0)
                        _controller.clickPlay();
                    else if (_currentIndex == 1)
                        _controller.clickQuit();
                    else
                        _controller.showVersionInfo();
                }
            }
        }

        private void CacheObjects()
        {
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            _buttons = typeof(TitleScreenController).GetField("buttons", flags)
                ?.GetValue(_controller) as GameObject[];
            _gui = typeof(TitleScreenController).GetField("guiobj", flags)
                ?.GetValue(_controller) as GameObject;
            _versionPopup = typeof(TitleScreenController).GetField("version_popup", flags)
                ?.GetValue(_controller) as GameObject;
            _clickedButtonField = typeof(TitleScreenController).GetField("clickedbtn", flags);
        }

        /// <summary>
        /// Reads clickedbtn each call; a missing field or a failed read or cast counts as not
        /// started.
        /// </summary>
        private bool NativeExitStarted()
        {
            try
            {
                return _clickedButtonField != null && (bool)_clickedButtonField.GetValue(_controller);
            }
            catch
            {
                return false;
            }
        }

        private bool VersionOpen() =>
            _versionPopup != null && _versionPopup.activeInHierarchy;

        /// <summary>
        /// The popup text is read on opening and again on Up or Down. Cancel or Confirm closes it
        /// only when EscapeGuard.Consume returns true, by calling showVersionInfo again.
        /// </summary>
        private void HandleVersionPopup()
        {
            if (!_versionAnnounced)
            {
                _versionAnnounced = true;
                string info = GameTextReader.GetVisibleNonButtonText(_versionPopup);
                if (!string.IsNullOrEmpty(info))
                    ScreenReader.SayQueued(info);
            }

            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                string info = GameTextReader.GetVisibleNonButtonText(_versionPopup);
                if (!string.IsNullOrEmpty(info))
                    ScreenReader.SayQueued(info);
            }
            else if ((InputHelper.Cancel || InputHelper.Confirm) && EscapeGuard.Consume())
            {
                _controller.showVersionInfo();
                _versionAnnounced = false;
            }
        }

        /// <summary>
        /// Entries 0 and 1 read child text from the buttons array and entry 2 reads the rendered
        /// version text. A missing array, entry or version object leaves the text null, so nothing
        /// is spoken.
        /// </summary>
        private void AnnounceButton()
        {
            string text = null;
            if (_currentIndex < 2 && _buttons != null && _currentIndex < _buttons.Length &&
                _buttons[_currentIndex] != null)
            {
                text = GameTextReader.GetTextInChildren(_buttons[_currentIndex]);
            }
            else if (_currentIndex == 2 && _controller.versiontxt != null)
            {
                text = GameTextReader.GetRenderedText(_controller.versiontxt.gameObject);
            }

            if (!string.IsNullOrEmpty(text))
                ScreenReader.SayQueued(text);
        }

        /// <summary>
        /// Clearing the controller and every cached object makes the next Update search again,
        /// re-cache the fields and repeat the intro from entry 0.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _currentIndex = 0;
            _controller = null;
            _buttons = null;
            _gui = null;
            _versionPopup = null;
            _versionAnnounced = false;
            _clickedButtonField = null;
        }
    }
}
