using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Keyboard-only, screen-reader friendly navigation for the Keyboard Bindings panel.
    ///
    /// Each action key is announced by name with its selection state.
    /// Left/right/up/down move through the on-screen grid of keys and on to
    /// Save and Cancel. Enter toggles capture on the focused key or triggers
    /// Save/Cancel. Escape cancels the panel.
    /// </summary>
    public sealed class KeyboardBindingHandler
    {
        private HomeController _hc;
        private GameObject _panel;
        private int _index;
        private bool _announced;
        private bool _closing;
        private Button _saveButton;
        private Button _cancelButton;
        private string _saveLabel;
        private string _cancelLabel;

        // Action indices in on-screen order: higher rows first, then left to
        // right. Derived from the buttons' world positions rather than
        // hardcoded indices.
        private int[] _gridOrder;

        /// <summary>Resolves the panel from the live HomeController.</summary>
        public void Initialize(HomeController hc)
        {
            _hc = hc;
            _panel = hc != null ? hc.controlspanel_keyboard : null;
        }

        /// <summary>
        /// True while the panel is on screen and not closing. Resets the
        /// one-shot announce and closing flags once it goes away, so reopening
        /// the panel gets a fresh announcement.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                bool open = _panel != null && _panel.activeInHierarchy;
                if (!open)
                {
                    _announced = false;
                    _closing = false;
                    _saveButton = null;
                    _cancelButton = null;
                    _saveLabel = null;
                    _cancelLabel = null;
                    _gridOrder = null;
                }
                // Flags are cleared on the closed read, so the first getter call after the panel
                // hides re-arms the next opening; a caller that never polls while closed keeps the
                // old flags.
                return open && !_closing;
            }
        }

        /// <summary>Clears all state when the controller leaves the scene.</summary>
        public void Reset()
        {
            _panel = null;
            _index = 0;
            _announced = false;
            _closing = false;
            _saveButton = null;
            _cancelButton = null;
            _saveLabel = null;
            _cancelLabel = null;
            _gridOrder = null;
        }

        /// <summary>
        /// Called while the panel is open. Arrows move between entries; Enter
        /// toggles the focused key or triggers Save/Cancel; Escape cancels.
        /// </summary>
        public void HandleInput()
        {
            if (_hc == null) return;
            // The panel may not exist yet when Initialize runs, so it is looked up again here on
            // every call until found.
            if (_panel == null) _panel = _hc.controlspanel_keyboard;
            if (_panel == null) return;

            // Buttons, captions and grid order are resolved once per opening, since the panel's
            // contents are only built by the time it is first shown.
            if (!_announced)
            {
                _announced = true;
                ResolveActionButtons();
                BuildGridOrder();
                _index = FirstAvailableIndex();
                AnnounceCurrent();
            }

            // Right and Down both step forward through the single grid order, so Right off the end
            // of a row wraps to the start of the next row.
            if (InputHelper.NavDown || InputHelper.NavRight)
            {
                Move(1);
            }
            else if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                Move(-1);
            }
            else if (InputHelper.Confirm)
            {
                int actionCount = KeyCount;
                // Indices below KeyCount are keys, KeyCount is Save and KeyCount + 1 is Cancel;
                // Enter on a disabled key does nothing and says nothing.
                if (_index < actionCount)
                {
                    SettingsKeyboardButtonSelector selector = _hc.keyboard_buttons[_index];
                    if (selector != null && selector.GetComponent<Button>() != null
                        && selector.GetComponent<Button>().interactable)
                    {
                        selector.toggleButton();
                        AnnounceCurrent();
                    }
                }
                else if (_index == actionCount)
                {
                    _hc.saveKeyboardBindings();
                    // Setting _closing makes IsOpen report false at once, so no more input is
                    // handled while the panel animates away.
                    _closing = true;
                }
                else
                {
                    _hc.cancelKeyboardBindings();
                    _closing = true;
                }
            }
            else if (InputHelper.Cancel)
            {
                _hc.cancelKeyboardBindings();
                _closing = true;
            }
        }

        /// <summary>
        /// Number of action buttons on the panel (from the game's own
        /// <c>keyboard_buttons</c> array), as opposed to <see cref="ItemCount"/>,
        /// which adds the Save and Cancel entries at the end of the list.
        /// </summary>
        private int KeyCount
        {
            get { return _hc != null && _hc.keyboard_buttons != null ? _hc.keyboard_buttons.Length : 0; }
        }

        /// <summary>
        /// Total navigable entries: one per action button, plus Save and Cancel
        /// (indices KeyCount and KeyCount + 1).
        /// </summary>
        private int ItemCount
        {
            get { return KeyCount + 2; }
        }

        /// <summary>
        /// Returns the first available action key in grid order, otherwise Save.
        /// </summary>
        private int FirstAvailableIndex()
        {
            for (int i = 0; i < (_gridOrder != null ? _gridOrder.Length : KeyCount); i++)
            {
                int candidate = _gridOrder != null ? _gridOrder[i] : i;
                if (IsKeyAvailable(candidate)) return candidate;
            }
            return KeyCount;
        }

        /// <summary>
        /// True when the action at <paramref name="index"/> can be bound:
        /// its selector is active in the hierarchy and its button is
        /// interactable.
        /// </summary>
        private bool IsKeyAvailable(int index)
        {
            if (_hc == null || _hc.keyboard_buttons == null
                || index < 0 || index >= KeyCount) return false;

            SettingsKeyboardButtonSelector sel = _hc.keyboard_buttons[index];
            Button button = sel != null ? sel.GetComponent<Button>() : null;

            return sel != null && sel.gameObject.activeInHierarchy
                && button != null && button.interactable;
        }

        /// <summary>
        /// Moves one step along the on-screen grid order, skipping unavailable
        /// keys. Moving past the last key reaches Save; moving before the first
        /// key reaches Cancel.
        /// </summary>
        private void Move(int direction)
        {
            int actionCount = KeyCount;
            // With no keys there is no grid to walk, and Save and Cancel stay unreachable by
            // arrows.
            if (actionCount == 0) return;

            if (_index == actionCount)
            {
                // From Save: forward goes to Cancel, back to the last available key.
                _index = direction > 0 ? actionCount + 1 : LastAvailableIndex();
                AnnounceCurrent();
                return;
            }
            if (_index == actionCount + 1)
            {
                _index = direction > 0 ? FirstAvailableIndex() : actionCount;
                AnnounceCurrent();
                return;
            }

            // A grid that failed to build sends focus straight to Save (forward) or Cancel (back).
            if (_gridOrder == null || _gridOrder.Length == 0)
            {
                _index = direction > 0 ? actionCount : actionCount + 1;
                AnnounceCurrent();
                return;
            }

            // Focus can sit on a key missing from the grid, such as Save after FirstAvailableIndex
            // found no usable key; restarting from either end keeps movement possible.
            int pos = Array.IndexOf(_gridOrder, _index);
            if (pos < 0)
            {
                _index = direction > 0 ? FirstAvailableIndex() : LastAvailableIndex();
                AnnounceCurrent();
                return;
            }

            // Skip past keys that can't be bound.
            for (int step = 1; step <= _gridOrder.Length; step++)
            {
                int next = pos + direction * step;
                if (next < 0)
                {
                    _index = actionCount + 1; // Cancel: Up off the top row
                    AnnounceCurrent();
                    return;
                }
                if (next >= _gridOrder.Length)
                {
                    _index = actionCount; // Save: Down off the bottom row
                    AnnounceCurrent();
                    return;
                }
                int candidate = _gridOrder[next];
                if (IsKeyAvailable(candidate))
                {
                    _index = candidate;
                    AnnounceCurrent();
                    return;
                }
            }
        }

        /// <summary>
        /// Index of the last available key in grid order, or Save when none is.
        /// Mirror of <see cref="FirstAvailableIndex"/>.
        /// </summary>
        private int LastAvailableIndex()
        {
            // Without a grid this walks raw array order instead, so the result is still a valid
            // key index or Save.
            for (int i = _gridOrder != null ? _gridOrder.Length - 1 : KeyCount - 1; i >= 0; i--)
            {
                int candidate = _gridOrder != null ? _gridOrder[i] : i;
                if (IsKeyAvailable(candidate)) return candidate;
            }
            return KeyCount;
        }

        /// <summary>
        /// Builds the 2D layout order of the capture buttons: missing buttons
        /// are skipped, rows are ordered top to bottom by screen Y (positions
        /// within 30 units count as the same row), and ties break
        /// left-to-right by screen X.
        /// </summary>
        private void BuildGridOrder()
        {
            if (_hc == null || _hc.keyboard_buttons == null)
            {
                _gridOrder = new int[0];
                return;
            }

            List<int> indices = new List<int>();
            for (int i = 0; i < KeyCount; i++)
            {
                if (_hc.keyboard_buttons[i] != null) indices.Add(i);
            }

            // Rows are compared with a 30 unit tolerance, which is not transitive: buttons at Y 0,
            // 25 and 50 chain 0~25 and 25~50 yet split 0 and 50, so uneven rows can sort
            // inconsistently.
            indices.Sort((a, b) =>
            {
                Vector3 pa = _hc.keyboard_buttons[a].transform.position;
                Vector3 pb = _hc.keyboard_buttons[b].transform.position;
                float dy = Mathf.Abs(pa.y - pb.y);
                // Unity world Y grows upward, so the larger Y sorts first; for example Y 400 comes
                // before Y 300.
                if (dy > 30f) return pb.y.CompareTo(pa.y); // higher on screen == earlier
                return pa.x.CompareTo(pb.x);
            });

            _gridOrder = indices.ToArray();
        }

        /// <summary>
        /// Locates the Save and Cancel buttons by the game's own persistent
        /// listeners: "saveKeyboardBindings" and "cancelKeyboardBindings",
        /// respectively.
        /// </summary>
        private void ResolveActionButtons()
        {
            _saveButton = null;
            _cancelButton = null;
            _saveLabel = null;
            _cancelLabel = null;

            // The true argument includes inactive children, so the buttons are found even while
            // still hidden.
            Button[] buttons = _panel.GetComponentsInChildren<Button>(true);
            foreach (Button button in buttons)
            {
                if (button == null) continue;
                // A button wired to both methods ends up as whichever matches last, and a later
                // button overrides an earlier one.
                for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
                {
                    string method = button.onClick.GetPersistentMethodName(i);
                    if (method == "saveKeyboardBindings")
                    {
                        _saveButton = button;
                        _saveLabel = ReadActionLabel(button, "sfb_save");
                    }
                    else if (method == "cancelKeyboardBindings")
                    {
                        _cancelButton = button;
                        _cancelLabel = ReadActionLabel(button, "sfb_cancel");
                    }
                }
            }
        }

        /// <summary>
        /// Reads the caption for Save/Cancel: the button's child text first,
        /// then its tooltip text, then the game's settings text for
        /// <paramref name="gameKey"/>. Logs when none is found.
        /// </summary>
        private string ReadActionLabel(Button button, string gameKey)
        {
            // Captions may be null when every source is empty, in which case Save or Cancel is
            // focused silently.
            string text = button != null ? GameTextReader.GetTextInChildren(button.gameObject) : null;
            if (string.IsNullOrEmpty(text) && button != null)
            {
                text = ImageButtonReader.FindTooltipText(button);
            }
            if (string.IsNullOrEmpty(text))
            {
                text = SettingsScanner.GetSettingsText(_hc, gameKey);
            }
            if (string.IsNullOrEmpty(text))
            {
                DebugLogger.Log(LogCategory.Handler, "KeyboardBindings", "No readable caption for " + gameKey);
            }
            return text;
        }

        /// <summary>
        /// Announces the focused entry: an action key with its on/off state,
        /// or the Save/Cancel caption.
        /// </summary>
        private void AnnounceCurrent()
        {
            int actionCount = KeyCount;
            if (_index < actionCount)
            {
                SettingsKeyboardButtonSelector sel = _hc.keyboard_buttons[_index];
                string name = sel != null ? GameTextReader.GetChildText(sel.gameObject, 0) : null;
                // The on/off words come from the game's own settings text so they follow the
                // current language.
                string state = sel != null && sel.selected
                    ? SettingsScanner.GetSettingsText(_hc, "settings_toggle_on")
                    : SettingsScanner.GetSettingsText(_hc, "settings_toggle_off");
                // A key with no readable name is skipped silently rather than announcing only its
                // state.
                if (!string.IsNullOrEmpty(name))
                {
                    ScreenReader.SayQueued(name + ": " + state);
                }
            }
            else
            {
                string text = (_index == actionCount) ? _saveLabel : _cancelLabel;
                if (!string.IsNullOrEmpty(text))
                {
                    ScreenReader.SayQueued(text);
                }
            }
        }
    }
}
