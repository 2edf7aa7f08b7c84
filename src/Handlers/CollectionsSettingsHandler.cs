/*
 * Drives the Collection Settings panel as a flat list of spoken rows, reading the panel and its
 * controls from HomeController's fields by reflection. Initialize stores the controller. Each
 * HandleInput call then builds the rows on the first call after opening, moves the focus, flips
 * toggles, puts a path field into text editing, or invokes a button's own click listeners, and
 * speaks the result through ScreenReader. The rows are the three folder paths with their choose,
 * reset and show-folder buttons, then the four collection toggles, then the other recognised
 * buttons, in that order. IsOpen must be polled: when the panel is inactive it clears the rows,
 * and if this handler started the close it arms the one-shot flag read by
 * ConsumeClosedNotification.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Fully navigates the native Collection Settings panel from the current UI.
    /// </summary>
    public sealed class CollectionsSettingsHandler
    {
        /// <summary>
        /// Lets GetField reach HomeController fields of any visibility.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Decides which of Item's control references is set, and how a row is spoken and
        /// activated.
        /// </summary>
        private enum ItemKind { Input, Toggle, Button }
        /// <summary>
        /// One navigable row; only the control matching Kind is filled in, and a rebuild compares
        /// rows by those references.
        /// </summary>
        private sealed class Item
        {
            public ItemKind Kind;
            public InputField Input;
            public Toggle Toggle;
            public Button Button;
            /// <summary>
            /// Name of the button's recognised persistent listener, checked to tell whether
            /// activating the button closes the panel.
            /// </summary>
            public string Method;
            /// <summary>
            /// Path row index, 0 to 2, used to read the current path for a button's announcement;
            /// -1 for buttons not tied to a path.
            /// </summary>
            public int Folder;
            /// <summary>
            /// Spoken ahead of the row's value, for example the caption of a path row.
            /// </summary>
            public string Subject;
            /// <summary>
            /// Suffix appended to collections_ to build the spoken action text for button rows.
            /// </summary>
            public string ActionKey;
        }
        /// <summary>
        /// Rows in navigation order; built when the panel opens and rebuilt after a button action.
        /// </summary>
        private readonly List<Item> _items = new List<Item>();
        private HomeController _hc;
        private GameObject _panel;
        /// <summary>
        /// Index of the focused row in _items; Rebuild keeps it in range and Move wraps it.
        /// </summary>
        private int _index;
        /// <summary>
        /// False until the rows are built and the first row is spoken for the current opening.
        /// </summary>
        private bool _announced;
        /// <summary>
        /// The path field currently in text editing, or null while rows are being navigated.
        /// </summary>
        private InputField _editing;
        /// <summary>
        /// Text and caret seen on the previous frame, the baseline that AnnounceInputEdit compares
        /// against.
        /// </summary>
        private string _lastText;
        private int _lastCaret;
        /// <summary>
        /// Set when this handler starts closing the panel; HandleInput then does nothing until
        /// IsOpen sees the panel gone.
        /// </summary>
        private bool _closing;
        /// <summary>
        /// One-shot flag set by IsOpen for a close that this handler started, and cleared by
        /// ConsumeClosedNotification.
        /// </summary>
        private bool _closedSinceLastQuery;

        public void Initialize(HomeController controller)
        {
            _hc = controller;
            // The panel may still be null here; HandleInput looks it up again until it is found.
            _panel = GetField<GameObject>("customspanel");
        }

        public bool IsOpen
        {
            get
            {
                // Reading IsOpen has side effects: while the panel is inactive it discards the
                // rows, so the next opening rebuilds them and speaks again.
                bool open = _panel != null && _panel.activeInHierarchy;
                if (!open)
                {
                    // Checked before ResetTransient, because ResetTransient clears _closing.
                    if (_closing) _closedSinceLastQuery = true;
                    ResetTransient();
                }
                return open;
            }
        }

        /// <summary>
        /// Returns true once after the panel was closed by this handler.
        /// </summary>
        public bool ConsumeClosedNotification()
        {
            // Example: the handler calls saveCloseCustomsPanel and IsOpen then reports closed and
            // sets the flag; the first call here returns true, and later calls return false until
            // the next such close.
            if (!_closedSinceLastQuery) return false;
            _closedSinceLastQuery = false;
            return true;
        }

        // ───────────────────────────────────────────────────────── lifecycle
        public void Reset()
        {
            // Dropping the controller leaves HandleInput idle until Initialize is called again.
            _hc = null;
            _panel = null;
            ResetTransient();
        }

        public void HandleInput()
        {
            // The panel field is looked up again on each call until it exists.
            if (_hc == null) return;
            if (_panel == null) _panel = GetField<GameObject>("customspanel");
            if (_panel == null) return;
            // Input is ignored from the moment a close starts until IsOpen sees it.
            if (_closing) return;

            if (!_announced)
            {
                // The rows are built on the first input call rather than in Initialize, so they
                // match the controls active while the panel is shown.
                _announced = true;
                Rebuild(false);
                AnnounceCurrent();
            }

            // While a path field has focus, editing takes priority: keys go to the field and are
            // only narrated, and only Confirm or Cancel leave edit mode.
            if (IsEditing())
            {
                AnnounceInputEdit();
                if (InputHelper.Confirm)
                {
                    // Confirm ends editing and speaks the row again with its new text.
                    InputFieldFocus.Finish(_editing);
                    _editing = null;
                    AnnounceCurrent();
                }
                else if (InputHelper.Cancel)
                {
                    // Preserve the value but leave text-edit mode. Cancel leaves
                    // the panel only when the row itself is focused.
                    InputFieldFocus.Finish(_editing);
                    _editing = null;
                    AnnounceCurrent();
                }
            }
            else if (InputHelper.NavDown)
            {
                // Up and down wrap around the row list, as computed in Move.
                Move(1);
            }
            else if (InputHelper.NavUp)
            {
                Move(-1);
            }
            else if (InputHelper.NavLeft || InputHelper.NavRight)
            {
                // Left or right flips a toggle row and speaks its new state; on other rows they do
                // nothing.
                var item = Current;
                if (item != null && item.Kind == ItemKind.Toggle)
                {
                    item.Toggle.isOn = !item.Toggle.isOn;
                    AnnounceCurrent();
                }
            }
            else if (InputHelper.Confirm)
            {
                ActivateCurrent();
            }
            else if (InputHelper.Cancel)
            {
                // _closing is set before the call so that no further input runs while the panel
                // closes.
                _closing = true;
                _hc.saveCloseCustomsPanel();
            }
        }

        // ───────────────────────────────────────────────────────── rows
        private void Rebuild(bool keepCurrent)
        {
            // With keepCurrent, the focused row is remembered so that focus can stay on its
            // control after the rebuild.
            var old = keepCurrent ? Current : null;
            _items.Clear();

            // Each path group is added as the field followed by its choose, reset and show-folder
            // buttons; 0 to 2 are the folder indices used by CurrentPath and for matching
            // show-folder buttons.
            AddPath("txt_customs_path", "path_custom", "setCustomsPath", "clickResetPathCustoms", 0);
            AddPath("txt_tootmaker_path", "path_tootmaker", "setTootmakerPath", "clickResetPathTootmaker", 1);
            AddPath("txt_customsaddtl_path", "path_additional", "setCustomsAddtlPath", "clickResetPathCustomsAddtl", 2);
            AddToggle("set_tog_collections_disable");
            AddToggle("set_tog_collections_hidetootmaker");
            AddToggle("set_tog_collections_hidefavorites");
            AddToggle("set_tog_collections_hideall");

            // The remaining known buttons are added in hierarchy order; inactive children are
            // fetched, but inactive or non-interactable buttons are skipped.
            foreach (var button in _panel.GetComponentsInChildren<Button>(true))
            {
                if (button == null || !button.gameObject.activeInHierarchy || !button.interactable)
                    continue;
                int folder;
                string method = GetKnownMethod(button, out folder);
                if (string.IsNullOrEmpty(method)) continue;
                // These buttons were already placed with their path rows, along with a subject and
                // folder, so they are not listed again.
                if (method == "setCustomsPath" || method == "setTootmakerPath" ||
                    method == "setCustomsAddtlPath" || method == "clickResetPathCustoms" ||
                    method == "clickResetPathTootmaker" || method == "clickResetPathCustomsAddtl" ||
                    method == "showFolderInFinder") continue; // path-row actions are included above
                // Each recognised panel button gets an action key for its spoken text; buttons
                // whose listeners are not recognised do not become rows.
                if (method == "saveCloseCustomsPanel") AddButton(button, method, -1, null, "save_close");
                else if (method == "clickReloadCustoms") AddButton(button, method, -1, null, "reload");
                else if (method == "openSteamWorkshopOverlay") AddButton(button, method, -1, null, "workshop");
                else if (method == "showWorkshopHelpPopup") AddButton(button, method, -1, null, "workshop_help");
                else if (method == "showFileReferencePopup") AddButton(button, method, -1, null, "file_reference");
                else if (method == "showCustomTrackErrorsPanel") AddButton(button, method, -1, null, "load_errors");
            }

            // With no rows, _index is left as it was and Current then returns null.
            if (_items.Count == 0) return;
            if (old != null)
            {
                // Example: if the focused toggle now sits at position 5 of the new list, focus
                // moves to 5; if it vanished while _index was 9 and there are 7 rows, focus clamps
                // to 6.
                int found = _items.FindIndex(x => x.Kind == old.Kind && x.Input == old.Input && x.Toggle == old.Toggle && x.Button == old.Button);
                _index = found >= 0 ? found : Mathf.Clamp(_index, 0, _items.Count - 1);
            }
            else _index = Mathf.Clamp(_index, 0, _items.Count - 1);
        }

        private void AddPath(string field, string subjectKey, string chooseMethod, string resetMethod, int folder)
        {
            var input = GetField<InputField>(field);
            // A missing or hidden path field drops its whole group, including its buttons.
            if (input == null || !input.gameObject.activeInHierarchy) return;
            _items.Add(new Item(){ Kind = ItemKind.Input, Input = input, Subject = Subject(input, subjectKey), ActionKey = "path"});
            // Each action button carries the field's subject so it is spoken as belonging to that
            // path.
            AddByMethod(chooseMethod, folder, Subject(input, subjectKey), "choose_folder");
            AddByMethod(resetMethod, folder, Subject(input, subjectKey), "reset_folder");
            AddByMethod("showFolderInFinder", folder, Subject(input, subjectKey), "show_folder");
        }

        private void AddToggle(string field)
        {
            var toggle = GetField<Toggle>(field);
            // Hidden or non-interactable toggles do not become rows.
            if (toggle == null || !toggle.gameObject.activeInHierarchy || !toggle.interactable) return;
            string label = ReadCollectionToggleLabel(field);
            if (string.IsNullOrEmpty(label))
                label = SettingsScanner.ReadLiveControlLabel(_hc, field, SettingType.Toggle);
            _items.Add(new Item(){ Kind = ItemKind.Toggle, Toggle = toggle, Subject = label, ActionKey = "toggle"});
        }

        // Known toggle rows map to their settings loc keys; other toggles
        // fall back to the live control label.
        private string ReadCollectionToggleLabel(string field)
        {
            string key = null;
            switch (field)
            {
                case "set_tog_collections_disable": key = "settings_customs_showselector"; break;
                case "set_tog_collections_hideall": key = "settings_customs_showallcolls"; break;
                case "set_tog_collections_hidetootmaker": key = "settings_customs_showtootmakercoll"; break;
                case "set_tog_collections_hidefavorites": key = "settings_customs_showfavoritescoll"; break;
            }
            return string.IsNullOrEmpty(key) ? null : SettingsScanner.GetSettingsText(_hc, key);
        }

        private void AddByMethod(string method, int folder, string subject, string actionKey)
        {
            // Takes the first active, interactable button whose recognised listener is method.
            foreach (var button in _panel.GetComponentsInChildren<Button>(true))
            {
                if (button == null || !button.gameObject.activeInHierarchy || !button.interactable) continue;
                int calledFolder;
                string actual = GetKnownMethod(button, out calledFolder);
                // All three path rows share showFolderInFinder, so that method also needs the
                // listener's int argument to equal folder; for example, folder 1 accepts only a
                // button whose stored argument is 1.
                if (actual == method && (method != "showFolderInFinder" || calledFolder == folder))
                {
                    AddButton(button, actual, folder, subject, actionKey);
                    break;
                }
            }
        }

        private void AddButton(Button button, string method, int folder, string subject, string actionKey)
        {
            // A button already in the list is not added again, so each control has only one row.
            if (button == null || _items.Exists(x => x.Button == button)) return;
            _items.Add(new Item(){ Kind = ItemKind.Button, Button = button, Method = method, Folder = folder, Subject = subject, ActionKey = actionKey});
        }

        private static string GetKnownMethod(Button button, out int folder)
        {
            // folder stays -1 unless the matched listener is showFolderInFinder and its int
            // argument can be read.
            folder = -1;
            if (button == null) return null;
            // Scans the persistent listeners in order and returns the first name in the recognised
            // set, or null if none matches.
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                string method = button.onClick.GetPersistentMethodName(i);
                switch (method)
                {
                    case "setCustomsPath": case "setTootmakerPath": case "setCustomsAddtlPath":
                    case "clickResetPathCustoms": case "clickResetPathTootmaker": case "clickResetPathCustomsAddtl":
                    case "showFolderInFinder": case "saveCloseCustomsPanel": case "clickReloadCustoms":
                    case "openSteamWorkshopOverlay": case "showWorkshopHelpPopup":
                    case "showFileReferencePopup": case "showCustomTrackErrorsPanel":
                        // i is passed on so the argument is read from the same persistent call
                        // whose name matched.
                        if (method == "showFolderInFinder" && !TryGetPersistentIntArgument(button, i, out folder)) folder = -1;
                        return method;
                }
            }
            return null;
        }

        private static bool TryGetPersistentIntArgument(Button button, int index, out int value)
        {
            // value stays 0 and false is returned whenever a step of the reflection chain is
            // missing, the index is past the stored calls, or an exception is thrown.
            value = 0;
            if (button == null || index < 0) return false;
            // Reads the persistent call's int argument through Unity's private fields.
            try
            {
                var callsField = typeof(UnityEventBase).GetField("m_PersistentCalls",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                object calls = callsField != null ? callsField.GetValue(button.onClick) : null;
                var callListField = calls != null ? calls.GetType().GetField("m_Calls",
                    BindingFlags.Instance | BindingFlags.NonPublic) : null;
                var callList = callListField != null ? callListField.GetValue(calls) as System.Collections.IList : null;
                // index is the same index that was used with GetPersistentMethodName, so both
                // refer to one persistent call.
                if (callList == null || index >= callList.Count || callList[index] == null) return false;
                var argsField = callList[index].GetType().GetField("m_Arguments",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                object args = argsField != null ? argsField.GetValue(callList[index]) : null;
                var intField = args != null ? args.GetType().GetField("m_IntArgument",
                    BindingFlags.Instance | BindingFlags.NonPublic) : null;
                if (intField == null) return false;
                value = (int)intField.GetValue(args);
                return true;
            }
            catch { return false; }
        }

        private void Move(int direction)
        {
            // Example: with 5 rows at index 0, moving up gives (0 - 1 + 5) % 5 = 4, the last row.
            if (_items.Count == 0) return;
            _index = (_index + direction + _items.Count) % _items.Count;
            AnnounceCurrent();
        }

        private void ActivateCurrent()
        {
            var item = Current;
            if (item == null) return;
            if (item.Kind == ItemKind.Input)
            {
                // Selecting and activating the field sends keys to it; the starting text and caret
                // are stored so the first frame of editing does not speak the existing text as if
                // it had been typed.
                item.Input.Select();
                item.Input.ActivateInputField();
                _editing = item.Input;
                _lastText = item.Input.text ?? string.Empty;
                _lastCaret = ClampCaret(item.Input.caretPosition, _lastText.Length);
            }
            else if (item.Kind == ItemKind.Toggle)
            {
                item.Toggle.isOn = !item.Toggle.isOn;
                AnnounceCurrent();
            }
            else if (item.Button != null)
            {
                // Only save-and-close counts as closing; _closing is set before the invoke so
                // input stops at once.
                bool closesModal = item.Method == "saveCloseCustomsPanel";
                if (closesModal) _closing = true;
                // Invoke the button's real persistent listeners; do not call a
                // private HomeController method by name or guess its arguments.
                item.Button.onClick.Invoke();
                // Other actions can show, hide or change controls, so the rows are rebuilt with
                // focus kept on this button, unless the action closed the panel.
                if (!closesModal && _panel != null && _panel.activeInHierarchy)
                {
                    Rebuild(true);
                    AnnounceCurrent();
                }
            }
        }

        private Item Current
        {
            // Null when there are no rows or _index is out of range; each caller checks for this.
            get { return _index >= 0 && _index < _items.Count ? _items[_index] : null; }
        }

        private void AnnounceCurrent()
        {
            var item = Current;
            if (item == null) return;
            string text = null;
            // Input rows speak the subject and the field's text; toggle rows speak the subject and
            // the toggle's state.
            if (item.Kind == ItemKind.Input)
                text = Join(item.Subject, GameTextReader.StripRichText(item.Input.text));
            else if (item.Kind == ItemKind.Toggle)
                text = Join(item.Subject, GameTextReader.GetToggleState(item.Toggle, _hc));
            else
            {
                // The caption falls back from child text to tooltip, then to an image description,
                // then to the action text, skipping any value that looks like an object name.
                string caption = GameTextReader.GetTextInChildren(item.Button.gameObject);
                if (!IsUsableCaption(caption)) caption = ImageButtonReader.FindTooltipText(item.Button);
                if (!IsUsableCaption(caption)) caption = ImageButtonReader.Describe(item.Button);
                string action = ActionText(item.ActionKey);
                // When there is both a caption and an action text that differs from it, they are
                // joined as caption, a full stop, then action.
                if (!IsUsableCaption(caption)) caption = action;
                else if (!string.IsNullOrEmpty(action) && !string.Equals(caption, action, System.StringComparison.OrdinalIgnoreCase))
                    caption = caption + ". " + action;
                // Path buttons are spoken as subject, current path, then caption; buttons with
                // folder -1 get no path, and Join drops the empty parts.
                string value = CurrentPath(item.Folder);
                text = Join(item.Subject, value);
                text = Join(text, caption);
            }
            if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
        }

        private string Subject(InputField input, string fallbackKey)
        {
            string label = FindPathRowLabel(input);
            // Example fallback: path_custom becomes the key collections_path_custom.
            return !string.IsNullOrEmpty(label) ? label : Loc.Get("collections_" + fallbackKey);
        }

        // Searches up to three parents of the path InputField for a caption,
        // ignoring text that belongs to an InputField.
        private static string FindPathRowLabel(InputField input)
        {
            if (input == null) return null;
            var parent = input.transform.parent;
            for (int depth = 0; parent != null && depth < 3; depth++)
            {
                // Only active Text components are searched; the first usable caption wins, and the
                // nearest parent is checked first.
                foreach (var text in parent.GetComponentsInChildren<Text>(false))
                {
                    if (text == null || text.GetComponentInParent<InputField>() != null) continue;
                    string value = GameTextReader.GetText(text.gameObject);
                    if (IsUsableCaption(value)) return value;
                }
                parent = parent.parent;
            }
            return null;
        }

        private string ActionText(string key)
        {
            // Example: choose_folder becomes the key collections_choose_folder.
            return string.IsNullOrEmpty(key) ? null : Loc.Get("collections_" + key);
        }

        private string CurrentPath(int folder)
        {
            // Buttons not tied to a path pass -1 and get no value; the field is read fresh each
            // time, so a path that a button changed is spoken as it is now.
            if (_hc == null || folder < 0) return null;
            string field;
            switch (folder)
            {
                case 0: field = "txt_customs_path"; break;
                case 1: field = "txt_tootmaker_path"; break;
                case 2: field = "txt_customsaddtl_path"; break;
                default: return null;
            }
            var input = GetField<InputField>(field);
            return input != null ? GameTextReader.StripRichText(input.text) : null;
        }

        private static bool IsUsableCaption(string value)
        {
            // Rejects empty text, the bare word Button, and text starting with btn, txt_, set_ or
            // popup_ in any case, so a caption such as btnReload is passed over for the next
            // fallback.
            if (string.IsNullOrEmpty(value)) return false;
            string text = value.Trim();
            if (text.Equals("Button", System.StringComparison.OrdinalIgnoreCase)) return false;
            return !text.StartsWith("btn", System.StringComparison.OrdinalIgnoreCase) &&
                   !text.StartsWith("txt_", System.StringComparison.OrdinalIgnoreCase) &&
                   !text.StartsWith("set_", System.StringComparison.OrdinalIgnoreCase) &&
                   !text.StartsWith("popup_", System.StringComparison.OrdinalIgnoreCase);
        }

        private static string Join(string left, string right)
        {
            // Examples: Join(null, b) gives b, Join(A, a) gives A, and Join(A, B) gives A: B.
            if (string.IsNullOrEmpty(left)) return right;
            if (string.IsNullOrEmpty(right) || string.Equals(left, right, System.StringComparison.OrdinalIgnoreCase)) return left;
            return left + ": " + right;
        }

        // ───────────────────────────────────────────────────────── text editing
        private bool IsEditing()
        {
            // If the field loses focus, HandleInput goes back to row navigation.
            return _editing != null && _editing.isFocused;
        }

        // Reads caret movement and text changes without altering the field.
        private void AnnounceInputEdit()
        {
            // Keys are checked in priority order: Home or End, then PageUp, PageDown and the
            // vertical arrows speak the line, left and right speak the character at the caret,
            // Backspace or Delete speak the removed text, and any other change speaks the added
            // text.
            string value = _editing.text ?? string.Empty;
            int caret = ClampCaret(_editing.caretPosition, value.Length);
            if (Input.GetKeyDown(KeyCode.Home))
            {
                Say((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) ? Loc.Get("input_start_of_document") : Loc.Get("input_start_of_line"));
                Say(CurrentLine(value, caret));
            }
            else if (Input.GetKeyDown(KeyCode.End))
            {
                Say((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) ? Loc.Get("input_end_of_document") : Loc.Get("input_end_of_line"));
                Say(CurrentLine(value, caret));
            }
            else if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.PageDown) ||
                Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow)) Say(CurrentLine(value, caret));
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow)) Say(CaretCharacter(value, caret));
            else if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
            {
                string removed = Removed(_lastText ?? string.Empty, value);
                if (!string.IsNullOrEmpty(removed)) Say(removed);
            }
            else if (value != _lastText)
            {
                string added = Added(_lastText ?? string.Empty, value);
                if (!string.IsNullOrEmpty(added)) Say(added);
            }
            // The baseline is updated every frame, so each comparison covers only one frame's
            // change.
            _lastText = value;
            _lastCaret = caret;
        }
        private static int ClampCaret(int caret, int length) { return Mathf.Clamp(caret, 0, length); }
        /// <summary>
        /// Empty text is spoken as the empty marker, and line breaks become spaces.
        /// </summary>
        private static void Say(string value) { ScreenReader.SayQueued(string.IsNullOrEmpty(value) ? Loc.Get("input_empty") : value.Replace("\r", "").Replace("\n", " ")); }
        private static string CurrentLine(string value, int caret)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Example: for ab\ncd with caret 4, previous is 2 and next is -1, so the line is cd;
            // at caret 0, previous is -1 and next is 2, giving ab.
            int previous = caret > 0 ? value.LastIndexOf('\n', caret - 1) : -1;
            int next = value.IndexOf('\n', caret);
            return value.Substring(previous < 0 ? 0 : previous + 1, (next < 0 ? value.Length : next) - (previous < 0 ? 0 : previous + 1));
        }
        private static string CaretCharacter(string value, int caret)
        {
            if (string.IsNullOrEmpty(value)) return Loc.Get("input_empty");
            caret = Mathf.Clamp(caret, 0, value.Length);
            // Example: ab with caret 1 speaks b; caret 2 is end of line; caret 0, or a caret just
            // after a line break, is start of line.
            return caret == 0 || value[caret - 1] == '\n' ? Loc.Get("input_start_of_line") : (caret < value.Length && value[caret] != '\n' && value[caret] != '\r' ? value[caret].ToString() : Loc.Get("input_end_of_line"));
        }
        private static string Added(string a, string b) { return Difference(a, b, true); }
        private static string Removed(string a, string b) { return Difference(a, b, false); }
        private static string Difference(string before, string after, bool added)
        {
            // Trims the common prefix and then the common suffix, and the middle of after (added)
            // or before (removed) is the change; for example, abc to abXc gives start 2 and end 1,
            // so the added text is X.
            int start = 0; int max = Mathf.Min(before.Length, after.Length);
            while (start < max && before[start] == after[start]) start++;
            // oldEnd and newEnd cap the suffix so that it never reaches into the prefix in either
            // string.
            int end = 0; int oldEnd = before.Length - start; int newEnd = after.Length - start;
            while (end < oldEnd && end < newEnd && before[before.Length - 1 - end] == after[after.Length - 1 - end]) end++;
            // A length of 0 or less means nothing was added or removed, and null is returned.
            int length = (added ? after.Length : before.Length) - start - end;
            return length > 0 ? (added ? after : before).Substring(start, length) : null;
        }

        private T GetField<T>(string name) where T : class
        {
            // A missing field and a value of another type both give null.
            var field = typeof(HomeController).GetField(name, Flags);
            return field != null ? field.GetValue(_hc) as T : null;
        }

        private void ResetTransient()
        {
            // Clears the state for the current opening so the next HandleInput rebuilds and
            // announces; _closedSinceLastQuery is left alone, so a pending close notice survives.
            _items.Clear();
            _index = 0;
            _announced = false;
            _editing = null;
            _lastText = null;
            _lastCaret = 0;
            _closing = false;
        }
    }
}
