/*
 * Keeps a keyboard cursor over the interactive UI controls under a panel and turns them into
 * spoken text. Refresh fills a list sorted top to bottom, then left to right, and places the
 * cursor on the first entry. Navigate, GetCurrent, ActivateCurrent and AdjustCurrent all work on
 * that cursor, and GetCurrentAnnouncement builds a label and value string from nearby Text
 * objects. While an InputField is focused, a snapshot of its text and caret is kept. Each
 * AnnounceEditingInputChange call compares the field against that snapshot to speak what the key
 * press did, then stores a new snapshot. The dirty flag is only set by MarkDirty and Reset and
 * cleared by Refresh, so callers decide when to rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility
{
    public class UINavigator
    {
        /// <summary>
        /// Controls in visual order; _currentIndex indexes into it, with -1 meaning no current
        /// control.
        /// </summary>
        private readonly List<Selectable> _items = new List<Selectable>();
        private int _currentIndex = -1;
        /// <summary>
        /// Starts true so a new or reset navigator reports that Refresh is needed.
        /// </summary>
        private bool _dirty = true;
        /// <summary>
        /// Passed to Loc.GameOrLocal and GetToggleState to read the game's own wording; when null,
        /// settings buttons fall back to Loc.Get.
        /// </summary>
        private object _gameOwner;
        /// <summary>
        /// Snapshot of the field being edited; the next keystroke is diffed against the stored text
        /// and caret.
        /// </summary>
        private InputField _editingInput;
        private string _lastInputText;
        private int _lastInputCaret;

        public void SetGameOwner(object owner) { _gameOwner = owner; }

        public void Refresh(GameObject panel)
        {
            _items.Clear();
            _currentIndex = -1;

            // A null panel leaves an empty list and index -1, and the dirty flag is not cleared.
            if (panel == null) return;

            // Includes inactive children, which are then dropped one by one by the
            // activeInHierarchy and interactable checks.
            var selectables = panel.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable sel = selectables[i];

                if (!sel.interactable || !sel.gameObject.activeInHierarchy)
                    continue;

                if (IsDropdownItem(sel))
                    continue;

                _items.Add(sel);
            }

            // Sort by visual position (top to bottom, left to right)
            _items.Sort(delegate(Selectable a, Selectable b)
            {
                float aY = a.transform.position.y;
                float bY = b.transform.position.y;

                // Sorts by world y, descending. For example, a at y=200 and b at y=100 gives -1,
                // so a comes first. Only exactly equal y values fall through to the x comparison.
                int yCompare = bY.CompareTo(aY);
                if (yCompare != 0) return yCompare;

                return a.transform.position.x.CompareTo(b.transform.position.x);
            });

            _dirty = false;

            if (_items.Count > 0)
                _currentIndex = 0;
        }

        public int Count { get { return _items.Count; } }
        public int CurrentIndex { get { return _currentIndex; } }
        public void MarkDirty() { _dirty = true; }
        public bool IsDirty { get { return _dirty; } }

        public Selectable GetCurrent()
        {
            if (_currentIndex < 0 || _currentIndex >= _items.Count) return null;
            return _items[_currentIndex];
        }

        public bool Navigate(int direction)
        {
            if (_items.Count == 0) return false;

            // Wraps at both ends without modulo. For example, with 3 items, index 2 plus 1 becomes
            // 0, and index -1 minus 1 becomes 2. Any overshoot also lands on 0 or the last item.
            int newIndex = _currentIndex + direction;
            if (newIndex < 0) newIndex = _items.Count - 1;
            else if (newIndex >= _items.Count) newIndex = 0; // Wrap to top

            // A direction of 0 with several items reports no move. A single item still returns
            // true, so the caller can announce it again.
            if (newIndex == _currentIndex && _items.Count > 1) return false;

            _currentIndex = newIndex;
            return true;
        }

        public string GetCurrentAnnouncement()
        {
            Selectable sel = GetCurrent();
            if (sel == null) return null;

            // Settings keyboard button (label plus on/off state)
            var setSel = sel.GetComponent<SettingsKeyboardButtonSelector>();
            if (setSel != null)
            {
                // The label is the text of the button's first child, paired with its on/off state
                // from GetValue.
                string label = GameTextReader.GetChildText(sel.gameObject, 0);
                string value = GetValue(sel);
                if (!string.IsNullOrEmpty(label) && !string.IsNullOrEmpty(value))
                    return label + ": " + value;
                return !string.IsNullOrEmpty(label) ? label : value;
            }

            // Try to find a label from parent's text children
            string labelText = FindLabel(sel);
            string valueText = GetValue(sel);

            if (!string.IsNullOrEmpty(labelText) && !string.IsNullOrEmpty(valueText))
            {
                // If the label already holds the value, only the label is spoken. For example,
                // label "Volume 50%" with value "50%" gives "Volume 50%", not "Volume 50%: 50%".
                if (labelText.TrimEnd().EndsWith(valueText, System.StringComparison.Ordinal) ||
                    labelText.IndexOf(valueText, System.StringComparison.Ordinal) >= 0)
                    return labelText;
                return labelText + ": " + valueText;
            }

            if (!string.IsNullOrEmpty(labelText))
                return labelText;
            if (!string.IsNullOrEmpty(valueText))
                return valueText;

            // Last fallback is the object name; null is returned when the name looks internal,
            // meaning there is nothing to say.
            string name = sel.gameObject.name;
            return LooksLikeInternalName(name) ? null : name;
        }

        public bool ActivateCurrent()
        {
            Selectable sel = GetCurrent();
            if (sel == null) return false;

            // Toggles flip and buttons fire onClick; sliders, dropdowns and other controls return
            // false here and go through AdjustCurrent instead.
            if (sel is Toggle toggle)
            {
                toggle.isOn = !toggle.isOn;
                return true;
            }

            if (sel is InputField input)
            {
                input.Select();
                input.ActivateInputField();
                // Snapshot taken at activation, so the first keystroke is compared with the text
                // as it was when editing began.
                CaptureInputState(input);
                return true;
            }

            if (sel is Button button)
            {
                button.onClick.Invoke();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Besides answering, takes a new snapshot when focus has moved to a different field than
        /// the stored one.
        /// </summary>
        public bool IsEditingInput()
        {
            var input = GetCurrent() as InputField;
            if (input == null || !input.isFocused) return false;

            if (_editingInput != input)
                CaptureInputState(input);
            return true;
        }

        public void AnnounceEditingInputChange()
        {
            var input = GetCurrent() as InputField;
            if (input == null || !input.isFocused) return;
            if (_editingInput != input) CaptureInputState(input);

            string text = input.text ?? string.Empty;
            int caret = ClampCaret(input.caretPosition, text.Length);
            // Key state comes from GetKeyDown, so this must be called in the frame of the press,
            // once per frame.
            bool caretMove = Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow);
            bool lineMove = Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow);
            bool homePress = Input.GetKeyDown(KeyCode.Home);
            bool endPress = Input.GetKeyDown(KeyCode.End);
            bool pageMove = Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.PageDown);
            bool backspacePress = Input.GetKeyDown(KeyCode.Backspace);
            bool deletePress = Input.GetKeyDown(KeyCode.Delete);

            // Only one branch runs per call, in this order: Home, End, page or line moves, left
            // and right arrows, deletion, then any other text change.
            if (homePress)
            {
                SayInputText(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                    ? Loc.Get("input_start_of_document") : Loc.Get("input_start_of_line"));
                SayInputText(GetCurrentLine(text, caret));
            }
            else if (endPress)
            {
                SayInputText(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                    ? Loc.Get("input_end_of_document") : Loc.Get("input_end_of_line"));
                SayInputText(GetCurrentLine(text, caret));
            }
            else if (pageMove || lineMove)
            {
                SayInputText(GetCurrentLine(text, caret));
            }
            else if (caretMove)
            {
                int spoken = caret;
                // If the caret has not moved since the last snapshot, the position the arrow leads
                // to is spoken instead. For example, caret 3 with Left speaks position 2, and
                // Right is capped at the text length.
                if (caret == _lastInputCaret)
                {
                    if (Input.GetKeyDown(KeyCode.LeftArrow)) spoken = Mathf.Max(0, caret - 1);
                    if (Input.GetKeyDown(KeyCode.RightArrow)) spoken = Mathf.Min(text.Length, caret + 1);
                }
                SayCaretCharacter(text, spoken);
            }
            else if (backspacePress || deletePress)
            {
                // The text diff is tried first. If the text has not changed yet, the character
                // next to the old caret is used. For example, old "abc" with caret 3 and Backspace
                // gives "c".
                string removed = GetRemovedText(_lastInputText ?? string.Empty, text);
                if (string.IsNullOrEmpty(removed))
                {
                    int oldCaret = ClampCaret(_lastInputCaret, (_lastInputText ?? string.Empty).Length);
                    if (backspacePress && oldCaret > 0)
                        removed = (_lastInputText ?? string.Empty).Substring(oldCaret - 1, 1);
                    else if (deletePress && oldCaret < (_lastInputText ?? string.Empty).Length)
                        removed = (_lastInputText ?? string.Empty).Substring(oldCaret, 1);
                }

                if (!string.IsNullOrEmpty(removed)) SayInputText(removed);
            }
            else if (text != _lastInputText)
            {
                string inserted = GetInsertedText(_lastInputText ?? string.Empty, text);
                if (!string.IsNullOrEmpty(inserted)) SayInputText(inserted);
            }

            // The snapshot is refreshed after every branch, so the next call diffs only against
            // this frame.
            _lastInputText = text;
            _lastInputCaret = caret;
        }

        public bool StopEditingInput()
        {
            var input = GetCurrent() as InputField;
            if (input == null || !input.isFocused) return false;

            // Clears the snapshot only if it belongs to this field.
            InputFieldFocus.Finish(input);
            ClearInputState(input);
            return true;
        }

        public bool AdjustCurrent(int direction)
        {
            Selectable sel = GetCurrent();
            if (sel == null) return false;

            if (sel is Slider slider)
            {
                // Each step is 5% of the range; for a 0–1 slider that is 0.05. Clamping keeps
                // repeated presses at the end of the range.
                float step = (slider.maxValue - slider.minValue) * 0.05f;
                slider.value = Mathf.Clamp(slider.value + (step * direction), slider.minValue, slider.maxValue);
                return true;
            }

            if (sel is Dropdown dropdown)
            {
                // Wraps through the options; with 3 options, value 2 plus 1 becomes 0.
                int newVal = dropdown.value + direction;
                if (newVal < 0) newVal = dropdown.options.Count - 1;
                else if (newVal >= dropdown.options.Count) newVal = 0;
                dropdown.value = newVal;
                return true;
            }

            if (sel is Toggle toggle)
            {
                toggle.isOn = !toggle.isOn;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the list and the edit snapshot, but _gameOwner is kept.
        /// </summary>
        public void Reset()
        {
            _items.Clear();
            _editingInput = null;
            _lastInputText = null;
            _lastInputCaret = 0;
            _currentIndex = -1;
            _dirty = true;
        }

        private void CaptureInputState(InputField input)
        {
            _editingInput = input;
            _lastInputText = input != null ? input.text ?? string.Empty : string.Empty;
            _lastInputCaret = input != null ? ClampCaret(input.caretPosition, _lastInputText.Length) : 0;
        }

        private void ClearInputState(InputField input)
        {
            // A snapshot that belongs to another field is left alone.
            if (_editingInput != input) return;
            _editingInput = null;
            _lastInputText = null;
            _lastInputCaret = 0;
        }

        private static int ClampCaret(int caret, int textLength)
        {
            return Mathf.Clamp(caret, 0, textLength);
        }

        private void SayCaretCharacter(string text, int caret)
        {
            if (string.IsNullOrEmpty(text))
            {
                ScreenReader.SayQueued(Loc.Get("input_empty"));
                return;
            }

            // Start of line is caret 0 or a caret just after '\n'. For example, "ab\ncd" with
            // caret 3 has '\n' at index 2.
            if (caret == 0 || (caret > 0 && text[caret - 1] == '\n'))
            {
                ScreenReader.SayQueued(Loc.Get("input_start_of_line"));
                return;
            }

            if (caret >= text.Length)
            {
                ScreenReader.SayQueued(Loc.Get("input_end_of_line"));
                return;
            }

            char c = text[caret];
            // The character at the caret is spoken, with a line break read as end of line.
            if (c == '\n' || c == '\r')
                ScreenReader.SayQueued(Loc.Get("input_end_of_line"));
            else
                ScreenReader.SayQueued(c.ToString());
        }

        private void SayInputText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                ScreenReader.SayQueued(Loc.Get("input_empty"));
                return;
            }

            // Carriage returns are removed and newlines read as spaces, so multi-line text is
            // spoken as one phrase.
            ScreenReader.SayQueued(text.Replace("\r", string.Empty).Replace("\n", " "));
        }

        private static string GetCurrentLine(string text, int caret)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            caret = ClampCaret(caret, text.Length);
            // Searching from caret - 1 means a caret just after a newline belongs to the new line,
            // not the one the newline ends; at caret 0 there is nothing before it.
            int start = caret > 0 ? text.LastIndexOf('\n', caret - 1) : -1;
            start = start < 0 ? 0 : start + 1;
            // For "ab\ncd" with caret 4, start is 3 and no later '\n' is found, so end is 5 and
            // the line is "cd". With caret 2 the line is "ab".
            int end = text.IndexOf('\n', caret);
            if (end < 0) end = text.Length;
            return text.Substring(start, end - start).TrimEnd('\r');
        }

        /// <summary>
        /// The common prefix and suffix are stripped and the middle of after is returned. The
        /// suffix is bounded by what the prefix left, so repeated letters work. "abc" to "abXc"
        /// gives "X", and "aa" to "aaa" gives "a". Callers pass non-null before.
        /// </summary>
        private static string GetInsertedText(string before, string after)
        {
            if (string.IsNullOrEmpty(after) || before == after) return null;

            int prefix = 0;
            int maxPrefix = Mathf.Min(before.Length, after.Length);
            while (prefix < maxPrefix && before[prefix] == after[prefix]) prefix++;

            int suffix = 0;
            int beforeRemain = before.Length - prefix;
            int afterRemain = after.Length - prefix;
            while (suffix < beforeRemain && suffix < afterRemain &&
                   before[before.Length - 1 - suffix] == after[after.Length - 1 - suffix])
                suffix++;

            int length = after.Length - prefix - suffix;
            return length > 0 ? after.Substring(prefix, length) : null;
        }

        /// <summary>
        /// Mirror of GetInsertedText that returns the middle of before. "abc" to "ac" gives "b"; a
        /// replacement such as "abc" to "aXc" gives the replaced "b".
        /// </summary>
        private static string GetRemovedText(string before, string after)
        {
            if (string.IsNullOrEmpty(before) || before == after) return null;

            int prefix = 0;
            int maxPrefix = Mathf.Min(before.Length, after.Length);
            while (prefix < maxPrefix && before[prefix] == after[prefix]) prefix++;

            int suffix = 0;
            int beforeRemain = before.Length - prefix;
            int afterRemain = after.Length - prefix;
            while (suffix < beforeRemain && suffix < afterRemain &&
                   before[before.Length - 1 - suffix] == after[after.Length - 1 - suffix])
                suffix++;

            int length = before.Length - prefix - suffix;
            return length > 0 ? before.Substring(prefix, length) : null;
        }

        private string FindLabel(Selectable sel)
        {
            // Walk up the hierarchy to find a meaningful label
            Transform current = sel.transform;
            // Looks at up to four ancestors, nearest first, and returns the first level that
            // yields label text.
            for (int depth = 0; depth < 4; depth++)
            {
                Transform parent = current.parent;
                if (parent == null) break;

                // If parent has multiple interactive children, stop — don't merge unrelated items
                int siblingInteractive = 0;
                // The count includes the parent's own Selectable, if any, and every active
                // descendant except sel. The immediate parent is always searched; higher levels
                // stop once more than two other controls share them.
                var siblings = parent.GetComponentsInChildren<Selectable>(false);
                for (int i = 0; i < siblings.Length; i++)
                {
                    if (siblings[i] != sel) siblingInteractive++;
                }

                if (siblingInteractive > 2 && depth > 0)
                    break; // Too many siblings — this level is a container for multiple items

                // Collect direct child text (skip children that have their own Selectable)
                string found = CollectDirectChildText(sel, parent);
                if (!string.IsNullOrEmpty(found)) return found;

                current = parent;
            }

            // When no surrounding text is found, a button tries its own text, then a tooltip, then
            // an image description.
            if (sel is Button btn)
            {
                string txt = GameTextReader.GetTextInChildren(btn.gameObject);
                if (!string.IsNullOrEmpty(txt) && !LooksLikeInternalName(txt)) return txt;
                string tip = ImageButtonReader.FindTooltipText(btn);
                if (!string.IsNullOrEmpty(tip)) return tip;
                string desc = ImageButtonReader.Describe(btn);
                if (!string.IsNullOrEmpty(desc)) return desc;
            }

            string name = sel.gameObject.name;
            return LooksLikeInternalName(name) ? null : name;
        }

        /// <summary>
        /// Reads only active children that hold no active Selectable, taking their Text or their
        /// direct children's Text. Value-like strings and duplicates are dropped, and the rest are
        /// joined with ", ".
        /// </summary>
        private string CollectDirectChildText(Selectable sel, Transform parent)
        {
            List<string> parts = new List<string>();
            HashSet<string> seen = new HashSet<string>();

            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (!child.gameObject.activeInHierarchy) continue;

                // Skip the selectable's own hierarchy and any other selectable
                if (IsChildOf(sel.transform, child) || child == sel.transform) continue;
                if (child.GetComponentInChildren<Selectable>(false) != null) continue;

                // Direct Text on this child
                Text t = child.GetComponent<Text>();
                if (t != null)
                {
                    string text = GameTextReader.GetText(child.gameObject);
                    if (!string.IsNullOrEmpty(text) && !IsValueText(text) && !seen.Contains(text))
                    {
                        seen.Add(text);
                        parts.Add(text);
                    }
                }
                // One level deeper
                else if (child.childCount > 0)
                {
                    Text parentText = child.GetComponent<Text>();
                    if (parentText == null)
                    {
                        for (int j = 0; j < child.childCount; j++)
                        {
                            Transform gc = child.GetChild(j);
                            if (!gc.gameObject.activeInHierarchy) continue;
                            // Only the child itself is checked here, not its descendants.
                            if (gc.GetComponent<Selectable>() != null) continue;

                            Text gcText = gc.GetComponent<Text>();
                            if (gcText != null)
                            {
                                string text = GameTextReader.GetText(gc.gameObject);
                                if (!string.IsNullOrEmpty(text) && !IsValueText(text) && !seen.Contains(text))
                                {
                                    seen.Add(text);
                                    parts.Add(text);
                                }
                            }
                        }
                    }
                }
            }

            return parts.Count > 0 ? string.Join(", ", parts.ToArray()) : null;
        }

        private string GetValue(Selectable sel)
        {
            // Settings keyboard button
            var setSel = sel.GetComponent<SettingsKeyboardButtonSelector>();
            if (setSel != null)
                return setSel.selected
                    ? (_gameOwner != null ? Loc.GameOrLocal(_gameOwner, "settings_toggle_on", "toggle_on") : Loc.Get("toggle_on"))
                    : (_gameOwner != null ? Loc.GameOrLocal(_gameOwner, "settings_toggle_off", "toggle_off") : Loc.Get("toggle_off"));

            if (sel is InputField input) return GameTextReader.StripRichText(input.text);
            if (sel is Toggle toggle) return GameTextReader.GetToggleState(toggle, _gameOwner);
            if (sel is Slider slider) return GameTextReader.GetSliderPercent(slider);
            if (sel is Dropdown dropdown) return GameTextReader.GetDropdownValue(dropdown);

            return null;
        }

        /// <summary>
        /// Returns true when child and parent are the same transform as well.
        /// </summary>
        private bool IsChildOf(Transform child, Transform parent)
        {
            Transform current = child;
            while (current != null)
            {
                if (current == parent) return true;
                current = current.parent;
            }
            return false;
        }

        /// <summary>
        /// Empty text counts as internal, so callers fall back to null rather than speaking a
        /// blank.
        /// </summary>
        private bool LooksLikeInternalName(string text)
        {
            if (string.IsNullOrEmpty(text)) return true;
            string trimmed = text.Trim();
            return trimmed.StartsWith("btn_", System.StringComparison.OrdinalIgnoreCase)
                || trimmed.StartsWith("setting_", System.StringComparison.OrdinalIgnoreCase)
                || trimmed.StartsWith("set_", System.StringComparison.OrdinalIgnoreCase)
                || trimmed.StartsWith("popup_", System.StringComparison.OrdinalIgnoreCase)
                || trimmed.StartsWith("panel_", System.StringComparison.OrdinalIgnoreCase)
                || trimmed.IndexOf("_KB_", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Filters out text that is a value rather than a label: ON/OFF, localized toggle words,
        /// numbers and percentages. For example, "75%" and "3.5" match, while "Level 2" does not.
        /// Parsing uses float.TryParse with the current culture.
        /// </summary>
        private bool IsValueText(string text)
        {
            if (string.IsNullOrEmpty(text)) return true;
            string trimmed = text.Trim();
            // Common value patterns
            string up = trimmed.ToUpperInvariant();
            if (up == "ON" || up == "OFF") return true;
            if (up == Loc.Get("toggle_on").ToUpperInvariant()) return true;
            if (up == Loc.Get("toggle_off").ToUpperInvariant()) return true;
            // Percent-like
            if (trimmed.EndsWith("%"))
            {
                string num = trimmed.Substring(0, trimmed.Length - 1).Trim();
                if (float.TryParse(num, out _)) return true;
            }
            // Pure number
            if (float.TryParse(trimmed, out _)) return true;
            return false;
        }

        private bool IsDropdownItem(Selectable sel)
        {
            Transform t = sel.transform;
            // Checks the control and up to four ancestors for the name "Dropdown List", so
            // controls inside such a list are not added by Refresh.
            for (int i = 0; i < 5; i++)
            {
                if (t == null) break;
                if (t.name == "Dropdown List") return true;
                t = t.parent;
            }
            return false;
        }
    }
}
