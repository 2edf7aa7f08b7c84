/*
 * Drives screen-reader output and keyboard navigation for the Home scene's main menu and the
 * popups and panels that open over it. Each frame, Update finds the HomeController once and caches
 * reflected members. It then checks the overlays in a fixed priority order and hands input to the
 * first one that is open, returning straight away so one frame's keys reach a single layer. Only
 * when nothing is open does it announce and move through the nine main buttons. Most overlays keep
 * an "announced" flag, set when first handled and cleared on dismissal or close, so their text is
 * spoken once per opening. Reset clears every cached object and flag, so the next Update starts
 * again from a fresh controller lookup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Handles accessibility for the Home scene main menu.
    /// </summary>
    public class HomeHandler
    {
        /// <summary>
        /// Focused main-menu button, from 0 to ButtonCount - 1. Navigate wraps it, and it is the
        /// index passed both to hoverbtn and to ActivateButton.
        /// </summary>
        private int _currentIndex = 0;
        /// <summary>
        /// Set once the main menu has been announced and cleared only by Reset, so closing a panel
        /// and returning to the menu does not repeat the announcement.
        /// </summary>
        private bool _menuAnnounced = false;
        /// <summary>
        /// Index last passed to hoverbtn with true, or -1 when none has been yet. UpdateHover uses
        /// it to know which button to pass with false.
        /// </summary>
        private int _lastHoveredIndex = -1;
        /// <summary>
        /// Each navigator is refreshed with its panel's GameObject the first time the panel is
        /// handled. It is reset whenever the matching Is...Open check runs and finds the panel
        /// closed.
        /// </summary>
        private readonly UINavigator _numPlayersNavigator = new UINavigator();
        private readonly UINavigator _secretPanelNavigator = new UINavigator();

        // Custom menu replacements
        private CustomSettingsUI _settingsUI = new CustomSettingsUI();
        /// <summary>
        /// These child handlers receive the controller in Update once it is found and are reset in
        /// Reset. Update routes input to each of them while its IsOpen is true.
        /// </summary>
        private CalibrationHandler _calibrationHandler = new CalibrationHandler();
        private BufferSettingsHandler _bufferSettingsHandler = new BufferSettingsHandler();
        private KeyboardBindingHandler _keyboardBindingHandler = new KeyboardBindingHandler();
        /// <summary>
        /// Besides taking input while open, this handler reports its own closing through
        /// ConsumeClosedNotification. Update turns that report into a notification to the settings
        /// UI.
        /// </summary>
        private readonly CollectionsSettingsHandler _collectionsHandler = new CollectionsSettingsHandler();
        private readonly FileBrowserHandler _fileBrowserHandler = new FileBrowserHandler();

        /// <summary>
        /// Size of the main menu. Indexes 0 to 8 match the nine cases in ActivateButton and the
        /// wrap in Navigate.
        /// </summary>
        private const int ButtonCount = 9;

        /// <summary>
        /// Found with FindObjectOfType on the first Home-scene frame. While it is null, nearly
        /// every method here returns early, false or null.
        /// </summary>
        private HomeController _controller;
        /// <summary>
        /// Controller arrays read by reflection in CacheFields. Both are indexed like
        /// _currentIndex: the child text of each paneltxts entry gives a button name, and each
        /// buttonstrings entry gives a description.
        /// </summary>
        private GameObject[] _paneltxts;
        private string[] _buttonstrings;
        /// <summary>
        /// Filled once per controller by CacheReflection. Any of them is null when the game type
        /// has no member of that name, and every user checks for that.
        /// </summary>
        private FieldInfo _paneltxtsField;
        private FieldInfo _buttonstringsField;
        private MethodInfo _hoverbtnMethod;
        /// <summary>
        /// Open state of the quit panel as of the last IsQuitPanelOpen call, used to detect the
        /// closed-to-open edge. _quitIndex is 0 for the first of the two labels ReadQuitButtons
        /// returns and 1 for the second.
        /// </summary>
        private bool _quitOpen;
        private int _quitIndex;

        // Panel announcement tracking — each resets in Reset() on scene switch
        private bool _howToPlayAnnounced;
        /// <summary>
        /// Each of these flags is also cleared inside its panel's own handler when that panel is
        /// dismissed, so reopening it in the same scene announces it again.
        /// </summary>
        private bool _creditsAnnounced;
        private bool _newContentAnnounced;
        private bool _extendedCreditsAnnounced;
        private bool _controlTestAnnounced;
        private bool _numPlayersAnnounced;
        private bool _secretPanelAnnounced;
        /// <summary>
        /// Set when opening the custom settings UI over the native settings panel leaves it
        /// inactive. That stops Update from retrying the open every frame; the flag is cleared on
        /// any frame where the native panel is not open.
        /// </summary>
        private bool _settingsScanEmpty;

        // Credits panel navigation
        private int  _creditsIndex;           // 0=content, 1=Open Extended Credits button
        /// <summary>
        /// Hidden Prev or Next buttons take no position, so the items after them shift down: Close
        /// can be 1, 2 or 3 (see ExtendedCreditsItemCount).
        /// </summary>
        private int  _extendedCreditsIndex;   // 0=content, 1=Prev, 2=Next, 3=Close

        // How to Play navigation
        private int  _howToCurrentPage;
        /// <summary>
        /// The page announcement is deferred. _howToTimer is set to 0.4 seconds on open and on each
        /// page turn, and counts down by Time.deltaTime until AnnounceHowToPage runs.
        /// </summary>
        private bool _howToPendingAnnounce;
        private float _howToTimer;

        /// <summary>
        /// Runs every frame. The order of the checks below is the priority order: game popups, then
        /// child handlers, collections, settings, quit, How to Play, credits, native settings, and
        /// last the main menu. Every branch returns, so no key is handled by two layers in one
        /// frame.
        /// </summary>
        public void Update()
        {
            // Outside the Home scene nothing runs here, and any cached controller stays until
            // Reset clears it.
            if (!SceneHelper.IsHome) return;

            if (_controller == null)
            {
                // The search runs only while _controller is null. It succeeds once per scene load,
                // or is retried on the next frame if no controller exists yet.
                _controller = UnityEngine.Object.FindObjectOfType<HomeController>();
                if (_controller == null)
                    return;

                // CacheReflection must come first, because CacheFields reads values through the
                // FieldInfo objects it sets.
                CacheReflection();
                CacheFields();
                // Child handlers and navigators get the controller here, before any of them is
                // asked for input later in this method.
                _collectionsHandler.Initialize(_controller);
                _collectionsModalNavigator.SetGameOwner(_controller);
                _numPlayersNavigator.SetGameOwner(_controller);
                _secretPanelNavigator.SetGameOwner(_controller);
                _calibrationHandler.Initialize(_controller);
                _bufferSettingsHandler.Initialize(_controller);
                _keyboardBindingHandler.Initialize(_controller);
            }

            // Check for New Content popup
            if (IsNewContentPopupOpen())
            {
                HandleNewContentPopup();
                return;
            }

            // First-time popup
            if (IsFirstTimePopupOpen())
            {
                HandleFirstTimePopup();
                return;
            }

            // Keyboard first-time popup
            if (IsKeyboardFirstTimePopupOpen())
            {
                HandleKeyboardFirstTimePopup();
                return;
            }

            // Control Test window — keyboard tester panel
            if (IsControlTestOpen())
            {
                HandleControlTest();
                return;
            }

            // Number-of-players popup (multiplayer format)
            if (IsNumPlayersPopupOpen())
            {
                HandleNumPlayersPopup();
                return;
            }

            // Secret Panel
            if (IsSecretPanelOpen())
            {
                HandleSecretPanel();
                return;
            }

            // The calibration, buffer and keyboard-binding handlers are checked before the
            // settings UI, so the panels they manage receive the keys instead of the settings list
            // beneath them.
            if (_calibrationHandler.IsOpen)
            {
                _calibrationHandler.HandleInput();
                return;
            }

            // Buffer settings panel — overlays settings, handle before settings check
            if (_bufferSettingsHandler.IsOpen)
            {
                _bufferSettingsHandler.HandleInput();
                return;
            }

            // Keyboard binding panel — overlays settings, handle before settings check
            if (_keyboardBindingHandler.IsOpen)
            {
                _keyboardBindingHandler.HandleInput();
                return;
            }

            // File browser
            if (_fileBrowserHandler.IsOpen)
            {
                _fileBrowserHandler.HandleInput();
                return;
            }

            // Modal dialogs raised from the collections page.
            if (IsCollectionsModalOpen())
            {
                // Collections modals are checked before the collections page itself, so a dialog
                // raised from that page takes the input while it is shown.
                HandleCollectionsModal();
                return;
            }

            // Load Customs/Modifiers page — see CollectionsSettingsHandler.
            if (IsCollectionsPanelOpen())
            {
                HandleCollectionsPanel();
                return;
            }

            // Collections page just closed: hand control back to the settings UI.
            if (_collectionsHandler.ConsumeClosedNotification())
            {
                // Returning after the notification leaves this frame's input unhandled. The
                // settings UI, if still active, takes input from the next frame.
                _settingsUI.NotifyNativeActionClosed("openCustomsPanel");
                return;
            }

            // Custom settings panel (replaces native settings screen)
            if (_settingsUI.IsActive)
            {
                _settingsUI.HandleInput();
                return;
            }

            // Quit panel — detect and consume input before main menu
            if (IsQuitPanelOpen())
            {
                // IsQuitPanelOpen also speaks the panel's text and first button on the frame the
                // panel appears, so this branch only handles keys.
                HandleQuitInput();
                return;
            }

            // How to Play panel
            if (IsHowToPlayPanelOpen())
            {
                HandleHowToPlayPanel();
                return;
            }

            // Credits panel
            if (IsCreditsPanelOpen())
            {
                HandleCreditsPanel();
                return;
            }

            // Native settings panel open without the custom settings UI: open it. A panel with
            // nothing to scan is not scanned again until it is shown anew, so it is reported once.
            if (IsSettingsPanelOpen())
            {
                // Example: the native panel appears and Open leaves IsActive false, so
                // _settingsScanEmpty becomes true and later frames return without calling Open.
                // When the panel closes or moves to x of 500 or more, the flag is cleared below
                // and the next showing tries once more.
                if (!_settingsUI.IsActive && !_settingsScanEmpty)
                {
                    _settingsUI.Open(_controller);
                    _settingsScanEmpty = !_settingsUI.IsActive;
                }
                return;
            }
            _settingsScanEmpty = false;

            // Announce on first activation
            if (!_menuAnnounced)
            {
                // The first button is highlighted and spoken before the "home opened" message is
                // queued, so the message follows the button name.
                _menuAnnounced = true;
                _currentIndex = 0;
                UpdateHover();
                AnnounceCurrentButton();
                ScreenReader.SayQueued(Loc.Get("home_opened"));
            }

            ProcessInput();
        }

        /// <summary>
        /// Looks up public or non-public instance members by name. GetField and GetMethod return
        /// null instead of throwing when a name is absent, and the rest of the class tolerates that
        /// null.
        /// </summary>
        private void CacheReflection()
        {
            var controllerType = typeof(HomeController);
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

            _paneltxtsField = controllerType.GetField("paneltxts", flags);
            _buttonstringsField = controllerType.GetField("buttonstrings", flags);
            _hoverbtnMethod = controllerType.GetMethod("hoverbtn", flags);
        }

        private void CacheFields()
        {
            if (_controller == null) return;

            // The as casts yield null when the field is missing or holds another type. A null here
            // is only logged, because GetButtonName and GetButtonDescription both check for it.
            _paneltxts = _paneltxtsField?.GetValue(_controller) as GameObject[];
            _buttonstrings = _buttonstringsField?.GetValue(_controller) as string[];

            if (_paneltxts == null)
                DebugLogger.Log(LogCategory.Handler, "HomeHandler", "paneltxts is null");

            if (_buttonstrings == null)
                DebugLogger.Log(LogCategory.Handler, "HomeHandler", "buttonstrings is null");
        }

        /// <summary>
        /// Only one action is taken per frame: Down takes precedence over Up, and both over
        /// Confirm.
        /// </summary>
        private void ProcessInput()
        {
            // Menu navigation
            if (InputHelper.NavDown)
            {
                DebugLogger.LogInput("Down", "Navigate next");
                Navigate(1);
            }
            else if (InputHelper.NavUp)
            {
                DebugLogger.LogInput("Up", "Navigate prev");
                Navigate(-1);
            }
            else if (InputHelper.Confirm) // Enter or Space
            {
                DebugLogger.LogInput("Enter", $"Activate button {_currentIndex}");
                ActivateButton(_currentIndex);
            }
        }

        private void Navigate(int direction)
        {
            // The old index is passed to hoverbtn with false before the index changes, since
            // UpdateHover only sees the new one.
            CallHoverBtn(_currentIndex, false);

            // Adding ButtonCount before the modulo keeps the result non-negative. From 0 with -1:
            // (0 - 1 + 9) % 9 = 8. From 8 with +1: (8 + 1 + 9) % 9 = 0.
            _currentIndex = (_currentIndex + direction + ButtonCount) % ButtonCount;

            UpdateHover();
            AnnounceCurrentButton();
        }

        private void UpdateHover()
        {
            // Only a real earlier index that differs from the current one is passed with false.
            // Then the current index is passed with true and remembered for the next call.
            if (_lastHoveredIndex >= 0 && _lastHoveredIndex != _currentIndex)
            {
                CallHoverBtn(_lastHoveredIndex, false);
            }

            CallHoverBtn(_currentIndex, true);
            _lastHoveredIndex = _currentIndex;
        }

        private void AnnounceCurrentButton()
        {
            // Builds "name. description". For a name A and description B the result is "A. B".
            // With no name nothing is spoken, even when a description exists.
            string name = GetButtonName(_currentIndex);
            string description = GetButtonDescription(_currentIndex);

            if (string.IsNullOrEmpty(name))
                return;

            string announcement = name;
            if (!string.IsNullOrEmpty(description))
            {
                announcement += ". " + description;
            }

            ScreenReader.SayQueued(announcement);
        }

        /// <summary>
        /// Takes the child text of paneltxts[index] when that entry exists. Only index 8 has a
        /// fallback: the game's localized "main_menu_tootmaker" text, then the mod's own string.
        /// Any other index without text returns null, which keeps AnnounceCurrentButton silent.
        /// </summary>
        private string GetButtonName(int index)
        {
            // Try paneltxts first
            if (_paneltxts != null && index < _paneltxts.Length && _paneltxts[index] != null)
            {
                string name = GameTextReader.GetTextInChildren(_paneltxts[index]);
                if (!string.IsNullOrEmpty(name))
                    return name;
            }

            // Fallback label for the last button.
            if (index == 8)
            {
                string loc = GetHomeLocalizedText("main_menu_tootmaker");
                if (!string.IsNullOrEmpty(loc))
                    return loc;
                return Loc.Get("home_tootmaker"); // literal fallback
            }

            return null;
        }

        /// <summary>
        /// Returns the localized text for a Home scene key by reflecting on the
        /// private string_localizer field. Returns null if the result is the key
        /// itself (localization not yet ready) or unavailable.
        /// </summary>
        private string GetHomeLocalizedText(string key)
        {
            if (_controller == null || string.IsNullOrEmpty(key))
                return null;

            // Any exception from reflection or the localizer is swallowed and reported as null, so
            // GetButtonName moves on to its literal fallback.
            try
            {
                var type = typeof(HomeController);
                // The field is looked up on every call rather than cached. It is only reached for
                // button 8, and only when that button's panel text is empty.
                var field = type.GetField("string_localizer",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var localizer = field != null
                    ? field.GetValue(_controller) as StringLocalizer
                    : null;
                string raw = localizer != null ? localizer.getLocalizedText(key) : null;
                // Text equal to the key counts as missing. Usable text has its rich-text tags
                // stripped before it is returned.
                return GameTextReader.IsUsableGameText(raw) && raw != key
                    ? GameTextReader.StripRichText(raw)
                    : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// A cached array of length 0 or 1 counts as not yet filled and is read again from the
        /// controller on each call, so descriptions appear once the game fills it. The returned
        /// entry may be null or empty, which AnnounceCurrentButton treats as no description.
        /// </summary>
        private string GetButtonDescription(int index)
        {
            // Lazy-cache if not yet populated (e.g. scene preloading)
            if (_buttonstrings == null || _buttonstrings.Length <= 1)
                CacheFields();

            if (_buttonstrings != null && index < _buttonstrings.Length)
                return _buttonstrings[index];

            return null;
        }

        /// <summary>
        /// Calls the controller's click method for the focused index. Index 6 also opens the custom
        /// settings UI right after the game's click and records whether it failed to open. That
        /// record keeps the native-settings branch in Update from retrying on the next frame.
        /// </summary>
        private void ActivateButton(int index)
        {
            if (_controller == null) return;

            switch (index)
            {
                case 0: _controller.btnclick1(); break;
                case 1: _controller.btnclick2(); break;
                case 2: _controller.btnclick3(); break;
                case 3: _controller.btnclick4(); break;
                case 4: _controller.btnclick5(); break;
                case 5: _controller.btnclick6(); break;
                case 6:
                    _controller.btnclick7();
                    _settingsUI.Open(_controller);
                    _settingsScanEmpty = !_settingsUI.IsActive;
                    break;
                case 7: _controller.btnclick8(); break;
                case 8: _controller.btnclick_leveleditor(); break;
            }
        }

        /// <summary>
        /// hoverbtn is invoked with an (int, bool) argument pair. Any exception from the reflected
        /// call is logged and otherwise ignored, so navigation and announcements go on.
        /// </summary>
        private void CallHoverBtn(int index, bool hover)
        {
            if (_controller == null || _hoverbtnMethod == null) return;

            try
            {
                _hoverbtnMethod.Invoke(_controller, new object[] { index, hover });
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "HomeHandler", $"hoverbtn failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Counts as open only when the panel is active and its local x is below 500. An active
        /// panel placed at x of 500 or more is treated as closed.
        /// </summary>
        private bool IsSettingsPanelOpen()
        {
            if (_controller == null || _controller.fullsettingspanel == null) return false;
            if (!_controller.fullsettingspanel.activeInHierarchy) return false;
            var pos = _controller.fullsettingspanel.transform.localPosition;
            return pos.x < 500f;
        }

        private bool IsControlTestOpen()
        {
            return _controller != null
                && _controller.controltest_camera != null
                && _controller.controltest_camera.activeInHierarchy;
        }

        /// <summary>
        /// Speaks the rendered text under testing_zone_mouse_text once per opening, then again on
        /// every arrow press. Confirm or Cancel only clear the flag here, so the text is spoken
        /// again the next time this handler runs; neither key closes anything.
        /// </summary>
        private void HandleControlTest()
        {
            if (!_controlTestAnnounced)
            {
                _controlTestAnnounced = true;
                string s = _controller.testing_zone_mouse_text != null
                    ? GameTextReader.GetRenderedText(_controller.testing_zone_mouse_text.gameObject)
                    : null;
                if (!string.IsNullOrEmpty(s))
                    ScreenReader.SayQueued(s);
            }

            // Re-read the panel's recorded input text on any navigation input.
            bool panelInput = InputHelper.NavUp || InputHelper.NavDown
                           || InputHelper.NavLeft || InputHelper.NavRight;
            if (panelInput)
            {
                string mouseText = _controller.testing_zone_mouse_text != null
                    ? GameTextReader.GetRenderedText(_controller.testing_zone_mouse_text.gameObject)
                    : null;
                if (!string.IsNullOrEmpty(mouseText))
                    ScreenReader.SayQueued(mouseText);
            }
            else if (InputHelper.Confirm || InputHelper.Cancel)
            {
                _controlTestAnnounced = false;
            }
        }

        /// <summary>
        /// Besides answering, this check resets the announced flag and the navigator whenever it
        /// runs and finds the popup closed, so each opening starts from a fresh refresh.
        /// </summary>
        private bool IsNumPlayersPopupOpen()
        {
            bool open = _controller != null
                && _controller.popup_numplayers != null
                && _controller.popup_numplayers.activeInHierarchy;
            if (!open) { _numPlayersAnnounced = false; _numPlayersNavigator.Reset(); }
            return open;
        }

        /// <summary>
        /// On the first frame it refreshes the navigator from the popup, then speaks the popup's
        /// non-button text followed by the current control. Up or Left moves back and Down or Right
        /// forward, with an announcement only when Navigate reports a move.
        /// </summary>
        private void HandleNumPlayersPopup()
        {
            if (!_numPlayersAnnounced)
            {
                _numPlayersAnnounced = true;
                _numPlayersNavigator.Refresh(_controller.popup_numplayers);
                string body = GameTextReader.GetVisibleNonButtonText(_controller.popup_numplayers);
                if (!string.IsNullOrEmpty(body))
                    ScreenReader.SayQueued(body);
                string controlAnnouncement = _numPlayersNavigator.GetCurrentAnnouncement();
                if (!string.IsNullOrEmpty(controlAnnouncement))
                    ScreenReader.SayQueued(controlAnnouncement);
            }

            if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                if (_numPlayersNavigator.Navigate(-1))
                {
                    string controlAnnouncement = _numPlayersNavigator.GetCurrentAnnouncement();
                    if (!string.IsNullOrEmpty(controlAnnouncement))
                        ScreenReader.SayQueued(controlAnnouncement);
                }
            }
            else if (InputHelper.NavDown || InputHelper.NavRight)
            {
                if (_numPlayersNavigator.Navigate(1))
                {
                    string controlAnnouncement = _numPlayersNavigator.GetCurrentAnnouncement();
                    if (!string.IsNullOrEmpty(controlAnnouncement))
                        ScreenReader.SayQueued(controlAnnouncement);
                }
            }
            else if (InputHelper.Confirm)
            {
                _numPlayersNavigator.ActivateCurrent();
            }
            else if (InputHelper.Cancel)
            {
                // Cancel is only passed to EscapeGuard.Consume. Nothing closes the popup here, so
                // it stays open until a control is activated.
                EscapeGuard.Consume();
            }
        }

        private bool IsSecretPanelOpen()
        {
            bool open = _controller != null
                && _controller.secretpanel != null
                && _controller.secretpanel.activeInHierarchy;
            if (!open) { _secretPanelAnnounced = false; _secretPanelNavigator.Reset(); }
            return open;
        }

        /// <summary>
        /// Same open, announce and navigate pattern as the number-of-players popup. Here, though,
        /// Cancel can close the panel.
        /// </summary>
        private void HandleSecretPanel()
        {
            if (!_secretPanelAnnounced)
            {
                _secretPanelAnnounced = true;
                _secretPanelNavigator.Refresh(_controller.secretpanel);
                string body = GameTextReader.GetVisibleNonButtonText(_controller.secretpanel);
                if (!string.IsNullOrEmpty(body))
                    ScreenReader.SayQueued(body);
                string controlAnnouncement = _secretPanelNavigator.GetCurrentAnnouncement();
                if (!string.IsNullOrEmpty(controlAnnouncement))
                    ScreenReader.SayQueued(controlAnnouncement);
            }

            if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                if (_secretPanelNavigator.Navigate(-1))
                {
                    string controlAnnouncement = _secretPanelNavigator.GetCurrentAnnouncement();
                    if (!string.IsNullOrEmpty(controlAnnouncement))
                        ScreenReader.SayQueued(controlAnnouncement);
                }
            }
            else if (InputHelper.NavDown || InputHelper.NavRight)
            {
                if (_secretPanelNavigator.Navigate(1))
                {
                    string controlAnnouncement = _secretPanelNavigator.GetCurrentAnnouncement();
                    if (!string.IsNullOrEmpty(controlAnnouncement))
                        ScreenReader.SayQueued(controlAnnouncement);
                }
            }
            else if (InputHelper.Confirm)
            {
                _secretPanelNavigator.ActivateCurrent();
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume())
            {
                // Runs only when EscapeGuard.Consume returns true. The announced flag is cleared
                // so a reopened panel is announced again.
                _controller.closeSecretPanel();
                _secretPanelAnnounced = false;
            }
        }

        // ---------------------------------------------------------------
        // Keyboard first-time popup
        // ---------------------------------------------------------------

        private GameObject _keyboardFirstTimePopup;
        /// <summary>
        /// The popup object is fetched by reflection from the non-public keyboardPopupPanel field
        /// and cached. It is fetched again whenever the cache is null, which includes a destroyed
        /// Unity object. _keyboardFirstTimeIndex is 0 or 1.
        /// </summary>
        private bool _keyboardFirstTimeAnnounced;
        private int _keyboardFirstTimeIndex;

        private bool IsKeyboardFirstTimePopupOpen()
        {
            if (_controller == null) return false;
            if (_keyboardFirstTimePopup == null)
            {
                var field = typeof(HomeController).GetField(
                    "keyboardPopupPanel",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                _keyboardFirstTimePopup = field != null
                    ? field.GetValue(_controller) as GameObject
                    : null;
            }
            bool open = _keyboardFirstTimePopup != null
                     && _keyboardFirstTimePopup.activeInHierarchy;
            if (!open) _keyboardFirstTimeAnnounced = false;
            return open;
        }

        /// <summary>
        /// Speaks the popup's body and first button once per opening. Any arrow toggles the index,
        /// and Confirm calls keyboardFirstTimeOK for index 0 or keyboardFirstTimeCancel for index
        /// 1. Cancel always takes the cancel path.
        /// </summary>
        private void HandleKeyboardFirstTimePopup()
        {
            if (!_keyboardFirstTimeAnnounced)
            {
                _keyboardFirstTimeAnnounced = true;
                _keyboardFirstTimeIndex = 0;
                string body = ReadPopupBody(_keyboardFirstTimePopup);
                if (!string.IsNullOrEmpty(body))
                    ScreenReader.SayQueued(body);
                AnnounceKeyboardFirstTimeButton();
            }

            if (InputHelper.NavUp || InputHelper.NavDown || InputHelper.NavLeft || InputHelper.NavRight)
            {
                // 1 - index swaps 0 and 1, so all four arrow keys simply alternate between the two
                // choices.
                _keyboardFirstTimeIndex = 1 - _keyboardFirstTimeIndex;
                AnnounceKeyboardFirstTimeButton();
            }
            else if (InputHelper.Confirm)
            {
                if (_keyboardFirstTimeIndex == 0) _controller.keyboardFirstTimeOK();
                else _controller.keyboardFirstTimeCancel();
                _keyboardFirstTimeAnnounced = false;
            }
            else if (InputHelper.Cancel)
            {
                _controller.keyboardFirstTimeCancel();
                _keyboardFirstTimeAnnounced = false;
            }
        }

        /// <summary>
        /// Collects labels from active buttons in hierarchy order. Each label is the button's text,
        /// else its tooltip, else ImageButtonReader.Describe. Empty labels and repeats are dropped,
        /// so the index counts distinct labels; an index past the end speaks nothing.
        /// </summary>
        private void AnnounceKeyboardFirstTimeButton()
        {
            if (_keyboardFirstTimePopup == null) return;

            var labels = new List<string>();
            var buttons = _keyboardFirstTimePopup.GetComponentsInChildren<Button>(true);
            foreach (var b in buttons)
            {
                if (b == null || !b.gameObject.activeInHierarchy) continue;
                string label = GameTextReader.GetTextInChildren(b.gameObject);
                if (string.IsNullOrEmpty(label))
                    label = ImageButtonReader.FindTooltipText(b) ?? ImageButtonReader.Describe(b);
                if (!string.IsNullOrEmpty(label) && !labels.Contains(label))
                    labels.Add(label);
            }
            if (_keyboardFirstTimeIndex >= 0 && _keyboardFirstTimeIndex < labels.Count)
                ScreenReader.SayQueued(labels[_keyboardFirstTimeIndex]);
        }

        /// <summary>
        /// Includes inactive children in the search, then keeps only active Text components with no
        /// Button on themselves or their parents. Non-empty texts are kept without repeats and
        /// joined with ". ". Example: texts A, B and A give "A. B"; with no texts the result is
        /// null.
        /// </summary>
        private static string ReadPopupBody(GameObject panel)
        {
            if (panel == null) return null;

            // Keep the body to Text outside buttons.
            var parts = new List<string>();

            var texts = panel.GetComponentsInChildren<UnityEngine.UI.Text>(true);
            foreach (var t in texts)
            {
                if (t == null || !t.gameObject.activeInHierarchy) continue;
                if (t.GetComponentInParent<Button>() != null) continue;
                string s = GameTextReader.GetText(t.gameObject);
                if (!string.IsNullOrEmpty(s) && !parts.Contains(s)) parts.Add(s);
            }

            return parts.Count == 0 ? null : string.Join(". ", parts.ToArray());
        }

        // ---------------------------------------------------------------
        // Collections refresh / reload / settings modals
        //
        //  popup_reloadcollections_full      Refresh-list confirm
        //  popup_filereference_full          File-reference notice
        //  popup_steamworkshop_full          Steam Workshop notice
        //  panel_customerrors_full           Collection Loading Errors
        // ---------------------------------------------------------------

        // Field names on HomeController, in the priority order IsCollectionsModalOpen
        // probes them.
        private static readonly string[] CollectionsModalFields =
        {
            "popup_reloadcollections_full",
            "popup_filereference_full",
            "popup_steamworkshop_full",
            "panel_customerrors_full",
        };

        /// <summary>
        /// Identifies the modal being handled. The field name selects how
        /// RebuildCollectionsModalSections reads the modal and which close call
        /// CloseCollectionsModalThroughGame makes.
        /// </summary>
        private GameObject _collectionsModal;
        private string _collectionsModalField;
        private bool _collectionsModalAnnounced;
        private readonly UINavigator _collectionsModalNavigator = new UINavigator();
        /// <summary>
        /// One index spans two lists: positions below the section count are read-only text
        /// sections, and each later position is a navigator control at index minus the section
        /// count.
        /// </summary>
        private readonly List<string> _collectionsModalSections = new List<string>();
        private int _collectionsModalIndex;

        /// <summary>
        /// Re-reads every listed field by reflection on each call, and the first active modal in
        /// list order wins. If a different object is active than the cached one, all modal state is
        /// reset so it is announced fresh. When none is active, all of it is cleared.
        /// </summary>
        private bool IsCollectionsModalOpen()
        {
            if (_controller == null) return false;
            var type = typeof(HomeController);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var fieldName in CollectionsModalFields)
            {
                var f = type.GetField(fieldName, flags);
                var go = f?.GetValue(_controller) as GameObject;
                if (go != null && go.activeInHierarchy)
                {
                    if (_collectionsModal != go)
                    {
                        _collectionsModal = go;
                        _collectionsModalField = fieldName;
                        _collectionsModalAnnounced = false;
                        _collectionsModalSections.Clear();
                        _collectionsModalIndex = 0;
                        _collectionsModalNavigator.Reset();
                    }
                    return true;
                }
            }
            _collectionsModal = null;
            _collectionsModalField = null;
            _collectionsModalAnnounced = false;
            _collectionsModalSections.Clear();
            _collectionsModalIndex = 0;
            _collectionsModalNavigator.Reset();
            return false;
        }

        /// <summary>
        /// On the first frame it refreshes the navigator, rebuilds the text sections and announces
        /// item 0. Arrow keys move through sections and controls together, Confirm activates only
        /// controls, and Cancel closes through the game.
        /// </summary>
        private void HandleCollectionsModal()
        {
            if (!_collectionsModalAnnounced)
            {
                _collectionsModalAnnounced = true;
                _collectionsModalNavigator.Refresh(_collectionsModal);
                RebuildCollectionsModalSections();
                _collectionsModalIndex = 0;
                AnnounceCollectionsModalItem();
            }

            if (InputHelper.NavDown || InputHelper.NavRight)
            {
                MoveCollectionsModal(1);
            }
            else if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                MoveCollectionsModal(-1);
            }
            else if (InputHelper.Confirm)
            {
                // Example: with 2 sections and index 3, controlIndex is 1, the second control.
                // With index 1, a section, it is -1 and Confirm does nothing.
                int controlIndex = _collectionsModalIndex - _collectionsModalSections.Count;
                if (controlIndex >= 0
                    && SelectCollectionsModalControl(controlIndex)
                    && _collectionsModalNavigator.ActivateCurrent())
                {
                    _collectionsModalNavigator.Refresh(_collectionsModal);
                    RebuildCollectionsModalSections();
                    // Activation can change the modal's contents, so both lists are rebuilt and
                    // the index is clamped into 0 to items - 1. With 2 sections and 1 control, an
                    // index of 4 becomes 2; with no items the upper bound is Max(0, -1) = 0.
                    _collectionsModalIndex = Mathf.Clamp(
                        _collectionsModalIndex,
                        0,
                        Mathf.Max(0, _collectionsModalSections.Count + _collectionsModalNavigator.Count - 1));
                    AnnounceCollectionsModalItem();
                }
            }
            else if (InputHelper.Cancel)
            {
                CloseCollectionsModalThroughGame();
            }
        }

        /// <summary>
        /// Wraps around all items. Example: 3 items at index 0 moving -1 gives (0 - 1 + 3) % 3 = 2.
        /// With no items nothing moves and nothing is spoken.
        /// </summary>
        private void MoveCollectionsModal(int direction)
        {
            int itemCount = _collectionsModalSections.Count + _collectionsModalNavigator.Count;
            if (itemCount == 0) return;
            _collectionsModalIndex = (_collectionsModalIndex + direction + itemCount) % itemCount;
            AnnounceCollectionsModalItem();
        }

        private void AnnounceCollectionsModalItem()
        {
            if (_collectionsModalIndex < _collectionsModalSections.Count)
            {
                string section = _collectionsModalSections[_collectionsModalIndex];
                if (!string.IsNullOrEmpty(section))
                    ScreenReader.SayQueued(section);
                return;
            }

            int controlIndex = _collectionsModalIndex - _collectionsModalSections.Count;
            if (!SelectCollectionsModalControl(controlIndex)) return;
            string controlAnnouncement = _collectionsModalNavigator.GetCurrentAnnouncement();
            if (!string.IsNullOrEmpty(controlAnnouncement))
                ScreenReader.SayQueued(controlAnnouncement);
        }

        /// <summary>
        /// Positions the navigator on a control by refreshing it, then calling Navigate(1)
        /// targetIndex times. The control reached is therefore counted from the navigator's
        /// position after Refresh. The count is checked again after the refresh, because refreshing
        /// can change it.
        /// </summary>
        private bool SelectCollectionsModalControl(int targetIndex)
        {
            if (targetIndex < 0 || targetIndex >= _collectionsModalNavigator.Count)
                return false;

            _collectionsModalNavigator.Refresh(_collectionsModal);
            if (targetIndex >= _collectionsModalNavigator.Count)
                return false;

            for (int i = 0; i < targetIndex; i++)
                _collectionsModalNavigator.Navigate(1);
            return true;
        }

        /// <summary>
        /// For the errors panel, the whole text of each active CustomTrackErrorDisplay becomes one
        /// section, listed first. Then every other active Text outside buttons and error displays
        /// is added, and AddCollectionsModalSection drops empty and repeated values.
        /// </summary>
        private void RebuildCollectionsModalSections()
        {
            _collectionsModalSections.Clear();
            if (_collectionsModal == null) return;

            if (_collectionsModalField == "panel_customerrors_full")
            {
                foreach (var display in _collectionsModal.GetComponentsInChildren<CustomTrackErrorDisplay>(true))
                {
                    if (display == null || !display.gameObject.activeInHierarchy) continue;
                    AddCollectionsModalSection(GameTextReader.GetTextInChildren(display.gameObject));
                }
            }

            foreach (var text in _collectionsModal.GetComponentsInChildren<Text>(true))
            {
                if (text == null || !text.gameObject.activeInHierarchy) continue;
                if (text.GetComponentInParent<Button>() != null) continue;
                if (text.GetComponentInParent<CustomTrackErrorDisplay>() != null) continue;
                AddCollectionsModalSection(GameTextReader.GetText(text.gameObject));
            }
        }

        private void AddCollectionsModalSection(string value)
        {
            if (string.IsNullOrEmpty(value) || _collectionsModalSections.Contains(value)) return;
            _collectionsModalSections.Add(value);
        }

        /// <summary>
        /// A field name outside the four cases, or null, makes no call. In every case the announced
        /// flag is cleared, so a modal that stays open is read again.
        /// </summary>
        private void CloseCollectionsModalThroughGame()
        {
            // Close through the game's own close helpers.
            switch (_collectionsModalField)
            {
                case "popup_reloadcollections_full":
                    _controller.clickReloadPopupNo();
                    break;
                case "popup_filereference_full":
                    _controller.closeFileReferencePopup();
                    break;
                case "popup_steamworkshop_full":
                    _controller.closeWorkshopHelpPopup();
                    break;
                case "panel_customerrors_full":
                    _controller.hideCustomTrackLoadingErrors();
                    break;
            }
            _collectionsModalAnnounced = false;
        }

        private bool IsCollectionsPanelOpen()
        {
            return _collectionsHandler.IsOpen;
        }

        private void HandleCollectionsPanel()
        {
            _collectionsHandler.HandleInput();
        }

        // ---------------------------------------------------------------
        // New Content popup
        // ---------------------------------------------------------------

        private bool IsNewContentPopupOpen()
        {
            // Only the first element of new_content_popup_objs decides whether the popup is open.
            return _controller != null
                && _controller.new_content_popup_objs != null
                && _controller.new_content_popup_objs.Length > 0
                && _controller.new_content_popup_objs[0] != null
                && _controller.new_content_popup_objs[0].activeInHierarchy;
        }

        /// <summary>
        /// Speaks the popup's non-button text once per opening and again on Up or Down. Confirm and
        /// Cancel both call hideNewContentPopup.
        /// </summary>
        private void HandleNewContentPopup()
        {
            if (!_newContentAnnounced)
            {
                _newContentAnnounced = true;
                string text = ReadVisibleNonButtonText(_controller.new_content_popup_objs[0]);
                if (!string.IsNullOrEmpty(text))
                    ScreenReader.SayQueued(text);
            }

            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                string popupText = ReadVisibleNonButtonText(_controller.new_content_popup_objs[0]);
                if (!string.IsNullOrEmpty(popupText))
                    ScreenReader.SayQueued(popupText);
            }
            else if (InputHelper.Confirm || InputHelper.Cancel)
            {
                _controller.hideNewContentPopup();
                _newContentAnnounced = false;
            }
        }

        // ---------------------------------------------------------------
        // First-time popup
        // ---------------------------------------------------------------

        private GameObject _firstTimeObj;
        private bool _firstTimePopupAnnounced;

        private bool IsFirstTimePopupOpen()
        {
            if (_controller == null) return false;
            // firsttime_obj is read into the cache only while the cache is null, and Reset clears
            // it for the next scene.
            if (_firstTimeObj == null) _firstTimeObj = _controller.firsttime_obj;
            return _firstTimeObj != null && _firstTimeObj.activeInHierarchy;
        }

        /// <summary>
        /// Speaks the popup's non-button text once, and dismisses it with hideFirstTimePopUp on
        /// either Confirm or Cancel.
        /// </summary>
        private void HandleFirstTimePopup()
        {
            if (!_firstTimePopupAnnounced)
            {
                _firstTimePopupAnnounced = true;
                string body = GameTextReader.GetVisibleNonButtonText(_firstTimeObj);
                if (!string.IsNullOrEmpty(body))
                    ScreenReader.SayQueued(body);
                DebugLogger.Log(LogCategory.Handler, "HomeHandler", "First-time popup shown");
            }

            if (InputHelper.Confirm || InputHelper.Cancel)
            {
                DebugLogger.LogInput("Confirm/Cancel", "Dismiss first-time popup");
                _controller.hideFirstTimePopUp();
                _firstTimePopupAnnounced = false;
            }
        }

        // ---------------------------------------------------------------
        // How to Play panel
        // ---------------------------------------------------------------

        private bool IsHowToPlayPanelOpen()
        {
            if (_controller == null) return false;
            return _controller.howtoplaypanel != null && _controller.howtoplaypanel.activeInHierarchy;
        }

        /// <summary>
        /// Speaks an opening message at once and the page text 0.4 seconds later. Arrows turn pages
        /// through the game's clickHowToButton, and Cancel calls hideHowToPlay and clears both
        /// flags.
        /// </summary>
        private void HandleHowToPlayPanel()
        {
            if (!_howToPlayAnnounced)
            {
                _howToPlayAnnounced = true;
                // Read current page at open time.
                _howToCurrentPage = ReadHowToCurrentPage();
                ScreenReader.SayQueued(Loc.Get("howtoplay_opened"));
                _howToPendingAnnounce = true;
                _howToTimer = 0.4f;
            }

            // Deferred page announcement.
            if (_howToPendingAnnounce)
            {
                _howToTimer -= Time.deltaTime;
                if (_howToTimer <= 0f)
                {
                    _howToPendingAnnounce = false;
                    AnnounceHowToPage();
                }
            }

            if (InputHelper.NavRight || InputHelper.NavDown)
            {
                int count = GetHowToPageCount();
                // Example with 4 pages: Right on page 3 gives (3 + 1) % 4 = 0. Left on page 0
                // gives (0 - 1 + 4) % 4 = 3. GetHowToPageCount returns at least 1, so the modulo
                // never divides by zero.
                _howToCurrentPage = (_howToCurrentPage + 1) % count;
                _controller.clickHowToButton(_howToCurrentPage);
                // Each turn restarts the 0.4-second countdown, so rapid presses speak only the
                // page reached after input pauses.
                _howToPendingAnnounce = true;
                _howToTimer = 0.4f;
            }
            else if (InputHelper.NavLeft || InputHelper.NavUp)
            {
                int count = GetHowToPageCount();
                _howToCurrentPage = (_howToCurrentPage - 1 + count) % count;
                _controller.clickHowToButton(_howToCurrentPage);
                _howToPendingAnnounce = true;
                _howToTimer = 0.4f;
            }
            else if (InputHelper.Cancel)
            {
                _controller.hideHowToPlay();
                _howToPlayAnnounced = false;
                _howToPendingAnnounce = false;
            }
        }

        /// <summary>
        /// Unboxes the game's field as int. A missing field or any exception gives page 0.
        /// </summary>
        private int ReadHowToCurrentPage()
        {
            try
            {
                var field = typeof(HomeController).GetField(
                    "howto_currentpage",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                    return (int)field.GetValue(_controller);
            }
            catch {}
            return 0;
        }

        /// <summary>
        /// Uses the number of howtobuttons as the page count, and 1 when that array is null or
        /// empty.
        /// </summary>
        private int GetHowToPageCount()
        {
            if (_controller.howtobuttons != null && _controller.howtobuttons.Length > 0)
                return _controller.howtobuttons.Length;
            return 1;
        }

        /// <summary>
        /// The counter is 1-based: page index 2 of 4 is passed to "howtoplay_page" as 3 and 4. The
        /// page text follows after ". " when there is any.
        /// </summary>
        private void AnnounceHowToPage()
        {
            string pageText = ReadHowToPageText(_howToCurrentPage);
            string counter = Loc.Get("howtoplay_page", _howToCurrentPage + 1, GetHowToPageCount());
            ScreenReader.SayQueued(counter + (string.IsNullOrEmpty(pageText) ? "" : ". " + pageText));
        }

        /// <summary>
        /// Page n is child n of howtocontent. Active Text values come first, then active TextMesh
        /// values, joined with ". " without repeats. An out-of-range page or an exception gives an
        /// empty string.
        /// </summary>
        private string ReadHowToPageText(int page)
        {
            try
            {
                if (_controller.howtocontent != null && page >= 0 &&
                    page < _controller.howtocontent.transform.childCount)
                {
                    var child = _controller.howtocontent.transform.GetChild(page).gameObject;
                    var parts = new System.Collections.Generic.List<string>();

                    foreach (var text in child.GetComponentsInChildren<UnityEngine.UI.Text>(true))
                    {
                        if (!text.gameObject.activeInHierarchy) continue;
                        string t = GameTextReader.GetText(text.gameObject);
                        if (!string.IsNullOrEmpty(t) && !parts.Contains(t)) parts.Add(t);
                    }

                    foreach (var textMesh in child.GetComponentsInChildren<TextMesh>(true))
                    {
                        if (!textMesh.gameObject.activeInHierarchy) continue;
                        string t = GameTextReader.GetText(textMesh.gameObject);
                        if (!string.IsNullOrEmpty(t) && !parts.Contains(t)) parts.Add(t);
                    }

                    return parts.Count > 0 ? string.Join(". ", parts.ToArray()) : "";
                }
            }
            catch {}
            return "";
        }

        // ---------------------------------------------------------------
        // Credits panel
        // ---------------------------------------------------------------

        private bool IsCreditsPanelOpen()
        {
            if (_controller == null) return false;
            return _controller.fullcreditspanel != null && _controller.fullcreditspanel.activeInHierarchy;
        }

        private bool IsExtendedCreditsOpen()
        {
            return _controller != null
                && _controller.ext_credits_go != null
                && _controller.ext_credits_go.activeInHierarchy;
        }

        /// <summary>
        /// While the extended credits view is active it takes all input. Otherwise this view has
        /// two items: the panel text at 0 and the Open Extended Credits button at 1.
        /// </summary>
        private void HandleCreditsPanel()
        {
            if (IsExtendedCreditsOpen())
            {
                HandleExtendedCredits();
                return;
            }

            if (!_creditsAnnounced)
            {
                _creditsAnnounced = true;
                _creditsIndex = 0;
                ScreenReader.SayQueued(Loc.Get("credits_panel_opened"));
                AnnounceCreditsItem();
            }

            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                // From 0 the focus moves to 1 only while the button is usable, otherwise it stays
                // on 0. From 1 it always returns to 0.
                _creditsIndex = (_creditsIndex == 0 && CanOpenExtendedCredits()) ? 1 : 0;
                AnnounceCreditsItem();
            }
            else if (InputHelper.Confirm && _creditsIndex == 1 && CanOpenExtendedCredits())
            {
                _controller.clickOpenExtendedCreditsPage();
                // Clearing this flag makes HandleExtendedCredits announce its first item on the
                // first frame it runs.
                _extendedCreditsAnnounced = false;
            }
            else if (InputHelper.Cancel)
            {
                _controller.hideCredits();
                _creditsAnnounced = false;
            }
        }

        /// <summary>
        /// The button counts as usable only when it is active and its y scale is above 0.01. A
        /// button scaled to zero is treated as unavailable. Any reflection failure counts as
        /// unavailable too.
        /// </summary>
        private bool CanOpenExtendedCredits()
        {
            try
            {
                var field = typeof(HomeController).GetField(
                    "btn_open_ext_credits",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                var rect = field?.GetValue(_controller) as RectTransform;
                return rect != null && rect.gameObject.activeInHierarchy && rect.localScale.y > 0.01f;
            }
            catch
            {
                return false;
            }
        }

        private void AnnounceCreditsItem()
        {
            if (_creditsIndex == 1)
            {
                string label = ReadOpenExtendedCreditsLabel();
                if (!string.IsNullOrEmpty(label))
                    ScreenReader.SayQueued(label);
                return;
            }

            string text = ReadVisibleNonButtonText(_controller.fullcreditspanel);
            if (!string.IsNullOrEmpty(text))
                ScreenReader.SayQueued(text);
        }

        private string ReadOpenExtendedCreditsLabel()
        {
            try
            {
                var field = typeof(HomeController).GetField(
                    "btn_open_ext_credits",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                var rect = field?.GetValue(_controller) as RectTransform;
                return rect != null ? GameTextReader.GetTextInChildren(rect.gameObject) : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Up and Down both move forward, wrapping through content, Prev, Next and Close. Confirm
        /// on the content item does nothing, and Cancel closes the page.
        /// </summary>
        private void HandleExtendedCredits()
        {
            if (!_extendedCreditsAnnounced)
            {
                _extendedCreditsAnnounced = true;
                _extendedCreditsIndex = 0;
                AnnounceExtendedCreditsItem();
            }

            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                int count = ExtendedCreditsItemCount();
                if (count > 0) _extendedCreditsIndex = (_extendedCreditsIndex + 1) % count;
                AnnounceExtendedCreditsItem();
            }
            else if (InputHelper.Confirm)
            {
                int idx = 0;
                // Positions are rebuilt from which buttons are active, in the same order
                // AnnounceExtendedCreditsItem uses. With both active: Prev 1, Next 2, Close 3.
                // With only Next: Prev -1, Next 1, Close 2. With neither: Close 1.
                int prevIdx = (_controller.credits_prev_button != null && _controller.credits_prev_button.activeInHierarchy) ? ++idx : -1;
                int nextIdx = (_controller.credits_next_button != null && _controller.credits_next_button.activeInHierarchy) ? ++idx : -1;
                int closeIdx = ++idx;

                if (_extendedCreditsIndex == prevIdx) _controller.clickCreditsPrev();
                else if (_extendedCreditsIndex == nextIdx) _controller.clickCreditsNext();
                else if (_extendedCreditsIndex == closeIdx)
                {
                    _controller.clickCloseExtendedCreditsPage();
                    _extendedCreditsAnnounced = false;
                }
            }
            else if (InputHelper.Cancel)
            {
                _controller.clickCloseExtendedCreditsPage();
                _extendedCreditsAnnounced = false;
            }
        }

        private int ExtendedCreditsItemCount()
        {
            // Always counts at least content and Close, plus one for each active Prev or Next
            // button.
            int count = 2; // content + close
            if (_controller.credits_prev_button != null && _controller.credits_prev_button.activeInHierarchy) count++;
            if (_controller.credits_next_button != null && _controller.credits_next_button.activeInHierarchy) count++;
            return count;
        }

        private void AnnounceExtendedCreditsItem()
        {
            int idx = 0;

            // The post-increment compares against idx and then advances it, so each visible item
            // claims the next position in turn. Any index not matched earlier announces Close.
            if (_extendedCreditsIndex == idx++)
            {
                string page = ReadActiveExtendedCreditsPage();
                if (!string.IsNullOrEmpty(page))
                    ScreenReader.SayQueued(page);
                return;
            }

            if (_controller.credits_prev_button != null && _controller.credits_prev_button.activeInHierarchy)
            {
                if (_extendedCreditsIndex == idx++) { AnnounceNativeButton(_controller.credits_prev_button, "credits_previous"); return; }
            }

            if (_controller.credits_next_button != null && _controller.credits_next_button.activeInHierarchy)
            {
                if (_extendedCreditsIndex == idx++) { AnnounceNativeButton(_controller.credits_next_button, "credits_next"); return; }
            }

            // Close is announced through AnnounceNativeButton with ext_credits_go and the
            // "credits_close" fallback key.
            AnnounceNativeButton(_controller.ext_credits_go, "credits_close");
        }

        /// <summary>
        /// Reads the first active entry of credits_pages, or returns null when none is active or
        /// the array is null.
        /// </summary>
        private string ReadActiveExtendedCreditsPage()
        {
            if (_controller.credits_pages == null) return null;
            for (int i = 0; i < _controller.credits_pages.Length; i++)
            {
                var page = _controller.credits_pages[i];
                if (page != null && page.activeInHierarchy)
                    return ReadVisibleNonButtonText(page);
            }
            return null;
        }

        /// <summary>
        /// Falls back to the mod's localized string when the object has no child text. Speaks
        /// nothing if both are empty.
        /// </summary>
        private static void AnnounceNativeButton(GameObject obj, string fallbackKey)
        {
            string label = GameTextReader.GetTextInChildren(obj);
            if (string.IsNullOrEmpty(label))
                label = Loc.Get(fallbackKey);
            if (!string.IsNullOrEmpty(label))
                ScreenReader.SayQueued(label);
        }

        private static string ReadVisibleNonButtonText(GameObject panel)
        {
            if (panel == null) return null;

            return GameTextReader.GetVisibleNonButtonText(panel);
        }

        // ---------------------------------------------------------------
        // Quit confirmation panel
        // ---------------------------------------------------------------

        private bool IsQuitPanelOpen()
        {
            // The public fullquitpanel field is fetched by reflection on every call. Only on the
            // change from closed to open is the index reset and the panel text spoken, followed by
            // the first button. _quitOpen is updated on every call.
            if (_controller == null) return false;
            var quitPanelField = typeof(HomeController).GetField(
                "fullquitpanel",
                BindingFlags.Instance | BindingFlags.Public);
            if (quitPanelField == null) return false;

            var go = quitPanelField.GetValue(_controller) as GameObject;
            bool open = go != null && go.activeInHierarchy;

            if (open && !_quitOpen)
            {
                _quitIndex = 0;
                // Announce the quit panel label first
                string label = GameTextReader.GetVisibleNonButtonText(go);
                if (!string.IsNullOrEmpty(label))
                    ScreenReader.SayQueued(label);
                AnnounceQuitButton();
            }
            _quitOpen = open;
            return open;
        }

        /// <summary>
        /// Any Up or Down toggles between the two buttons. Confirm quits on index 0 and hides the
        /// panel on index 1.
        /// </summary>
        private void HandleQuitInput()
        {
            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                _quitIndex = 1 - _quitIndex; // toggle
                AnnounceQuitButton();
            }
            else if (InputHelper.Confirm)
            {
                if (_quitIndex == 0)
                    _controller.quitApp();
                else
                    _controller.hideQuit();
            }
            else if (InputHelper.Cancel)
            {
                // ESC from the quit panel means "do not quit".
                _controller.hideQuit();
            }
        }

        private void AnnounceQuitButton()
        {
            // A null or empty label at the current index speaks nothing, which happens when fewer
            // than two labels were found.
            string[] buttons = ReadQuitButtons();
            if (!string.IsNullOrEmpty(buttons[_quitIndex]))
                ScreenReader.SayQueued(buttons[_quitIndex]);
        }

        /// <summary>
        /// Collects the non-empty labels of all buttons under the panel, inactive ones included,
        /// and keeps the last two as positions 0 and 1. With fewer than two labels both entries
        /// stay null. Any exception leaves them null too.
        /// </summary>
        private string[] ReadQuitButtons()
        {
            string[] result = new string[2];
            try
            {
                var quitPanelField = typeof(HomeController).GetField(
                    "fullquitpanel", BindingFlags.Instance | BindingFlags.Public);
                var panel = quitPanelField?.GetValue(_controller) as GameObject;
                if (panel != null)
                {
                    var buttons = panel.GetComponentsInChildren<UnityEngine.UI.Button>(true);
                    var labels = new System.Collections.Generic.List<string>();
                    foreach (var b in buttons)
                    {
                        string text = GameTextReader.GetTextInChildren(b.gameObject);
                        if (!string.IsNullOrEmpty(text)) labels.Add(text);
                    }
                    // Last two buttons are Yes/No
                    if (labels.Count >= 2)
                    {
                        result[0] = labels[labels.Count - 2]; // Yes
                        result[1] = labels[labels.Count - 1]; // No
                    }
                }
            }
            catch {}
            return result;
        }

        /// <summary>
        /// Clears every cached object, flag, index and timer, and resets all child handlers and
        /// navigators. The settings UI is closed. The next Home-scene Update then finds the
        /// controller again and repeats the caching and Initialize calls.
        /// </summary>
        public void Reset()
        {
            _controller = null;
            _paneltxts = null;
            _buttonstrings = null;
            _menuAnnounced = false;
            _lastHoveredIndex = -1;
            _currentIndex = 0;
            _quitOpen = false;
            _firstTimeObj = null;
            _firstTimePopupAnnounced = false;
            _howToPlayAnnounced = false;
            _creditsAnnounced = false;
            _newContentAnnounced = false;
            _extendedCreditsAnnounced = false;
            _controlTestAnnounced = false;
            _numPlayersAnnounced = false;
            _numPlayersNavigator.Reset();
            _secretPanelAnnounced = false;
            _secretPanelNavigator.Reset();
            _creditsIndex = 0;
            _extendedCreditsIndex = 0;
            _howToCurrentPage = 0;
            _howToPendingAnnounce = false;
            _howToTimer = 0f;
            _settingsUI.Close();
            _settingsScanEmpty = false;
            _calibrationHandler.Reset();
            _bufferSettingsHandler.Reset();
            _keyboardBindingHandler.Reset();
            _keyboardFirstTimePopup = null;
            _keyboardFirstTimeAnnounced = false;
            _keyboardFirstTimeIndex = 0;
            _collectionsHandler.Reset();
            _fileBrowserHandler.Reset();
            _collectionsModal = null;
            _collectionsModalField = null;
            _collectionsModalAnnounced = false;
            _collectionsModalSections.Clear();
            _collectionsModalIndex = 0;
            _collectionsModalNavigator.Reset();
        }
    }
}
