/*
 * Lets a screen-reader user navigate the latency calibration panel: six items (a slider, two
 * scroll-mode radio options, reset, confirm and cancel) cycled with up/down. Initialize looks up
 * private fields of the home and latency controllers by reflection. HandleInput lazily finds the
 * LatencyController on the panel's parent, announces the panel once, then sends one input per call
 * to navigation, slider adjustment, activation or cancel. After the input it compares avg_latency
 * with the last spoken value, so changes from other sources are reported. Confirm and cancel set a
 * closing flag, and IsOpen clears the per-opening state once that close has taken effect.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    public class CalibrationHandler
    {
        private bool _announced;
        private bool _closing;
        private LatencyController _lc;
        private HomeController _hc;

        // Panel tracking
        private GameObject _latencyPanel;
        /// <summary>
        /// Each field is looked up once and is null if the game type lacks it. Every use goes
        /// through ?., so a missing field disables only that feature.
        /// </summary>
        private FieldInfo _latencyPanelField;
        private FieldInfo _scrollRadioField;
        private FieldInfo _btnHoveringField;

        // Navigation: 0=slider, 1=scrollmode0, 2=scrollmode1, 3=reset, 4=confirm, 5=cancel
        private int _currentItem = 0;
        /// <summary>
        /// int.MinValue works as a "nothing spoken yet" marker that any real latency differs from.
        /// </summary>
        private int _lastAnnouncedLatency = int.MinValue;

        private const int ItemSlider = 0;
        private const int ItemScrollMode0 = 1;
        private const int ItemScrollMode1 = 2;
        private const int ItemReset = 3;
        private const int ItemConfirm = 4;
        private const int ItemCancel = 5;
        private const int ItemCount = 6;
        /// <summary>
        /// One press moves the slider by one raw unit, before the controller converts it to
        /// avg_latency.
        /// </summary>
        private const float SliderStep = 1f;

        public bool IsOpen
        {
            get
            {
                // activeSelf looks only at the panel object itself and ignores inactive parents.
                bool open = _latencyPanel != null && _latencyPanel.activeSelf;
                // State is cleared only when this handler requested the close and the panel has
                // since become inactive.
                if (_closing && !open)
                {
                    _closing = false;
                    _announced = false;
                    _lc = null;
                    _lastAnnouncedLatency = int.MinValue;
                }
                return open && !_closing;
            }
        }

        public void Initialize(HomeController hc)
        {
            _hc = hc;
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            _latencyPanelField = typeof(HomeController).GetField("latencypanel", flags);
            // This may still be null if the controller has not assigned the panel yet; HandleInput
            // reads it again until it is found.
            _latencyPanel = _latencyPanelField?.GetValue(hc) as GameObject;
            _scrollRadioField = typeof(LatencyController).GetField(
                "scrolling_mode_radio_buttons", flags);
            _btnHoveringField = typeof(LatencyController).GetField("btnhovering", flags);
        }

        public void HandleInput()
        {
            if (_hc == null) return;

            if (_latencyPanel == null)
                _latencyPanel = _latencyPanelField?.GetValue(_hc) as GameObject;

            if (_lc == null && _latencyPanel != null)
            {
                var parent = _latencyPanel.transform.parent;
                // Until a LatencyController is found on the panel's parent, HandleInput returns
                // without acting.
                _lc = parent?.GetComponent<LatencyController>();
            }

            if (_lc == null) return;

            if (!_announced)
            {
                _announced = true;
                _currentItem = ItemSlider;
                // Recorded before announcing so that the change check below does not speak the
                // same value again on this call.
                _lastAnnouncedLatency = _lc.avg_latency;
                AnnouncePanel();
            }

            if (InputHelper.NavDown)
            {
                Navigate(1);
            }
            else if (InputHelper.NavUp)
            {
                Navigate(-1);
            }
            else if (_currentItem == ItemSlider && (InputHelper.NavLeft || InputHelper.NavRight))
            {
                AdjustSlider(InputHelper.NavRight ? SliderStep : -SliderStep);
            }
            else if (InputHelper.Confirm)
            {
                ActivateCurrentItem();
            }
            else if (InputHelper.Cancel)
            {
                _lc.clickCancel();
                _closing = true;
            }

            // External update guard
            if (_lc != null && _lc.avg_latency != _lastAnnouncedLatency)
            {
                // The value is updated even when speech is suppressed, so a change already spoken
                // by AdjustSlider is not spoken again on the next call.
                _lastAnnouncedLatency = _lc.avg_latency;
                // Left/Right already speaks the new value in AdjustSlider and reset in its own
                // announcement, so this only reports changes made by other means, such as
                // measurements.
                if (!InputHelper.NavLeft && !InputHelper.NavRight)
                    ScreenReader.SayQueued(
                        $"{_lc.avg_latency} ms");
            }
        }

        public void Reset()
        {
            _announced = false;
            _closing = false;
            _lc = null;
            _lastAnnouncedLatency = int.MinValue;
        }

        private void Navigate(int direction)
        {
            // The value wraps at both ends: -1 from the slider goes to cancel (5), and +1 from
            // cancel goes back to the slider (0).
            _currentItem += direction;
            if (_currentItem < 0) _currentItem = ItemCount - 1;
            if (_currentItem >= ItemCount) _currentItem = 0;
            AnnounceCurrentItem();
        }

        private void AdjustSlider(float delta)
        {
            if (_lc == null) return;
            var slider = _lc.slider_latency;
            if (slider == null) return;

            slider.value = Mathf.Clamp(slider.value + delta,
                slider.minValue, slider.maxValue);
            // The controller recomputes avg_latency from the new slider value here, so the spoken
            // number reflects the clamped position.
            _lc.adjustSlider();
            ScreenReader.SayQueued(
                $"{_lc.avg_latency} ms");
        }

        private void ActivateCurrentItem()
        {
            if (_lc == null) return;
            switch (_currentItem)
            {
                case ItemSlider:
                    ScreenReader.SayQueued(
                        $"{_lc.avg_latency} ms");
                    break;
                case ItemScrollMode0:
                    SetScrollMode(0);
                    break;
                case ItemScrollMode1:
                    SetScrollMode(1);
                    break;
                case ItemReset:
                    _lc.clickReset();
                    ScreenReader.SayQueued(
                        ReadButtonText("btn_reset") + ". " + _lc.avg_latency + " ms");
                    // Recorded so the change check in HandleInput does not repeat the latency just
                    // spoken with the reset label.
                    _lastAnnouncedLatency = _lc.avg_latency;
                    break;
                case ItemConfirm:
                    _lc.clickConfirm();
                    _closing = true;
                    break;
                case ItemCancel:
                    _lc.clickCancel();
                    _closing = true;
                    break;
            }
        }

        private void SetScrollMode(int mode)
        {
            var radio = _scrollRadioField?.GetValue(_lc) as RadioButtonGroup;
            if (radio == null) return;
            radio.checkButton(mode);
            AnnounceScrollMode(mode, radio);
        }

        private void AnnouncePanel()
        {
            string panelLabel = ReadAllPanelText();
            string latencyStr = _lc.avg_latency + " ms";
            ScreenReader.SayQueued(
                panelLabel + ". " + latencyStr);
            ScreenReader.SayQueued(Loc.Get("calibration_help"));
        }

        private void AnnounceCurrentItem()
        {
            switch (_currentItem)
            {
                case ItemSlider:
                    string sliderLabel = ReadSliderLabel();
                    ScreenReader.SayQueued(
                        sliderLabel + ": " + _lc.avg_latency + " ms");
                    break;
                case ItemScrollMode0:
                case ItemScrollMode1:
                    var radio = _scrollRadioField?.GetValue(_lc) as RadioButtonGroup;
                    AnnounceScrollMode(_currentItem - ItemScrollMode0, radio);
                    break;
                case ItemReset:
                    ScreenReader.SayQueued(ReadButtonText("btn_reset"));
                    break;
                case ItemConfirm:
                    ScreenReader.SayQueued(ReadButtonText("btn_confirm"));
                    break;
                case ItemCancel:
                    ScreenReader.SayQueued(ReadButtonText("btn_cancel"));
                    break;
            }
        }

        private void AnnounceScrollMode(int mode, RadioButtonGroup radio)
        {
            if (radio == null) return;
            string label = ReadScrollModeLabel(mode, radio);
            // The spoken state compares the group's current_value with the option index, so
            // focusing an option reports whether it is chosen.
            string state = (radio.current_value == mode ? Loc.Get("radio_selected") : Loc.Get("radio_unselected"));
            ScreenReader.SayQueued(label + ", " + state);
        }

        // --- HELPERS ---

        private string ReadAllPanelText()
        {
            // Text inside the readout, the button caption, buttons, sliders and radio groups is
            // skipped, leaving only the descriptive panel text. Texts of one character are
            // dropped, and with none left the generic latency label is used.
            if (_latencyPanel == null) return Loc.Get("settings_latency");
            var texts = _latencyPanel.GetComponentsInChildren<Text>(true);
            var parts = new System.Collections.Generic.List<string>();
            foreach (var t in texts)
            {
                if (t.gameObject == _lc?.avg_latency_text?.gameObject) continue;
                if (t.gameObject == _lc?.btn_text?.gameObject) continue;
                if (t.GetComponentInParent<Button>() != null) continue;
                if (t.GetComponentInParent<Slider>() != null) continue;
                if (t.GetComponentInParent<RadioButtonGroup>() != null) continue;
                string text = GameTextReader.GetText(t.gameObject);
                if (!string.IsNullOrEmpty(text) && text.Length > 1)
                    parts.Add(text);
            }
            return parts.Count > 0 ? string.Join(". ", parts) : Loc.Get("settings_latency");
        }

        private string ReadSliderLabel()
        {
            if (_lc.slider_latency != null)
            {
                var parent = _lc.slider_latency.transform.parent;
                if (parent != null)
                {
                    var texts = parent.GetComponentsInChildren<Text>(true);
                    foreach (var t in texts)
                    {
                        string text = GameTextReader.GetText(t.gameObject);
                        // The first text under the slider's parent that is not the readout is
                        // used. Any text containing "ms" is skipped, including labels that merely
                        // contain those letters.
                        if (!string.IsNullOrEmpty(text) && !text.Contains("ms") &&
                            t.gameObject != _lc.avg_latency_text?.gameObject)
                            return text;
                    }
                }
            }
            return Loc.Get("settings_latency");
        }

        private string ReadButtonText(string childHint)
        {
            if (_latencyPanel == null) return childHint;
            // The search covers the panel's parent, where the buttons sit, or the panel itself if
            // it has no parent.
            var parent = _latencyPanel.transform.parent ?? _latencyPanel.transform;
            var btns = parent.GetComponentsInChildren<Button>(true);
            foreach (var btn in btns)
            {
                string name = btn.gameObject.name.ToLowerInvariant();
                // For example, "btn_reset" becomes "reset" and matches any button whose
                // lower-cased object name contains it.
                if (name.Contains(childHint.Replace("btn_", "")))
                {
                    string txt = GameTextReader.GetTextInChildren(btn.gameObject);
                    if (!string.IsNullOrEmpty(txt)) return txt;
                }
            }
            // Fallback: confirm = 2nd to last, cancel = last
            if (childHint == "btn_confirm" && btns.Length >= 2)
                return ReadButtonFallback(btns[btns.Length - 2]);
            if (childHint == "btn_cancel" && btns.Length >= 1)
                return ReadButtonFallback(btns[btns.Length - 1]);
            // Reset has no positional fallback, so with no name match the hint string itself is
            // returned.
            return childHint;
        }

        private string ReadButtonFallback(Button btn)
        {
            string txt = btn != null ? GameTextReader.GetTextInChildren(btn.gameObject) : null;
            if (!string.IsNullOrEmpty(txt)) return txt;
            // A button with no text gives an empty string, so the caller speaks nothing useful
            // rather than the hint.
            return "";
        }

        private string ReadScrollModeLabel(int index, RadioButtonGroup radio)
        {
            // An index beyond the buttons array gets a generic scroll-mode label with its number
            // appended.
            if (radio == null || radio.buttons == null || index >= radio.buttons.Length)
                return Loc.Get("calibration_scroll_mode") + " " + index;

            var go = radio.buttons[index];
            // A null entry in the array is spoken as just its index.
            if (go == null) return index.ToString();

            // Mode option row: direct children are [0]=circle button, [1]=label text
            // Search from go.transform.parent (Mode[x] row) to find the text sibling
            var optionParent = go.transform.parent;
            if (optionParent != null)
            {
                string label = GameTextReader.GetTextInChildren(optionParent.gameObject);
                if (!string.IsNullOrEmpty(label))
                    return label;
            }
            return Loc.Get("calibration_scroll_mode") + " " + index;
        }
    }
}
