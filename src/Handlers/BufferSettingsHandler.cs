/*
 * Lets a screen-reader user navigate the buffer settings panel with up/down across three items: a
 * slider, an apply button and a cancel button. HandleInput is called repeatedly while the panel is
 * shown. On its first call after the panel opens it finds the two buttons by the method their
 * persistent click events invoke, caches their spoken labels and speaks the slider. IsOpen clears
 * that cached state once the panel is inactive, so the next opening is announced again. The
 * closing flag makes IsOpen report closed as soon as apply or close is requested, before the panel
 * actually deactivates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    public sealed class BufferSettingsHandler
    {
        private const int SliderItem = 0;
        private const int ApplyItem = 1;
        private const int CancelItem = 2;
        /// <summary>
        /// The item indices are positions in the up/down cycle, and ItemCount is the modulus used
        /// for wrapping, so adding an item means raising it.
        /// </summary>
        private const int ItemCount = 3;

        private HomeController _hc;
        private GameObject _panel;
        private int _currentItem;
        /// <summary>
        /// Set by the first HandleInput after the panel opens and cleared by IsOpen or Reset, so
        /// the opening announcement happens once per opening.
        /// </summary>
        private bool _announced;
        private bool _closing;
        private Button _applyButton;
        private Button _cancelButton;
        private string _applyLabel;
        private string _cancelLabel;

        public void Initialize(HomeController hc)
        {
            _hc = hc;
            _panel = hc != null ? hc.bufferpanel : null;
        }

        public bool IsOpen
        {
            get
            {
                // activeInHierarchy also treats the panel as closed when a parent object is
                // inactive.
                bool open = _panel != null && _panel.activeInHierarchy;
                if (!open)
                {
                    _announced = false;
                    _closing = false;
                    _applyButton = null;
                    _cancelButton = null;
                    _applyLabel = null;
                    _cancelLabel = null;
                }
                return open && !_closing;
            }
        }

        public void Reset()
        {
            _panel = null;
            _announced = false;
            _closing = false;
            _applyButton = null;
            _cancelButton = null;
            _applyLabel = null;
            _cancelLabel = null;
            _currentItem = SliderItem;
        }

        public void HandleInput()
        {
            if (_hc == null) return;
            // Reset clears _panel, so the panel is read again from the controller here.
            if (_panel == null) _panel = _hc.bufferpanel;
            if (_panel == null) return;

            if (!_announced)
            {
                _announced = true;
                _currentItem = SliderItem;
                ResolveButtons();
                AnnounceCurrent();
            }

            // Each call takes only one action, in this order of priority; NavDown wins if several
            // inputs are true at once.
            if (InputHelper.NavDown)
            {
                // From CancelItem: (2 + 1) % 3 = 0, which wraps to the slider.
                _currentItem = (_currentItem + 1) % ItemCount;
                AnnounceCurrent();
            }
            else if (InputHelper.NavUp)
            {
                // From the slider: (0 - 1 + 3) % 3 = 2, which is cancel. Adding ItemCount keeps
                // the left operand non-negative, because C# % keeps the sign of the dividend.
                _currentItem = (_currentItem - 1 + ItemCount) % ItemCount;
                AnnounceCurrent();
            }
            else if (_currentItem == SliderItem && (InputHelper.NavLeft || InputHelper.NavRight))
            {
                // If Left and Right are both down, Right wins and the value goes up.
                AdjustSlider(InputHelper.NavRight ? 1f : -1f);
                AnnounceCurrent();
            }
            else if (InputHelper.Confirm)
            {
                if (_currentItem == SliderItem)
                {
                    AnnounceCurrent();
                }
                else if (_currentItem == ApplyItem)
                {
                    _hc.applyBufferValues();
                    // Set right after the game call so IsOpen reports closed at once, even while
                    // the panel is still active.
                    _closing = true;
                }
                else
                {
                    _hc.closeBufferPanel();
                    _closing = true;
                }
            }
            else if (InputHelper.Cancel)
            {
                _hc.closeBufferPanel();
                _closing = true;
            }
        }

        private void ResolveButtons()
        {
            _applyButton = null;
            _cancelButton = null;
            _applyLabel = null;
            _cancelLabel = null;
            if (_panel == null) return;

            // Passing true includes inactive buttons. If several buttons call the same method, the
            // last one found is kept.
            foreach (var button in _panel.GetComponentsInChildren<Button>(true))
            {
                if (button == null)
                {
                    continue;
                }

                string method = GetMethod(button);
                if (method == "applyBufferValues") _applyButton = button;
                else if (method == "closeBufferPanel") _cancelButton = button;
            }

            _applyLabel = ReadButtonLabel(_applyButton, "sfb_save");
            _cancelLabel = ReadButtonLabel(_cancelButton, "sfb_cancel");
        }

        private string ReadButtonLabel(Button button, string fallbackKey)
        {
            // The label falls back from child text, to the button's tooltip, to the settings text
            // for the key. A missing button goes straight to the key.
            string label = button != null ? GameTextReader.GetTextInChildren(button.gameObject) : null;
            if (string.IsNullOrEmpty(label) && button != null)
                label = ImageButtonReader.FindTooltipText(button);
            if (string.IsNullOrEmpty(label))
                label = SettingsScanner.GetSettingsText(_hc, fallbackKey);
            return label;
        }

        private static string GetMethod(Button button)
        {
            if (button == null) return null;
            // Only persistent listeners are counted, the ones stored with the button, not
            // listeners added at runtime.
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                string method = button.onClick.GetPersistentMethodName(i);
                if (method == "applyBufferValues" || method == "closeBufferPanel") return method;
            }
            return null;
        }

        private void AdjustSlider(float direction)
        {
            Slider slider = _hc.set_sld_buffer;
            if (slider == null) return;
            // For a non-whole slider with range 0 to 1, the step is 1/16 = 0.0625, so sixteen
            // presses cover the full range.
            float step = slider.wholeNumbers ? 1f : (slider.maxValue - slider.minValue) / 16f;
            slider.value = Mathf.Clamp(slider.value + direction * step, slider.minValue, slider.maxValue);
        }

        private void AnnounceCurrent()
        {
            if (_currentItem == SliderItem)
            {
                Slider slider = _hc.set_sld_buffer;
                if (slider == null) return;
                // The raw value is scaled and offset before it is spoken. For example, 0.5 gives
                // RoundToInt(32) + 192 = 224.
                string value = (Mathf.RoundToInt(slider.value * 64f) + 192).ToString();
                string label = _hc.label_buffer != null ? GameTextReader.GetRenderedText(_hc.label_buffer.gameObject) : null;
                // When the rendered label already contains the number, only the label is spoken,
                // so the number is not repeated.
                if (string.IsNullOrEmpty(label))
                    ScreenReader.SayQueued(value);
                else if (label.IndexOf(value, StringComparison.Ordinal) >= 0)
                    ScreenReader.SayQueued(label);
                else
                    ScreenReader.SayQueued(label + ": " + value);
                return;
            }

            // A button that was not found has a null or empty label and nothing is spoken.
            string announcement = _currentItem == ApplyItem ? _applyLabel : _cancelLabel;
            if (!string.IsNullOrEmpty(announcement)) ScreenReader.SayQueued(announcement);
        }
    }
}
