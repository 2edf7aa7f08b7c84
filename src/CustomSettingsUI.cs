/*
 * Presents the game's settings as a keyboard-driven, screen-reader menu: a list of categories,
 * then a list of items inside the chosen category, plus modal handling of the game's
 * language-change popup and resolution-confirm dialog. Open scans the settings with
 * SettingsScanner and derives the categories, and the owner then calls HandleInput repeatedly.
 * HandleInput gives the two dialogs first claim on input and otherwise routes to the handler for
 * the current state. Values are changed by writing the game's own UI controls and invoking
 * HomeController methods through reflection, so the game's listeners and labels stay in step. Save
 * methods for changed sub-panels are collected in a set and flushed on Close or before an action
 * that ends the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// Custom accessible settings UI. Replaces the game's inaccessible setting navigation
    /// while still activating the game's native controls and saving through HomeController.
    /// </summary>
    public class CustomSettingsUI
    {
        /// <summary>
        /// CategoryList and ItemList choose which input handler runs. Inactive turns HandleInput,
        /// Close and NotifyNativeActionClosed into no-ops and is what IsActive reports.
        /// </summary>
        private enum State { Inactive, CategoryList, ItemList, LanguagePopup }
        private State _state = State.Inactive;

        // Scanned data
        private List<SettingDefinition> _allSettings;
        /// <summary>
        /// Category keys in the order they first appear in the scanned list. _categoryIndex points
        /// into this list and wraps at both ends.
        /// </summary>
        private List<string> _categories;
        /// <summary>
        /// Holds the display label taken from the first scanned setting of each key. Open only adds
        /// keys whose label is non-empty.
        /// </summary>
        private Dictionary<string, string> _categoryLabels; // key → display label
        /// <summary>
        /// Rebuilt by EnterCategory and set to null whenever the menu leaves a category. _itemIndex
        /// indexes it.
        /// </summary>
        private List<SettingDefinition> _currentItems; // filtered by selected category
        private int _categoryIndex;
        private int _itemIndex;
        /// <summary>
        /// Names of HomeController save methods for sub-panels whose settings were touched. Because
        /// it is a set, each method runs once per flush in SaveNativeSubPanels, however many edits
        /// were made.
        /// </summary>
        private readonly HashSet<string> _nativeSaveMethods = new HashSet<string>();

        // State
        private HomeController _hc;
        /// <summary>
        /// Field name of the native panel opened by OpenCategoryPanel. CloseOpenedCategoryPanel
        /// uses it to pick the matching close method, and null means no panel is open.
        /// </summary>
        private string _openedCategoryPanel;

        // Language popup state
        private GameObject _langPopup;
        /// <summary>
        /// Makes sure the popup's title and first button are spoken once per appearance. It is
        /// reset when the popup is no longer active in the hierarchy.
        /// </summary>
        private bool _langPopupAnnounced;
        private int _langPopupIndex; // 0=OK, 1=Cancel
        /// <summary>
        /// Set after Cancel has been sent to the game. While it is true, all input is swallowed
        /// until the popup hides.
        /// </summary>
        private bool _langPopupDismissPending;
        /// <summary>
        /// The same announce-once pattern for the resolution dialog, with _graphicsConfirmIndex
        /// toggling between 0 (confirm) and 1 (cancel).
        /// </summary>
        private bool _graphicsConfirmAnnounced;
        private int _graphicsConfirmIndex;
        /// <summary>
        /// The countdown text spoken last, so the countdown is repeated only when its text changes.
        /// </summary>
        private string _lastGraphicsCountdown;

        public bool IsActive => _state != State.Inactive;

        /// <summary>
        /// Only the customs-panel action is handled here: the menu drops back to the category list
        /// and forgets any items and open panel. Any other name, or a call while inactive, is
        /// ignored.
        /// </summary>
        public void NotifyNativeActionClosed(string actionMethod)
        {
            if (_state == State.Inactive) return;

            if (actionMethod == "openCustomsPanel")
            {
                _state = State.CategoryList;
                _currentItems = null;
                _openedCategoryPanel = null;
            }
        }

        /// <summary>
        /// Transient popup, dialog and save state is reset before scanning so nothing from an
        /// earlier session carries over. On either early return the state is left unchanged and
        /// only the not-found message is spoken.
        /// </summary>
        public void Open(HomeController hc)
        {
            _hc = hc;
            _nativeSaveMethods.Clear();
            _openedCategoryPanel = null;
            _langPopup = null;
            _langPopupAnnounced = false;
            _langPopupDismissPending = false;
            _graphicsConfirmAnnounced = false;
            _lastGraphicsCountdown = null;
            _allSettings = SettingsScanner.Scan(hc);

            if (_allSettings.Count == 0)
            {
                ScreenReader.SayQueued(Loc.Get("settings_not_found"));
                return;
            }

            // Derive categories from scanned data using native CategoryKey.
            _categories = new List<string>();
            _categoryLabels = new Dictionary<string, string>();
            // Settings without a key or a label are skipped for building categories but stay in
            // _allSettings. For example, keys graphics, graphics, controls give the categories
            // [graphics, controls], each labelled from its first setting.
            foreach (var s in _allSettings)
            {
                if (string.IsNullOrEmpty(s.CategoryKey) || string.IsNullOrEmpty(s.Category))
                    continue;
                if (!_categories.Contains(s.CategoryKey))
                {
                    _categories.Add(s.CategoryKey);
                    _categoryLabels[s.CategoryKey] = s.Category;
                }
            }
            // This can happen even when settings were found, if none of them has both a key and a
            // label.
            if (_categories.Count == 0)
            {
                ScreenReader.SayQueued(Loc.Get("settings_not_found"));
                return;
            }

            _categoryIndex = 0;
            _state = State.CategoryList;
            // The header is queued before the first category, so the screen reader speaks both in
            // that order.
            ScreenReader.SayQueued(
                Loc.GameOrLocal(_hc, "settings_settings_header", "settings_opened"));
            AnnounceCategory();
        }

        public void HandleInput()
        {
            if (_state == State.Inactive) return;

            // Language popup takes priority
            if (CheckLanguagePopup()) return;
            // Each check returns true while its dialog is showing and has taken the input. This
            // keeps category and item navigation from acting on keys meant for the dialog. The
            // language popup is checked first.
            if (CheckGraphicsConfirmDialog()) return;

            switch (_state)
            {
                case State.CategoryList:
                    HandleCategoryInput();
                    break;
                case State.ItemList:
                    HandleItemInput();
                    break;
            }
        }

        /// <summary>
        /// Order matters here. The open native panel is closed first, then sub-panel saves are
        /// flushed, and only then is the game's settings screen hidden. Scanned data is dropped so
        /// the next Open rescans.
        /// </summary>
        public void Close()
        {
            if (_state == State.Inactive) return;
            CloseOpenedCategoryPanel();
            SaveNativeSubPanels();
            // _hc can be null if Open was never called.
            _hc?.hideSettings();
            _state = State.Inactive;
            _allSettings = null;
            _categories = null;
            _categoryLabels = null;
            _currentItems = null;
            _nativeSaveMethods.Clear();
        }

        // --- Category list ---

        private void HandleCategoryInput()
        {
            if (InputHelper.NavDown)
            {
                // Wraps at the end. With 3 categories, index 2 moves to (2+1)%3 = 0.
                _categoryIndex = (_categoryIndex + 1) % _categories.Count;
                AnnounceCategory();
            }
            else if (InputHelper.NavUp)
            {
                // Count is added because C#'s % keeps the sign of the left operand. From index 0
                // with 3 categories, (0-1+3)%3 = 2.
                _categoryIndex = (_categoryIndex - 1 + _categories.Count) % _categories.Count;
                AnnounceCategory();
            }
            else if (InputHelper.Confirm || InputHelper.NavRight)
            {
                EnterCategory();
            }
            else if (InputHelper.Cancel)
            {
                // Cancel at the category level closes the whole menu and the game's settings
                // screen.
                Close();
            }
        }

        private void EnterCategory()
        {
            string categoryKey = _categories[_categoryIndex];

            // Items keep their scan order inside the category.
            _currentItems = _allSettings.Where(s => s.CategoryKey == categoryKey).ToList();
            if (_currentItems.Count == 0)
            {
                // Stay in CategoryList if no items (shouldn't happen, but safety)
                _state = State.CategoryList;
                return;
            }

            // The collections category has no item list. It opens the native customs panel
            // directly, passing true. State and items are reset before the call, so the controller
            // is at category level while the native panel is in front. If the method is missing,
            // nothing opens. Exceptions are logged and the menu stays on the category list.
            if (categoryKey == "collections")
            {
                try
                {
                    var m = typeof(HomeController).GetMethod("openCustomsPanel",
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (m != null)
                    {
                        // Leave the custom controller before the native panel takes focus.
                        _state = State.CategoryList;
                        _currentItems = null;
                        m.Invoke(_hc, new object[] { true });
                        DebugLogger.Log(LogCategory.Handler, "Settings", "Opened native Collections page directly from category");
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.Log(LogCategory.Handler, "Settings", $"Open Collections category error: {ex.Message}");
                }
            }
            else
            {
                // The matching native panel is opened first, when one is mapped, so its controls
                // are live before the first item is read and announced.
                _itemIndex = 0;
                OpenCategoryPanel(categoryKey);
                _state = State.ItemList;
                AnnounceItem();
            }
        }

        private void AnnounceCategory()
        {
            // Labels come from _categoryLabels, which Open fills only with non-empty labels, so
            // every key reached here normally has something to speak.
            string key = _categories[_categoryIndex];
            // Announce the game's rendered tab label.
            if (_categoryLabels != null && _categoryLabels.TryGetValue(key, out string label)
                && !string.IsNullOrEmpty(label))
                ScreenReader.SayQueued(label);
        }

        // --- Item list ---

        private void HandleItemInput()
        {
            if (InputHelper.NavDown)
            {
                _itemIndex = (_itemIndex + 1) % _currentItems.Count;
                AnnounceItem();
            }
            else if (InputHelper.NavUp)
            {
                _itemIndex = (_itemIndex - 1 + _currentItems.Count) % _currentItems.Count;
                AnnounceItem();
            }
            else if (InputHelper.Confirm)
            {
                // Confirm runs actions and flips toggles. Sliders and dropdowns ignore Confirm and
                // change only with left or right.
                var def = _currentItems[_itemIndex];
                if (def.Type == SettingType.Action)
                    ActivateAction(def);
                else if (def.Type == SettingType.Toggle)
                {
                    AdjustValue(def, 1);
                    AnnounceItem();
                }
            }
            else if (InputHelper.NavRight)
            {
                // On an Action item this changes no value, because AdjustValue has no Action case,
                // but the item is spoken again. Left on a toggle flips it too, since toggles
                // ignore the direction.
                AdjustValue(_currentItems[_itemIndex], 1);
                AnnounceItem();
            }
            else if (InputHelper.NavLeft)
            {
                AdjustValue(_currentItems[_itemIndex], -1);
                AnnounceItem();
            }
            else if (InputHelper.Cancel)
            {
                // Leaving a category closes its native panel but does not flush the collected
                // saves. Those wait for Close or an action that ends the menu.
                CloseOpenedCategoryPanel();
                _state = State.CategoryList;
                AnnounceCategory();
            }
        }

        private void OpenCategoryPanel(string categoryKey)
        {
            if (_hc == null) return;
            string panelField = null;
            string openMethod = null;

            // Only graphics, controls and accessibility have a native panel. Any other key opens
            // nothing and leaves _openedCategoryPanel as it was.
            switch (categoryKey)
            {
                case "graphics":
                    panelField = "graphicspanel";
                    openMethod = "openGraphicsPanel";
                    break;
                case "controls":
                    panelField = "controlspanel";
                    openMethod = "openControlsPanel";
                    break;
                case "accessibility":
                    panelField = "popup_accessibility";
                    openMethod = "openAccessibilityPanel";
                    break;
            }

            if (string.IsNullOrEmpty(panelField) || string.IsNullOrEmpty(openMethod)) return;

            // The panel is recorded before the call, so CloseOpenedCategoryPanel will still try to
            // close it even if opening failed and was only logged.
            _openedCategoryPanel = panelField;
            InvokeHomeMethod(openMethod);
        }

        private void CloseOpenedCategoryPanel()
        {
            if (_hc == null || string.IsNullOrEmpty(_openedCategoryPanel)) return;

            // Each recorded panel field maps to the HomeController method that closes it. An
            // unknown value only clears the field.
            switch (_openedCategoryPanel)
            {
                case "graphicspanel":
                    InvokeHomeMethod("closeGraphicsPanel");
                    break;
                case "controlspanel":
                    InvokeHomeMethod("saveCloseControlsPanel");
                    break;
                case "popup_accessibility":
                    InvokeHomeMethod("closeAccessibilityPanel");
                    break;
            }

            _openedCategoryPanel = null;
        }

        private void AnnounceItem()
        {
            var def = _currentItems[_itemIndex];
            // The definition is refreshed from the game first, so labels and options reflect the
            // current language and state.
            SettingsScanner.RefreshPresentation(_hc, def);

            // The text is chosen in order: the game's own formatted value, then the bare label for
            // actions, then the label combined with the read value. For example, label
            // "Fullscreen" with value "On" gives "Fullscreen: On", while a label ending in "80%"
            // with value "80%" is spoken alone to avoid saying the value twice.
            string gameAnnouncement = GetExactGameAnnouncement(def);
            string label = GetLiveLabel(def);
            string text;
            if (!string.IsNullOrEmpty(gameAnnouncement))
            {
                text = gameAnnouncement;
            }
            else if (def.Type == SettingType.Action)
            {
                text = label;
            }
            else
            {
                string value = ReadDisplayValue(def);
                if (string.IsNullOrEmpty(label))
                    text = value;
                else if (!string.IsNullOrEmpty(value) &&
                    label.TrimEnd().EndsWith(value, StringComparison.Ordinal))
                    text = label;
                else
                    text = label + ": " + value;
            }

            // The description is added unless it already contains the text, ignoring case, so
            // nothing is repeated.
            if (!string.IsNullOrEmpty(def.Description) && text != null &&
                def.Description.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                text = text + ". " + def.Description;

            if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
        }

        /// <summary>
        /// Unless the action is one of the three panels that keep settings open, the menu shuts
        /// itself down before the native method runs. The open panel is closed, sub-panel and
        /// general saves are made, and the state becomes Inactive. That happens even if the method
        /// then turns out to be missing.
        /// </summary>
        private void ActivateAction(SettingDefinition def)
        {
            if (_hc == null || string.IsNullOrEmpty(def.ActionMethodName)) return;
            try
            {
                bool keepsSettingsOpen = def.ActionMethodName == "openKeyboardBindingPanel"
                    || def.ActionMethodName == "openLatencyPanel"
                    || def.ActionMethodName == "openBufferPanel";
                if (!keepsSettingsOpen)
                {
                    CloseOpenedCategoryPanel();
                    SaveThroughGame();
                    _state = State.Inactive;
                }

                var m = typeof(HomeController).GetMethod(def.ActionMethodName,
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (m != null)
                {
                    // openKeyboardBindingPanel and openCustomsPanel are passed a single true.
                    // Every other action is invoked with no arguments, and a signature mismatch
                    // throws and is logged.
                    if (def.ActionMethodName == "openKeyboardBindingPanel")
                        m.Invoke(_hc, new object[] { true });
                    else if (def.ActionMethodName == "openCustomsPanel")
                        m.Invoke(_hc, new object[] { true });
                    else
                        m.Invoke(_hc, null);
                    DebugLogger.Log(LogCategory.Handler, "Settings", $"Action: {def.ActionMethodName}");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "Settings", $"Action error: {ex.Message}");
            }
        }

        /// <summary>
        /// Prefer values already formatted by game code.
        /// </summary>
        private string GetExactGameAnnouncement(SettingDefinition def)
        {
            // For the listed controls, the game is asked to rebuild its label where it has a
            // method for that, and the rendered text is read back. The mouse-control dropdown
            // returns its selected option text directly. Any other control returns null, and
            // AnnounceItem then builds the text itself.
            if (_hc == null || def == null) return null;

            Text valueText = null;
            switch (def.ControlFieldName)
            {
                case "set_sld_mousespeed":
                    _hc.setSensLabel();
                    valueText = _hc.label_sens;
                    break;
                case "set_sld_mousesmooth":
                    _hc.setSmoothLabel();
                    valueText = _hc.label_smooth;
                    break;
                case "set_drp_mousecontrol":
                    Dropdown drp = _hc.set_drp_mousecontrol;
                    // The selected index is bounds-checked before the options are indexed. An
                    // out-of-range value falls through to null.
                    if (drp != null && drp.options != null && drp.value >= 0 && drp.value < drp.options.Count)
                        return GameTextReader.StripRichText(drp.options[drp.value].text);
                    break;
                case "set_sld_volume":
                    valueText = _hc.vol_label_master;
                    break;
                case "set_sld_volume_tromb":
                    valueText = _hc.vol_label_tromb;
                    break;
                case "set_sld_volume_airhorn":
                    valueText = _hc.vol_label_airhorn;
                    break;
                case "set_sld_volume_music":
                    valueText = _hc.vol_label_music;
                    break;
            }

            if (valueText == null) return null;
            string valueOnly = GameTextReader.GetRenderedText(valueText.gameObject);
            if (string.IsNullOrEmpty(valueOnly)) return null;

            // A bare percentage does not say which setting it belongs to, so it is prefixed with
            // the label, as in "label: 80%". Any other rendered text is returned unchanged.
            if (valueOnly.EndsWith("%", StringComparison.Ordinal))
            {
                string liveLabel = GetLiveLabel(def);
                return string.IsNullOrEmpty(liveLabel) ? valueOnly : liveLabel + ": " + valueOnly;
            }
            return valueOnly;
        }

        private string GetLiveLabel(SettingDefinition def)
        {
            // A scanned label takes priority, and the live control label is read only as a
            // fallback.
            if (def == null) return null;

            // Prefer the scanned label; read the live control label only when none was captured.
            string scannedLabel = def.Label;
            if (!string.IsNullOrEmpty(scannedLabel)) return scannedLabel;

            return SettingsScanner.ReadLiveControlLabel(_hc, def.ControlFieldName, def.Type);
        }

        private string ReadDisplayValue(SettingDefinition def)
        {
            try
            {
                switch (def.Type)
                {
                    case SettingType.Toggle:
                        // A game-object toggle counts as on when its third child (index 2) is
                        // active. Fewer than three children reads as off.
                        if (def.IsGameObjectToggle)
                        {
                            var go = GetGameObjectControl(def.ControlFieldName);
                            bool isOn = go != null && go.transform.childCount > 2
                                && go.transform.GetChild(2).gameObject.activeSelf;
                            return ToggleText(isOn);
                        }
                        else
                        {
                            var tog = GetToggleControl(def.ControlFieldName);
                            if (tog == null) return "?";
                            return ToggleText(tog.isOn);
                        }
                    case SettingType.Slider:
                        var slider = GetSliderControl(def.ControlFieldName);
                        if (slider == null) return "?";
                        if (def.IsBuffer)
                            return (Mathf.RoundToInt(slider.value * 64f) + 192).ToString();
                        float sliderValue = slider.value;
                        // The percentage is taken against the scanned SliderMin and SliderMax, not
                        // the control's own limits. With min 0, max 2 and value 1.5, that is 75%.
                        // With no positive range the raw value is spoken to one decimal.
                        float range = def.SliderMax - def.SliderMin;
                        if (range > 0f)
                        {
                            float pct = ((sliderValue - def.SliderMin) / range) * 100f;
                            return $"{pct:F0}%";
                        }
                        return sliderValue.ToString("F1");
                    case SettingType.Dropdown:
                        var drop = GetDropdownControl(def.ControlFieldName);
                        // The live dropdown index is copied into the definition when the control
                        // exists, otherwise the cached index is used. An index with no matching
                        // option is spoken as its number.
                        if (drop != null) def.CurrentIndex = drop.value;
                        int idx = def.CurrentIndex;
                        if (def.DropdownOptions != null && idx >= 0 && idx < def.DropdownOptions.Count)
                            return def.DropdownOptions[idx];
                        return idx.ToString();
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "Settings", $"ReadValue error for {def.SaveFieldName}: {ex.Message}");
            }
            // "?" is returned when a control is missing, when reading throws, or for a type this
            // method does not handle.
            return "?";
        }

        private string ToggleText(bool on)
        {
            // Native "settings" namespace overrides take precedence over the mod's own locale.
            string native = SettingsScanner.GetSettingsText(
                _hc, on ? "settings_toggle_on" : "settings_toggle_off");
            if (!string.IsNullOrEmpty(native)) return native;
            return Loc.Get(on ? "toggle_on" : "toggle_off");
        }

        // --- Adjust values ---

        private void AdjustValue(SettingDefinition def, int dir)
        {
            try
            {
                // The save method is registered before any change is attempted, so the panel is
                // still saved on the next flush even if the change below throws.
                if (!string.IsNullOrEmpty(def.NativeSaveMethodName))
                    _nativeSaveMethods.Add(def.NativeSaveMethodName);

                switch (def.Type)
                {
                    case SettingType.Toggle:
                        if (def.IsGameObjectToggle)
                            ToggleGameObject(def);
                        else
                            ToggleControl(def);
                        break;

                    case SettingType.Slider:
                        AdjustSliderControl(def, dir);
                        break;

                    case SettingType.Dropdown:
                        AdjustDropdownControl(def, dir);
                        break;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "Settings", $"AdjustValue error for {def.SaveFieldName}: {ex.Message}");
            }
        }

        private void ToggleControl(SettingDefinition def)
        {
            // If the toggle control is missing, the native method is still invoked.
            var tog = GetToggleControl(def.ControlFieldName);
            if (tog != null)
                tog.isOn = !tog.isOn;

            // If a native method exists, call it AFTER setting the toggle so the
            // game sees the updated state — no need for reflection on event listeners.
            if (!string.IsNullOrEmpty(def.NativeMethodName))
            {
                InvokeHomeMethod(def.NativeMethodName);
            }
        }

        private void AdjustSliderControl(SettingDefinition def, int dir)
        {
            var slider = GetSliderControl(def.ControlFieldName);
            if (slider == null) return;

            if (def.IsBuffer)
            {
                // Buffer sliders move one raw unit per press and the game refreshes the buffer
                // label, rather than using a percentage step.
                slider.value = Mathf.Clamp(slider.value + dir, slider.minValue, slider.maxValue);
                InvokeHomeMethod("setBufferLabelWithSound");
            }
            else
            {
                // Step = 5% of slider range for finer control
                float step = (slider.maxValue - slider.minValue) * 0.05f;
                // For a slider from 0 to 1 the step is 0.05. Clamping means that once the slider
                // reaches its minimum or maximum, further presses leave it there.
                slider.value = Mathf.Clamp(slider.value + step * dir, slider.minValue, slider.maxValue);

                // Call native method after setting value so game's setSensLabel etc. read current state
                if (!string.IsNullOrEmpty(def.NativeMethodName))
                {
                    InvokeHomeMethod(def.NativeMethodName);
                }
            }
        }

        private void AdjustDropdownControl(SettingDefinition def, int dir)
        {
            // Without scanned options the count falls back to 1, so the index always wraps to 0.
            int count = def.DropdownOptions != null ? def.DropdownOptions.Count : 1;
            var drop = GetDropdownControl(def.ControlFieldName);
            SettingsScanner.RefreshPresentation(_hc, def);
            int current = drop != null ? drop.value : def.CurrentIndex;
            int newVal = current + dir;
            // Wraps both ways. With 3 options, 2+1 becomes 0 and 0-1 becomes 2.
            if (newVal < 0) newVal = count - 1;
            else if (newVal >= count) newVal = 0;
            def.CurrentIndex = newVal;

            // Language dropdown uses changeLanguage() which shows a confirmation popup.
            // Cache the new index but do not mutate the game's dropdown yet; reverting it on
            // cancel would invoke the native on-value listener again and write a language save.
            if (!string.IsNullOrEmpty(def.ActionMethodName) && def.ActionMethodName == "changeLanguage")
            {
                try
                {
                    var changeLang = typeof(HomeController).GetMethod("changeLanguage",
                        BindingFlags.Instance | BindingFlags.Public);
                    // Only public methods are searched. The game receives the new index and raises
                    // its own confirmation popup, which CheckLanguagePopup then presents.
                    changeLang?.Invoke(_hc, new object[] { newVal });
                }
                catch (Exception ex)
                {
                    DebugLogger.Log(LogCategory.Handler, "Settings", $"changeLanguage error: {ex.Message}");
                }
            }
            else
            {
                // Assigning the native control triggers its OnValueChanged listener, so
                // game-side refreshes happen without reopening its panel.
                if (drop != null)
                    drop.value = newVal;

                // This repeats the registration done in AdjustValue, and the set makes the
                // duplicate harmless.
                if (!string.IsNullOrEmpty(def.NativeSaveMethodName))
                    _nativeSaveMethods.Add(def.NativeSaveMethodName);

                if (!string.IsNullOrEmpty(def.NativeMethodName))
                    InvokeHomeMethod(def.NativeMethodName);
            }
        }

        private void ToggleGameObject(SettingDefinition def)
        {
            var go = GetGameObjectControl(def.ControlFieldName);
            if (go == null) return;

            // When the game has a method for this toggle, that method alone performs the switch.
            if (!string.IsNullOrEmpty(def.NativeMethodName))
            {
                // Use the game's own method for this toggle.
                InvokeHomeMethod(def.NativeMethodName);
            }
            else
            {
                // Otherwise the current state is read from the third child and toggleOn is asked
                // for the opposite.
                bool isOn = go.transform.childCount > 2 && go.transform.GetChild(2).gameObject.activeSelf;
                bool newState = !isOn;

                InvokeToggleOn(go, newState);

                // A radio partner is set to the opposite state, so the two game-object toggles
                // stay mutually exclusive.
                if (!string.IsNullOrEmpty(def.RadioAltField))
                {
                    var alt = GetGameObjectControl(def.RadioAltField);
                    if (alt != null)
                        InvokeToggleOn(alt, !newState);
                }
            }
        }

        private Toggle GetToggleControl(string fieldName)
        {
            if (_hc == null || string.IsNullOrEmpty(fieldName)) return null;
            // The lookup finds public and non-public instance fields alike. A field of the wrong
            // type gives null through the as cast. GetGameObjectControl below also swallows
            // reflection exceptions and returns null.
            var field = typeof(HomeController).GetField(fieldName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return field?.GetValue(_hc) as Toggle;
        }

        private Slider GetSliderControl(string fieldName)
        {
            if (_hc == null || string.IsNullOrEmpty(fieldName)) return null;
            var field = typeof(HomeController).GetField(fieldName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return field?.GetValue(_hc) as Slider;
        }

        private Dropdown GetDropdownControl(string fieldName)
        {
            if (_hc == null || string.IsNullOrEmpty(fieldName)) return null;
            var field = typeof(HomeController).GetField(fieldName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return field?.GetValue(_hc) as Dropdown;
        }

        private GameObject GetGameObjectControl(string fieldName)
        {
            if (_hc == null || string.IsNullOrEmpty(fieldName)) return null;
            try
            {
                var field = typeof(HomeController).GetField(fieldName,
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                return field?.GetValue(_hc) as GameObject;
            }
            catch { return null; }
        }

        private void InvokeToggleOn(GameObject go, bool on)
        {
            if (_hc == null || go == null) return;
            try
            {
                var toggleOnMethod = typeof(HomeController).GetMethod("toggleOn",
                    BindingFlags.Instance | BindingFlags.Public);
                // The game's toggleOn receives the game object and the desired state. If the
                // method cannot be found, nothing happens.
                toggleOnMethod?.Invoke(_hc, new object[] { go, on });
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "Settings", $"toggleOn error: {ex.Message}");
            }
        }

        private void InvokeHomeMethod(string methodName)
        {
            try
            {
                var m = typeof(HomeController).GetMethod(methodName,
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                // A missing method is skipped silently. Invocation passes no arguments, so a
                // method that needs parameters throws and only a log line results.
                m?.Invoke(_hc, null);
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "Settings", $"Native call {methodName} failed: {ex.Message}");
            }
        }

        // --- Language popup (native flow) ---

        private bool CheckLanguagePopup()
        {
            // Resolve the popup GO lazily via reflection
            if (_langPopup == null && _hc != null)
            {
                // The popup object is looked up only while the cached reference is null. Once
                // found, the reference is reused on later calls.
                var field = typeof(HomeController).GetField("language_popup_fullobj",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                _langPopup = field?.GetValue(_hc) as GameObject;
            }

            bool isActive = _langPopup != null && _langPopup.activeInHierarchy;
            // When the popup is not showing, both flags are reset so its next appearance is
            // announced from the start.
            if (!isActive)
            {
                _langPopupAnnounced = false;
                _langPopupDismissPending = false;
                return false;
            }

            // Wait for the native Cancel click to restore the origin language and close
            // the popup. Until then, retain the custom modal's input and announcements.
            if (_langPopupDismissPending) return true;

            // Read popup text from native Text components
            string title = ReadLangPopupText("language_popup_text_obj", "");
            // The button labels are read again on every call, so the latest game text is what gets
            // spoken.
            string okLabel = ReadLangPopupText("language_popup_ok_obj", null);
            string cancelLabel = ReadLangPopupText("language_popup_cancel_obj", null);

            if (!_langPopupAnnounced)
            {
                _langPopupAnnounced = true;
                _langPopupIndex = 0;
                if (!string.IsNullOrEmpty(title)) ScreenReader.SayQueued(title);
                AnnounceLangPopupButton(okLabel, cancelLabel);
            }

            // Input handling
            if (InputHelper.NavUp || InputHelper.NavDown)
            {
                // There are only two buttons, so any vertical move flips the index between 0 and
                // 1.
                _langPopupIndex = 1 - _langPopupIndex;
                AnnounceLangPopupButton(okLabel, cancelLabel);
            }
            else if (InputHelper.Confirm)
            {
                if (_langPopupIndex == 0)
                {
                    // OK: close popup, then change language.
                    if (!CanAcceptNativeInput()) return true;
                    _hc.confirmLangPopup();
                    // After confirming, the controller drops all scanned data and goes inactive
                    // without calling hideSettings or flushing pending sub-panel saves.
                    DeactivateAfterLanguageReload();
                }
                else
                {
                    // Cancel: keep this custom modal open until its retained native components finish
                    // restoring the dropdown and origin language.
                    if (!CanAcceptNativeInput()) return true;
                    _hc.cancelLangPopUp();
                    _langPopupDismissPending = true;
                }
            }
            else if (InputHelper.Cancel)
            {
                // Escape = same as Cancel
                if (!CanAcceptNativeInput()) return true;
                _hc.cancelLangPopUp();
                _langPopupDismissPending = true;
            }

            return true; // suppress other input while popup active
        }

        private string ReadLangPopupText(string fieldName, string fallback)
        {
            try
            {
                var field = typeof(HomeController).GetField(fieldName,
                    BindingFlags.NonPublic | BindingFlags.Instance);
                var txt = field?.GetValue(_hc) as Text;
                if (txt != null && !string.IsNullOrEmpty(txt.text))
                {
                    // Rich-text tags like <b>Warning!</b> would otherwise be spoken aloud
                    return GameTextReader.StripRichText(txt.text);
                }
            }
            catch { }
            return fallback;
        }

        private void DeactivateAfterLanguageReload()
        {
            _state = State.Inactive;
            _allSettings = null;
            _categories = null;
            _categoryLabels = null;
            _currentItems = null;
            _nativeSaveMethods.Clear();
            _openedCategoryPanel = null;
        }

        private bool CanAcceptNativeInput()
        {
            // The result is false only when the waitforclick field holds a positive float. A
            // missing field, a value that is not a float, or an exception all allow input.
            if (_hc == null) return false;

            try
            {
                var field = typeof(HomeController).GetField("waitforclick",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                object value = field != null ? field.GetValue(_hc) : null;
                return !(value is float) || (float)value <= 0f;
            }
            catch
            {
                return true;
            }
        }

        private void AnnounceLangPopupButton(string ok, string cancel)
        {
            string btn = _langPopupIndex == 0 ? ok : cancel;
            if (!string.IsNullOrEmpty(btn)) ScreenReader.SayQueued(btn);
        }

        /// <summary>
        /// This entry point does not check _state, so the caller can have the resolution dialog
        /// handled even while the menu itself is inactive.
        /// </summary>
        public bool HandleNativeDialogs()
        {
            return CheckGraphicsConfirmDialog();
        }

        /// <summary>Accessibly presents and handles the game's resolution confirmation.</summary>
        private bool CheckGraphicsConfirmDialog()
        {
            // The dialog counts as open while canvasyesno is active in the hierarchy. Closing it
            // resets the announce state for the next time.
            if (_hc == null || _hc.canvasyesno == null || !_hc.canvasyesno.activeInHierarchy)
            {
                _graphicsConfirmAnnounced = false;
                _lastGraphicsCountdown = null;
                return false;
            }

            string title = _hc.confirm_setting_headline != null
                ? GameTextReader.StripRichText(_hc.confirm_setting_headline.text)
                : null;
            string countdown = _hc.countdowntext != null
                ? GameTextReader.StripRichText(_hc.countdowntext.text)
                : null;
            var buttons = ReadGraphicsDialogButtons();

            if (!_graphicsConfirmAnnounced)
            {
                _graphicsConfirmAnnounced = true;
                _graphicsConfirmIndex = 0;
                if (!string.IsNullOrEmpty(title)) ScreenReader.SayQueued(title);
                if (!string.IsNullOrEmpty(countdown))
                {
                    _lastGraphicsCountdown = countdown;
                    ScreenReader.SayQueued(countdown);
                }
                AnnounceGraphicsDialogButton(buttons);
            }
            else if (!string.IsNullOrEmpty(countdown) &&
                     !string.Equals(countdown, _lastGraphicsCountdown, StringComparison.Ordinal))
            {
                _lastGraphicsCountdown = countdown;
                ScreenReader.SayQueued(countdown);
            }

            if (InputHelper.NavUp || InputHelper.NavDown || InputHelper.NavLeft || InputHelper.NavRight)
            {
                // Any arrow key flips between index 0, which confirms, and index 1, which cancels.
                // Both Confirm on index 1 and Cancel revert through cancelResChange.
                _graphicsConfirmIndex = 1 - _graphicsConfirmIndex;
                AnnounceGraphicsDialogButton(buttons);
            }
            else if (InputHelper.Confirm)
            {
                if (_graphicsConfirmIndex == 0) _hc.confirmResChange();
                else _hc.cancelResChange();
                _graphicsConfirmAnnounced = false;
                _lastGraphicsCountdown = null;
            }
            else if (InputHelper.Cancel)
            {
                _hc.cancelResChange();
                _graphicsConfirmAnnounced = false;
                _lastGraphicsCountdown = null;
            }

            return true;
        }

        private List<string> ReadGraphicsDialogButtons()
        {
            var labels = new List<string>();
            if (_hc == null || _hc.canvasyesno == null) return labels;

            // Inactive children are included. Labels come from child text, or for image buttons
            // from a tooltip or description. Generic names such as "Button" or anything starting
            // with "btn" are dropped, as are duplicates, and hierarchy order is kept.
            foreach (var selectable in _hc.canvasyesno.GetComponentsInChildren<Selectable>(true))
            {
                string label = GameTextReader.GetTextInChildren(selectable.gameObject);
                if (string.IsNullOrEmpty(label))
                {
                    var imageButton = selectable as Button;
                    if (imageButton != null)
                        label = ImageButtonReader.FindTooltipText(imageButton) ?? ImageButtonReader.Describe(imageButton);
                }
                if (!string.IsNullOrEmpty(label) &&
                    !label.Equals("Button", StringComparison.OrdinalIgnoreCase) &&
                    !label.StartsWith("btn", StringComparison.OrdinalIgnoreCase) &&
                    !labels.Contains(label))
                {
                    labels.Add(label);
                }
            }
            return labels;
        }

        private void AnnounceGraphicsDialogButton(List<string> buttons)
        {
            if (buttons == null || buttons.Count == 0) return;
            // The index is clamped, so with only one readable label both positions speak that
            // label.
            int index = Mathf.Clamp(_graphicsConfirmIndex, 0, buttons.Count - 1);
            ScreenReader.SayQueued(buttons[index]);
        }

        // --- Save ---

        private void SaveThroughGame()
        {
            try
            {
                // Sub-panel saves run before the general tryToSaveSettings call.
                SaveNativeSubPanels();
                InvokeHomeMethod("tryToSaveSettings");
                DebugLogger.Log(LogCategory.Handler, "Settings", "Saved through HomeController");
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "Settings", $"Save error: {ex.Message}");
            }
        }

        private void SaveNativeSubPanels()
        {
            foreach (string methodName in _nativeSaveMethods)
                SavePanelThroughGame(methodName);

            // The set is cleared after the loop, so each registered save runs once per flush.
            _nativeSaveMethods.Clear();
        }

        private void SavePanelThroughGame(string methodName)
        {
            try
            {
                // Only saveCloseControlsPanel maps to the controls panel, and every other method
                // name is treated as a customs panel save.
                string panelField = methodName == "saveCloseControlsPanel" ? "controlspanel" : "customspanel";
                GameObject panel = GetGameObjectControl(panelField);
                if (panel == null) return;

                var currentPopupField = typeof(HomeController).GetField("currentpopup", BindingFlags.NonPublic | BindingFlags.Instance);
                // The game's currentpopup is pointed at the panel before the active check, so it
                // is set even when the save itself is then skipped.
                currentPopupField?.SetValue(_hc, panel);
                if (!panel.activeInHierarchy) return;

                InvokeHomeMethod(methodName);
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "Settings", $"Native save {methodName} failed: {ex.Message}");
            }
        }
    }
}
