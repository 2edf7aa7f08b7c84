/*
 * Voices the start screen run by BrandingController. Each frame the first-time setup popup takes
 * priority, then the load-error popup; either one takes over input and ends the frame early. Only
 * when neither is showing does it speak the one-time loaded message and watch two canvas groups
 * for the save and ep warnings. Every announcement is guarded by a flag so it plays once. The
 * popup flags are cleared whenever their popup is hidden, so reopening it announces again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Handles the game start / loading screen (BrandingController).
    /// Announces mod loaded, popup warnings, first-time setup and load errors.
    /// </summary>
    public class StartHandler
    {
        private bool _announced;
        private BrandingController _controller;
        private bool _saveWarningAnnounced;
        private bool _epWarningAnnounced;
        private bool _macSetupAnnounced;
        /// <summary>
        /// Setup focus: 0 to 3 are the four options and 4 is the apply button; moves wrap modulo 5.
        /// </summary>
        private int _macSetupIndex;
        /// <summary>
        /// Given the controller as owner when the controller is found, refreshed with the popup
        /// root on each opening, and reset whenever the popup is closed.
        /// </summary>
        private readonly UINavigator _macSetupNavigator = new UINavigator();
        private bool _loadErrorsAnnounced;

        public void Update()
        {
            if (_controller == null)
            {
                _controller = Object.FindObjectOfType<BrandingController>();
                if (_controller == null) return;
                _macSetupNavigator.SetGameOwner(_controller);
            }

            if (IsMacSetupOpen())
            {
                HandleMacSetup();
                return;
            }

            if (IsLoadErrorsOpen())
            {
                HandleLoadErrors();
                return;
            }

            if (!_announced)
            {
                _announced = true;
                ScreenReader.SayQueued(Loc.Get("mod_loaded"));
            }

            // The save warning is spoken the first frame its canvas alpha passes 0.5, once it has
            // faded in more than halfway; its text comes from savetext.
            if (!_saveWarningAnnounced && _controller.saveanim != null)
            {
                var canvas = _controller.saveanim.savecanvas;
                if (canvas != null && canvas.alpha > 0.5f)
                {
                    _saveWarningAnnounced = true;
                    string text = GameTextReader.GetTextInChildren(_controller.saveanim.savetext);
                    if (!string.IsNullOrEmpty(text))
                        ScreenReader.SayQueued(text);
                }
            }

            if (!_epWarningAnnounced && _controller.epwarningcg != null &&
                _controller.epwarningcg.alpha > 0.5f)
            {
                _epWarningAnnounced = true;
                string text1 = GameTextReader.GetTextInChildren(_controller.epwarningtxt1);
                string text2 = GameTextReader.GetTextInChildren(_controller.epwarningtxt2);
                // The two texts are joined as text1, or text1 + ". " + text2. With only text2
                // present the result starts with ". ".
                string warning = "";
                if (!string.IsNullOrEmpty(text1)) warning += text1;
                if (!string.IsNullOrEmpty(text2)) warning += ". " + text2;
                if (!string.IsNullOrEmpty(warning))
                    ScreenReader.SayQueued(warning);
            }
        }

        /// <summary>
        /// Checking also resets the setup state whenever the popup is hidden, so the next opening
        /// starts again at option 0 with the heading.
        /// </summary>
        private bool IsMacSetupOpen()
        {
            bool open = _controller != null &&
                        _controller.first_time_mac_popup != null &&
                        _controller.first_time_mac_popup.activeInHierarchy;
            if (!open)
            {
                _macSetupAnnounced = false;
                _macSetupIndex = 0;
                _macSetupNavigator.Reset();
            }
            return open;
        }

        /// <summary>
        /// On the first frame the popup is open, it speaks the popup's non-button text as a heading
        /// and then the focused entry. Later frames handle navigation and Confirm.
        /// </summary>
        private void HandleMacSetup()
        {
            if (!_macSetupAnnounced)
            {
                _macSetupAnnounced = true;
                _macSetupIndex = 0;
                _macSetupNavigator.Refresh(_controller.first_time_mac_popup);
                string heading = GameTextReader.GetVisibleNonButtonText(_controller.first_time_mac_popup);
                if (!string.IsNullOrEmpty(heading))
                    ScreenReader.SayQueued(heading);
                AnnounceMacSetupCurrent();
            }

            if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                // Adding 4 modulo 5 steps back: 0 goes to 4 (apply) and 4 goes to 3.
                _macSetupIndex = (_macSetupIndex + 4) % 5;
                AnnounceMacSetupCurrent();
            }
            else if (InputHelper.NavDown || InputHelper.NavRight)
            {
                _macSetupIndex = (_macSetupIndex + 1) % 5;
                AnnounceMacSetupCurrent();
            }
            else if (InputHelper.Confirm)
            {
                // Indices 0 to 3 go to clickFirstTimeSetupOption; index 4 calls applyMacSettings.
                if (_macSetupIndex < 4)
                    _controller.clickFirstTimeSetupOption(_macSetupIndex);
                else
                    _controller.applyMacSettings();
            }
            else if (InputHelper.Cancel)
            {
                // Cancel only consumes the escape press through EscapeGuard; the popup is left
                // open.
                EscapeGuard.Consume();
            }
        }

        private void AnnounceMacSetupCurrent()
        {
            // An option is spoken as its text plus an on or off state, taken from the game's
            // toggle strings or the mod's own through GameOrLocal. Nothing is spoken if the option
            // has no text.
            if (_macSetupIndex < 4)
            {
                string option = ReadMacSetupOption(_macSetupIndex);
                string state = IsMacSetupOptionSelected(_macSetupIndex)
                    ? Loc.GameOrLocal(_controller, "settings_toggle_on", "toggle_on")
                    : Loc.GameOrLocal(_controller, "settings_toggle_off", "toggle_off");
                if (!string.IsNullOrEmpty(option))
                    ScreenReader.SayQueued(option + ". " + state);
            }
            else
            {
                string apply = FindMacApplyCaption();
                if (!string.IsNullOrEmpty(apply))
                    ScreenReader.SayQueued(apply);
            }
        }

        private string ReadMacSetupOption(int index)
        {
            try
            {
                if (_controller.first_time_setup_objects != null &&
                    index >= 0 && index < _controller.first_time_setup_objects.Length)
                {
                    return GameTextReader.GetTextInChildren(_controller.first_time_setup_objects[index]);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// An option counts as selected when its object has a third child (index 2) that is active.
        /// Fewer children, a null entry or a failure counts as off.
        /// </summary>
        private bool IsMacSetupOptionSelected(int index)
        {
            try
            {
                var objects = _controller.first_time_setup_objects;
                return objects != null && index >= 0 && index < objects.Length &&
                       objects[index] != null &&
                       objects[index].transform.childCount > 2 &&
                       objects[index].transform.GetChild(2).gameObject.activeInHierarchy;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The search includes inactive buttons but skips them, so the first active button with
        /// non-empty text is used as the apply caption.
        /// </summary>
        private string FindMacApplyCaption()
        {
            try
            {
                var buttons = _controller.first_time_mac_popup.GetComponentsInChildren<Button>(true);
                foreach (var button in buttons)
                {
                    if (button == null || !button.gameObject.activeInHierarchy)
                        continue;
                    string text = GameTextReader.GetTextInChildren(button.gameObject);
                    if (!string.IsNullOrEmpty(text))
                        return text;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// A hidden or missing error object clears the announced flag, so the error is read again
        /// if it reappears.
        /// </summary>
        private bool IsLoadErrorsOpen()
        {
            bool open = _controller != null &&
                        _controller.failed_to_load_error != null &&
                        _controller.failed_to_load_error.activeInHierarchy;
            if (!open)
                _loadErrorsAnnounced = false;
            return open;
        }

        /// <summary>
        /// The error text is read once on opening and again on any direction key. Cancel only
        /// consumes the escape press; nothing here closes the error.
        /// </summary>
        private void HandleLoadErrors()
        {
            if (!_loadErrorsAnnounced)
            {
                _loadErrorsAnnounced = true;
                string text = GameTextReader.GetVisibleNonButtonText(
                    _controller.failed_to_load_error);
                if (!string.IsNullOrEmpty(text))
                    ScreenReader.SayQueued(text);
            }

            if (InputHelper.NavUp || InputHelper.NavDown ||
                InputHelper.NavLeft || InputHelper.NavRight)
            {
                string text = GameTextReader.GetVisibleNonButtonText(
                    _controller.failed_to_load_error);
                if (!string.IsNullOrEmpty(text))
                    ScreenReader.SayQueued(text);
            }
            else if (InputHelper.Cancel)
            {
                EscapeGuard.Consume();
            }
        }

        /// <summary>
        /// Clears every announcement flag and the setup focus. Clearing the controller makes the
        /// next Update search again and re-register it with the navigator.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _saveWarningAnnounced = false;
            _epWarningAnnounced = false;
            _macSetupAnnounced = false;
            _macSetupIndex = 0;
            _macSetupNavigator.Reset();
            _loadErrorsAnnounced = false;
            _controller = null;
        }
    }
}
