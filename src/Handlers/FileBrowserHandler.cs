/*
 * Gives keyboard and screen-reader access to the SimpleFileBrowser dialog by reading its private
 * fields and static instance through reflection and driving its controls directly. HandleInput
 * runs once per frame while IsOpen holds. An active foreground panel (confirmation,
 * access-restricted, context menu or rename) takes all input for that frame. Otherwise a flat list
 * of Item records is rebuilt in a fixed order (toolbar buttons, quick links, text fields, filter,
 * hidden-files toggle, file entries, submit, cancel), and a cursor moves over it, speaking each
 * item through ScreenReader. Actions that change the browser's contents set _refreshAfterFrame, so
 * the list is rebuilt and re-announced a frame or two later; ResetTransient clears every cursor,
 * edit and cache field when the browser is found closed or is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Accessible presentation for Trombone Champ's runtime file browser,
    /// driving the package's public and internal controls.
    /// </summary>
    public sealed class FileBrowserHandler
    {
        /// <summary>
        /// Covers static and instance, public and non-public members, so the same flags work for
        /// the static m_instance field and the browser's private instance fields and methods.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Rebuilt from scratch by Rebuild; _index is the cursor into it and is clamped or re-found
        /// after every rebuild.
        /// </summary>
        private readonly List<Item> _items = new List<Item>();
        private FileBrowser _browser;
        private int _index;
        private bool _announced;
        /// <summary>
        /// -1 means no refresh is pending; otherwise it holds the frame number at or after which
        /// HandleInput rebuilds the list and announces the current item.
        /// </summary>
        private int _refreshAfterFrame = -1;
        /// <summary>
        /// The main-list input field being edited; it counts as editing only while it stays
        /// focused, see IsEditing.
        /// </summary>
        private InputField _editing;
        private string _lastText;
        private int _lastCaret;
        /// <summary>
        /// Looked up lazily on the first directory open and cleared by ResetTransient.
        /// </summary>
        private PropertyInfo _currentPathProperty;
        /// <summary>
        /// The foreground fields mirror the main-list state (cursor, announced flag, edit field and
        /// text snapshot) for whichever overlay panel is currently active.
        /// </summary>
        private Component _foregroundPanel;
        private readonly List<Selectable> _foregroundButtons = new List<Selectable>();
        private int _foregroundIndex;
        private bool _foregroundAnnounced;
        private InputField _foregroundEditing;
        private string _foregroundLastText;
        /// <summary>
        /// Text of the rename field when editing began, written back if the rename edit is
        /// cancelled.
        /// </summary>
        private string _foregroundOriginalText;
        private int _foregroundLastCaret;

        /// <summary>
        /// Public way to drop all transient state, the same reset that closing the browser
        /// triggers.
        /// </summary>
        public void Reset() { ResetTransient(); }

        public bool IsOpen
        {
            get
            {
                // Resetting here means the next time the browser opens it starts from a fresh list
                // with a new opening announcement.
                if (!FileBrowser.IsOpen)
                {
                    ResetTransient();
                    return false;
                }
                return ResolveBrowser() != null;
            }
        }

        /// <summary>
        /// Per frame: resolve the browser, yield to any foreground panel, run a due deferred
        /// refresh, make the first announcement, then either feed an active text edit or handle
        /// list navigation.
        /// </summary>
        public void HandleInput()
        {
            if (ResolveBrowser() == null) return;
            // While an overlay panel is up, the main list neither refreshes nor navigates, and any
            // pending refresh waits until the panel closes.
            if (HandleForegroundPanel())
                return;
            // Deferred rebuilds let the browser finish applying a navigation or toggle before the
            // list is read again.
            if (_refreshAfterFrame >= 0 && Time.frameCount >= _refreshAfterFrame)
            {
                _refreshAfterFrame = -1;
                Rebuild(false);
                AnnounceCurrent();
            }
            // The first frame after opening or a reset announces the item under the cursor, which
            // is index 0 after a reset.
            if (!_announced)
            {
                _announced = true;
                Rebuild(false);
                AnnounceCurrent();
            }
            // While a field is focused, navigation keys go to the field itself; only Confirm and
            // Cancel are taken here.
            if (IsEditing())
            {
                AnnounceEditingChange();
                if (InputHelper.Confirm) CommitEditing();
                else if (InputHelper.Cancel)
                {
                    // Cancel ends the edit but leaves the typed text in place; Rebuild(true) keeps
                    // the cursor on the same field.
                    InputFieldFocus.Finish(_editing);
                    _editing = null;
                    Rebuild(true);
                    AnnounceCurrent();
                }
                return;
            }
            if (InputHelper.NavDown) Move(1);
            else if (InputHelper.NavUp) Move(-1);
            else if (InputHelper.Confirm) ActivateCurrent();
            else if (InputHelper.Cancel)
            {
                // Clicking the dialog's own cancel button lets the browser run its normal cancel
                // path; HideDialog(true) is the fallback when that button is not in the list.
                Item cancel = _items.Find(x => x.Kind == ItemKind.Cancel);
                if (cancel != null && cancel.Button != null) cancel.Button.onClick.Invoke();
                else FileBrowser.HideDialog(true);
                ResetTransient();
            }
        }

        /// <summary>
        /// Returns true when an overlay panel is active, meaning this method consumed the frame's
        /// input; returns false and clears foreground state when none is active.
        /// </summary>
        private bool HandleForegroundPanel()
        {
            Component panel = FindForegroundPanel();
            if (panel == null)
            {
                _foregroundPanel = null;
                _foregroundButtons.Clear();
                _foregroundIndex = 0;
                _foregroundAnnounced = false;
                return false;
            }

            // A newly seen panel gets its active, interactable selectables collected in hierarchy
            // order; the cursor and announced flag start over.
            if (_foregroundPanel != panel)
            {
                _foregroundPanel = panel;
                _foregroundButtons.Clear();
                foreach (Selectable selectable in panel.GetComponentsInChildren<Selectable>(true))
                    if (selectable != null && selectable.gameObject.activeInHierarchy && selectable.interactable)
                        _foregroundButtons.Add(selectable);
                _foregroundIndex = 0;
                _foregroundAnnounced = false;
                _foregroundEditing = null;
                // The rename panel starts editing its field immediately, with the original text
                // kept so Cancel can restore it.
                FileBrowserRenamedItem renameItem = panel as FileBrowserRenamedItem;
                if (renameItem != null && renameItem.InputField != null && renameItem.InputField.interactable)
                {
                    _foregroundEditing = renameItem.InputField;
                    _foregroundLastText = _foregroundEditing.text ?? string.Empty;
                    _foregroundOriginalText = _foregroundLastText;
                    _foregroundLastCaret = Mathf.Clamp(_foregroundEditing.caretPosition, 0, _foregroundLastText.Length);
                }
            }

            // While the foreground field is focused, only the text-edit handler and Confirm/Cancel
            // run; button navigation is skipped.
            if (IsForegroundEditing())
            {
                HandleForegroundTextEdit();
                if (InputHelper.Confirm) CommitForegroundTextEdit();
                else if (InputHelper.Cancel) CancelForegroundTextEdit();
                return true;
            }

            // The first announcement speaks the panel's non-button text, such as a confirmation
            // message, then the first button.
            if (!_foregroundAnnounced)
            {
                _foregroundAnnounced = true;
                string text = GameTextReader.GetVisibleNonButtonText(panel.gameObject);
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
                AnnounceForegroundCurrent();
            }
            // A panel without usable buttons still swallows input so the main list stays frozen
            // beneath it.
            if (_foregroundButtons.Count == 0) return true;

            if (InputHelper.NavDown || InputHelper.NavRight)
            {
                // Wraps around: with 3 buttons, index 2 moves to (2+1)%3 = 0, and moving back from
                // 0 gives (0+3-1)%3 = 2.
                _foregroundIndex = (_foregroundIndex + 1) % _foregroundButtons.Count;
                AnnounceForegroundCurrent();
            }
            else if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                _foregroundIndex = (_foregroundIndex + _foregroundButtons.Count - 1) % _foregroundButtons.Count;
                AnnounceForegroundCurrent();
            }
            else if (InputHelper.Confirm)
            {
                ActivateForegroundCurrent();
                // Activation may close the panel or change the listing, so the main list is
                // refreshed on the next frame.
                _refreshAfterFrame = Time.frameCount + 1;
            }
            else if (InputHelper.Cancel)
            {
                // The context menu is closed through its own Hide method; other panels are
                // dismissed by clicking their cancel-like button.
                if (_foregroundPanel is FileBrowserContextMenu)
                {
                    InvokeForegroundHide(_foregroundPanel);
                    _refreshAfterFrame = Time.frameCount + 1;
                }
                else
                {
                    Selectable cancel = FindForegroundCancel();
                    if (cancel != null) { ActivateSelectable(cancel); _refreshAfterFrame = Time.frameCount + 1; }
                }
            }
            return true;
        }

        /// <summary>
        /// Panels are checked in a fixed order and the first one active in the hierarchy wins, so a
        /// confirmation panel takes precedence over a context menu if both are showing.
        /// </summary>
        private Component FindForegroundPanel()
        {
            foreach (string field in new[] { "fileOperationConfirmationPanel", "accessRestrictedPanel", "contextMenu", "renameItem" })
            {
                FieldInfo info = typeof(FileBrowser).GetField(field, Flags);
                Component component = info != null ? info.GetValue(_browser) as Component : null;
                if (component != null && component.gameObject.activeInHierarchy) return component;
            }
            return null;
        }

        /// <summary>
        /// The spoken label falls back in steps: visible text, then tooltip or image description,
        /// then a localized name for known context-menu buttons.
        /// </summary>
        private void AnnounceForegroundCurrent()
        {
            if (_foregroundIndex < 0 || _foregroundIndex >= _foregroundButtons.Count) return;
            Selectable selectable = _foregroundButtons[_foregroundIndex];
            string text = GameTextReader.GetTextInChildren(selectable.gameObject);
            if (string.IsNullOrEmpty(text) && selectable is Button button)
            {
                text = ImageButtonReader.FindTooltipText(button) ?? ImageButtonReader.Describe(button);
                if (string.IsNullOrEmpty(text)) text = DescribeFileBrowserForegroundButton(button);
            }
            if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
        }

        /// <summary>
        /// Input fields switch to edit mode with a text and caret snapshot for diffing; every other
        /// selectable is activated directly.
        /// </summary>
        private void ActivateForegroundCurrent()
        {
            if (_foregroundIndex < 0 || _foregroundIndex >= _foregroundButtons.Count) return;
            Selectable selectable = _foregroundButtons[_foregroundIndex];
            InputField field = selectable as InputField;
            if (field != null)
            {
                field.Select();
                field.ActivateInputField();
                _foregroundEditing = field;
                _foregroundLastText = field.text ?? string.Empty;
                _foregroundOriginalText = _foregroundLastText;
                _foregroundLastCaret = Mathf.Clamp(field.caretPosition, 0, _foregroundLastText.Length);
            }
            else ActivateSelectable(selectable);
        }

        /// <summary>
        /// Editing ends silently if the field loses focus or is deactivated by other means, and the
        /// next frame treats the panel as buttons again.
        /// </summary>
        private bool IsForegroundEditing()
        {
            return _foregroundEditing != null && _foregroundEditing.gameObject.activeInHierarchy && _foregroundEditing.isFocused;
        }

        /// <summary>
        /// Speaks what each key did to the field: Home and End give the boundary and the current
        /// line, vertical keys the line, left and right the character at the caret, deletions the
        /// removed text, and any other change the inserted text.
        /// </summary>
        private void HandleForegroundTextEdit()
        {
            if (_foregroundEditing == null) return;
            string value = _foregroundEditing.text ?? string.Empty;
            int caret = Mathf.Clamp(_foregroundEditing.caretPosition, 0, value.Length);
            // For a rename panel, _foregroundAnnounced is still false on entry, so the filename
            // and its current text are spoken once before any edits.
            if (!_foregroundAnnounced)
            {
                _foregroundAnnounced = true;
                ScreenReader.SayQueued(Join(Loc.Get("filebrowser_filename"), GameTextReader.StripRichText(value)));
            }
            bool control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            if (Input.GetKeyDown(KeyCode.Home))
            {
                Say(control ? Loc.Get("input_start_of_document") : Loc.Get("input_start_of_line"));
                Say(CurrentLine(value, caret));
            }
            else if (Input.GetKeyDown(KeyCode.End))
            {
                Say(control ? Loc.Get("input_end_of_document") : Loc.Get("input_end_of_line"));
                Say(CurrentLine(value, caret));
            }
            else if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.PageDown) ||
                     Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
                Say(CurrentLine(value, caret));
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
                Say(CaretCharacter(value, caret));
            else if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
            {
                // Compares the previous snapshot with the current text to find the deleted run;
                // see Difference for a worked example.
                string removed = Difference(_foregroundLastText ?? string.Empty, value, false);
                if (!string.IsNullOrEmpty(removed)) Say(removed);
            }
            else if (value != _foregroundLastText)
            {
                string added = Difference(_foregroundLastText ?? string.Empty, value, true);
                if (!string.IsNullOrEmpty(added)) Say(added);
            }
            // Snapshots are updated every frame so the next diff only covers the change made since
            // this frame.
            _foregroundLastText = value;
            _foregroundLastCaret = caret;
        }

        /// <summary>
        /// Releases focus without changing the text, so the panel's own handling of the finished
        /// edit applies; the main list is refreshed two frames later.
        /// </summary>
        private void CommitForegroundTextEdit()
        {
            if (_foregroundEditing == null) return;
            InputField field = _foregroundEditing;
            InputFieldFocus.Finish(field);
            _foregroundEditing = null;
            _foregroundLastText = null;
            _foregroundOriginalText = null;
            _refreshAfterFrame = Time.frameCount + 2;
        }

        /// <summary>
        /// Only the rename panel has its text restored to the original before focus is released;
        /// other foreground fields keep what was typed.
        /// </summary>
        private void CancelForegroundTextEdit()
        {
            if (_foregroundEditing == null) return;
            InputField field = _foregroundEditing;
            FileBrowserRenamedItem renameItem = _foregroundPanel as FileBrowserRenamedItem;
            if (renameItem != null) field.text = _foregroundOriginalText ?? string.Empty;
            InputFieldFocus.Finish(field);
            _foregroundEditing = null;
            _foregroundLastText = null;
            _foregroundOriginalText = null;
            _refreshAfterFrame = Time.frameCount + 2;
        }

        /// <summary>
        /// Maps context-menu buttons to localized names by matching them against the menu's private
        /// button fields; returns null for any other panel or unknown button.
        /// </summary>
        private string DescribeFileBrowserForegroundButton(Button button)
        {
            FileBrowserContextMenu menu = _foregroundPanel as FileBrowserContextMenu;
            if (menu == null || button == null) return null;
            if (IsMenuButton(menu, "selectAllButton", button)) return Loc.Get("filebrowser_select_all");
            if (IsMenuButton(menu, "deselectAllButton", button)) return Loc.Get("filebrowser_deselect_all");
            if (IsMenuButton(menu, "createFolderButton", button)) return Loc.Get("filebrowser_new_folder");
            if (IsMenuButton(menu, "deleteButton", button)) return Loc.Get("ui_delete");
            if (IsMenuButton(menu, "renameButton", button)) return Loc.Get("filebrowser_rename");
            return null;
        }

        private static bool IsMenuButton(FileBrowserContextMenu menu, string fieldName, Button button)
        {
            FieldInfo field = typeof(FileBrowserContextMenu).GetField(fieldName, Flags);
            // The object cast forces a reference comparison between the field's value and the
            // button.
            return field != null && field.GetValue(menu) == (object)button;
        }

        private static void InvokeForegroundHide(Component panel)
        {
            if (panel == null) return;
            MethodInfo hide = panel.GetType().GetMethod("Hide", Flags);
            if (hide != null) hide.Invoke(panel, null);
        }

        /// <summary>
        /// Prefers each panel's known dismiss button (noButton, okButton) when active and
        /// interactable, then falls back to matching trimmed, lower-cased button text against a
        /// fixed set of English and Chinese labels.
        /// </summary>
        private Selectable FindForegroundCancel()
        {
            if (_foregroundPanel is FileBrowserFileOperationConfirmationPanel)
            {
                FieldInfo f = typeof(FileBrowserFileOperationConfirmationPanel).GetField("noButton", Flags);
                Selectable s = f != null ? f.GetValue(_foregroundPanel) as Selectable : null;
                if (s != null && s.gameObject.activeInHierarchy && s.interactable) return s;
            }
            if (_foregroundPanel is FileBrowserAccessRestrictedPanel)
            {
                FieldInfo f = typeof(FileBrowserAccessRestrictedPanel).GetField("okButton", Flags);
                Selectable s = f != null ? f.GetValue(_foregroundPanel) as Selectable : null;
                if (s != null && s.gameObject.activeInHierarchy && s.interactable) return s;
            }
            foreach (Selectable selectable in _foregroundButtons)
            {
                string text = GameTextReader.GetTextInChildren(selectable.gameObject);
                if (string.IsNullOrEmpty(text)) continue;
                string normalized = text.Trim().ToLowerInvariant();
                if (normalized == "no" || normalized == "cancel" || normalized == "close" ||
                    normalized == "取消" || normalized == "否" || normalized == "关闭") return selectable;
            }
            return null;
        }

        /// <summary>
        /// Buttons are clicked and toggles flipped; other selectable types are left unchanged.
        /// </summary>
        private static void ActivateSelectable(Selectable selectable)
        {
            if (selectable is Button button) button.onClick.Invoke();
            else if (selectable is Toggle toggle) toggle.isOn = !toggle.isOn;
        }

        /// <summary>
        /// The cached browser is reused only while active; otherwise the static m_instance is
        /// re-read, and null is returned when it is missing or inactive.
        /// </summary>
        private FileBrowser ResolveBrowser()
        {
            // Never keep trusting an inactive cached reference.
            if (_browser != null && _browser.gameObject.activeInHierarchy) return _browser;
            FieldInfo field = typeof(FileBrowser).GetField("m_instance", Flags);
            _browser = field != null ? field.GetValue(null) as FileBrowser : null;
            return _browser != null && _browser.gameObject.activeInHierarchy ? _browser : null;
        }

        /// <summary>
        /// The order of the Add calls is the spoken navigation order. With keepCurrent, the item
        /// under the cursor is found again by its control references so the cursor stays on it
        /// across rebuilds.
        /// </summary>
        private void Rebuild(bool keepCurrent)
        {
            Item old = keepCurrent ? Current : null;
            _items.Clear();
            // With no browser the list stays empty, and Current returns null.
            if (_browser == null) return;

            AddButton("backButton", ItemKind.Back);
            AddButton("forwardButton", ItemKind.Forward);
            AddButton("upButton", ItemKind.Up);
            AddButton("moreOptionsButton", ItemKind.MoreOptions);
            AddQuickLinks();
            AddInput("pathInputField", ItemKind.Path);
            AddInput("searchInputField", ItemKind.Search);
            AddInput("filenameInputField", ItemKind.Filename);
            AddDropdown("filtersDropdown", ItemKind.Filter);
            AddToggle("showHiddenFilesToggle", ItemKind.HiddenFiles);
            AddFileEntries();
            AddButton("submitButton", ItemKind.Submit);
            AddButton("cancelButton", ItemKind.Cancel);

            if (old != null)
            {
                // An item matches only if every reference field is equal. FileEntry is a nullable
                // struct, so two items without an entry compare equal on that field.
                int found = _items.FindIndex(x => (x.QuickLink == old.QuickLink &&
                    x.Input == old.Input && x.Button == old.Button &&
                    x.FileEntry.Equals(old.FileEntry) && x.Dropdown == old.Dropdown && x.Toggle == old.Toggle));
                // If the old item is gone, the old index is clamped: with 5 items and _index 7 the
                // cursor lands on 4, and an empty list gives 0.
                _index = found >= 0 ? found : Mathf.Clamp(_index, 0, Mathf.Max(0, _items.Count - 1));
            }
            else _index = Mathf.Clamp(_index, 0, Mathf.Max(0, _items.Count - 1));
        }

        /// <summary>
        /// The Add helpers list only controls that are active in the hierarchy and interactable, so
        /// hidden or disabled toolbar buttons and fields are skipped.
        /// </summary>
        private void AddButton(string fieldName, ItemKind kind)
        {
            Button button = GetField<Button>(fieldName);
            if (button != null && button.gameObject.activeInHierarchy && button.interactable)
                _items.Add(new Item { Kind = kind, Button = button });
        }

        private void AddInput(string fieldName, ItemKind kind)
        {
            InputField input = GetField<InputField>(fieldName);
            if (input != null && input.gameObject.activeInHierarchy && input.interactable)
                _items.Add(new Item { Kind = kind, Input = input });
        }

        private void AddDropdown(string fieldName, ItemKind kind)
        {
            Dropdown dropdown = GetField<Dropdown>(fieldName);
            if (dropdown != null && dropdown.gameObject.activeInHierarchy && dropdown.interactable)
                _items.Add(new Item { Kind = kind, Dropdown = dropdown });
        }

        private void AddToggle(string fieldName, ItemKind kind)
        {
            Toggle toggle = GetField<Toggle>(fieldName);
            if (toggle != null && toggle.gameObject.activeInHierarchy && toggle.interactable)
                _items.Add(new Item { Kind = kind, Toggle = toggle });
        }

        /// <summary>
        /// Quick links need only be active; their interactable state is not checked.
        /// </summary>
        private void AddQuickLinks()
        {
            FieldInfo field = typeof(FileBrowser).GetField("allQuickLinks", Flags);
            System.Collections.IEnumerable links = field != null ? field.GetValue(_browser) as System.Collections.IEnumerable : null;
            if (links == null) return;
            foreach (object value in links)
            {
                FileBrowserQuickLink link = value as FileBrowserQuickLink;
                if (link != null && link.gameObject.activeInHierarchy)
                    _items.Add(new Item { Kind = ItemKind.QuickLink, QuickLink = link });
            }
        }

        /// <summary>
        /// File entries are listed in the order the browser stores them in validFileEntries; values
        /// that are not FileSystemEntry are skipped.
        /// </summary>
        private void AddFileEntries()
        {
            FieldInfo field = typeof(FileBrowser).GetField("validFileEntries", Flags);
            System.Collections.IEnumerable entries = field != null ? field.GetValue(_browser) as System.Collections.IEnumerable : null;
            if (entries == null) return;
            foreach (object value in entries)
                if (value is FileSystemEntry)
                    _items.Add(new Item { Kind = ItemKind.Entry, FileEntry = (FileSystemEntry)value });
        }

        /// <summary>
        /// Returns null when the field does not exist or holds a value of another type.
        /// </summary>
        private T GetField<T>(string fieldName) where T : class
        {
            FieldInfo field = typeof(FileBrowser).GetField(fieldName, Flags);
            return field != null ? field.GetValue(_browser) as T : null;
        }

        /// <summary>
        /// Rebuilds before moving so the cursor never lands on a stale control; wraps, so with 4
        /// items moving up from 0 gives (0-1+4)%4 = 3.
        /// </summary>
        private void Move(int direction)
        {
            Rebuild(true);
            if (_items.Count == 0) return;
            _index = (_index + direction + _items.Count) % _items.Count;
            AnnounceCurrent();
        }

        /// <summary>
        /// Null when the index is out of range, for example after the list has emptied.
        /// </summary>
        private Item Current
        {
            get { return _index >= 0 && _index < _items.Count ? _items[_index] : null; }
        }

        private void ActivateCurrent()
        {
            Item item = Current;
            if (item == null) return;
            // Text fields enter edit mode with a snapshot; the per-kind branches below trigger the
            // matching browser action.
            if (item.Kind == ItemKind.Path || item.Kind == ItemKind.Search || item.Kind == ItemKind.Filename)
            {
                item.Input.Select();
                item.Input.ActivateInputField();
                _editing = item.Input;
                _lastText = item.Input.text ?? string.Empty;
                _lastCaret = Mathf.Clamp(item.Input.caretPosition, 0, _lastText.Length);
            }
            else if (item.Kind == ItemKind.QuickLink)
            {
                // Any exception from the browser's selection handler is swallowed, and the refresh
                // is still scheduled.
                try { _browser.OnItemSelected(item.QuickLink, true); } catch { }
                _refreshAfterFrame = Time.frameCount + 1;
            }
            else if (item.Kind == ItemKind.Entry && item.FileEntry.HasValue)
                OpenEntryThroughNativeBrowser(item.FileEntry.Value);
            else if (item.Kind == ItemKind.Filter && item.Dropdown != null)
            {
                // Cycles forward through the filter options and wraps: with 3 options, value 2
                // becomes 0.
                item.Dropdown.value = (item.Dropdown.value + 1) % item.Dropdown.options.Count;
                Rebuild(true);
                AnnounceCurrent();
            }
            else if (item.Kind == ItemKind.HiddenFiles && item.Toggle != null)
            {
                item.Toggle.isOn = !item.Toggle.isOn;
                _refreshAfterFrame = Time.frameCount + 1;
            }
            else if (item.Button != null)
            {
                // Remaining buttons (back, forward, up, more options, submit, cancel) are clicked
                // and the list is rebuilt immediately rather than deferred.
                item.Button.onClick.Invoke();
                Rebuild(true);
                AnnounceCurrent();
            }
        }

        /// <summary>
        /// Directories are entered by setting the browser's CurrentPath property. Files are chosen
        /// by writing the name into the filename field and clicking submit when it is interactable.
        /// If either step throws, the method returns without scheduling a refresh.
        /// </summary>
        private void OpenEntryThroughNativeBrowser(FileSystemEntry entry)
        {
            if (_browser == null) return;
            try
            {
                if (entry.IsDirectory)
                {
                    if (_currentPathProperty == null)
                        _currentPathProperty = typeof(FileBrowser).GetProperty("CurrentPath", Flags);
                    if (_currentPathProperty != null) _currentPathProperty.SetValue(_browser, entry.Path, null);
                }
                else
                {
                    InputField filename = GetField<InputField>("filenameInputField");
                    if (filename != null) filename.text = entry.Name;
                    Button submit = GetField<Button>("submitButton");
                    if (submit != null && submit.interactable) submit.onClick.Invoke();
                }
            }
            catch { return; }
            _refreshAfterFrame = Time.frameCount + 1;
        }

        private void AnnounceCurrent()
        {
            Item item = Current;
            if (item == null) return;
            string text = null;
            // Toolbar buttons use fixed localized names, while text fields are read as a label
            // joined with their rich-text-stripped content.
            switch (item.Kind)
            {
                case ItemKind.Back: text = Loc.Get("filebrowser_back"); break;
                case ItemKind.Forward: text = Loc.Get("filebrowser_forward"); break;
                case ItemKind.Up: text = Loc.Get("filebrowser_up"); break;
                case ItemKind.MoreOptions: text = ReadButtonText(item.Button, "ui_options"); break;
                case ItemKind.QuickLink: text = item.QuickLink != null ? item.QuickLink.Name : null; break;
                case ItemKind.Path: text = Join(Loc.Get("filebrowser_path"), GameTextReader.StripRichText(item.Input.text)); break;
                case ItemKind.Search: text = Join(Loc.Get("filebrowser_search"), GameTextReader.StripRichText(item.Input.text)); break;
                case ItemKind.Filename: text = Join(Loc.Get("filebrowser_filename"), GameTextReader.StripRichText(item.Input.text)); break;
                case ItemKind.Filter: text = GameTextReader.GetDropdownValue(item.Dropdown); break;
                case ItemKind.HiddenFiles: text = GameTextReader.GetToggleState(item.Toggle, null); break;
                case ItemKind.Entry:
                    if (item.FileEntry.HasValue)
                    {
                        FileSystemEntry entry = item.FileEntry.Value;
                        text = entry.Name;
                        // Directories get a localized folder suffix so they can be told apart from
                        // files with the same name.
                        if (entry.IsDirectory) text = Join(text, Loc.Get("filebrowser_folder"));
                    }
                    break;
                case ItemKind.Submit: text = ReadButtonText(item.Button, "filebrowser_select"); break;
                case ItemKind.Cancel: text = ReadButtonText(item.Button, "ui_cancel"); break;
            }
            if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
        }

        /// <summary>
        /// Picks the first readable of the button's visible text and its tooltip, and otherwise
        /// returns the localized fallback key's text.
        /// </summary>
        private static string ReadButtonText(Button button, string fallbackKey)
        {
            string text = button != null ? GameTextReader.GetTextInChildren(button.gameObject) : null;
            if (IsReadable(text)) return text;
            text = button != null ? ImageButtonReader.FindTooltipText(button) : null;
            return IsReadable(text) ? text : Loc.Get(fallbackKey);
        }

        /// <summary>
        /// The field's kind comes from the current item; if the cursor is no longer on that field,
        /// it defaults to Path and no submit happens.
        /// </summary>
        private void CommitEditing()
        {
            if (_editing == null) return;
            InputField field = _editing;
            ItemKind kind = ItemKind.Path;
            Item item = Current;
            if (item != null && item.Input == field) kind = item.Kind;
            InputFieldFocus.Finish(field);
            _editing = null;
            // Confirming in the filename field also submits the dialog when the submit button is
            // present and interactable.
            if (kind == ItemKind.Filename)
            {
                Item submit = _items.Find(x => x.Kind == ItemKind.Submit);
                if (submit != null && submit.Button != null && submit.Button.interactable) submit.Button.onClick.Invoke();
            }
            Rebuild(true);
            AnnounceCurrent();
        }

        private bool IsEditing()
        {
            // Focus, not just a non-null _editing, decides whether keys go to the field.
            return _editing != null && _editing.isFocused;
        }

        /// <summary>
        /// Uses the same key-to-speech mapping as the foreground edit handler, but with the
        /// main-list text snapshot.
        /// </summary>
        private void AnnounceEditingChange()
        {
            string value = _editing.text ?? string.Empty;
            int caret = Mathf.Clamp(_editing.caretPosition, 0, value.Length);
            bool control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            if (Input.GetKeyDown(KeyCode.Home))
            {
                Say(control ? Loc.Get("input_start_of_document") : Loc.Get("input_start_of_line"));
                Say(CurrentLine(value, caret));
            }
            else if (Input.GetKeyDown(KeyCode.End))
            {
                Say(control ? Loc.Get("input_end_of_document") : Loc.Get("input_end_of_line"));
                Say(CurrentLine(value, caret));
            }
            else if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.PageDown) ||
                     Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                Say(CurrentLine(value, caret));
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                Say(CaretCharacter(value, caret));
            }
            else if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
            {
                string removed = Difference(_lastText ?? string.Empty, value, false);
                if (!string.IsNullOrEmpty(removed)) Say(removed);
            }
            else if (value != _lastText)
            {
                string added = Difference(_lastText ?? string.Empty, value, true);
                if (!string.IsNullOrEmpty(added)) Say(added);
            }
            _lastText = value;
            _lastCaret = caret;
        }

        /// <summary>
        /// Examples: ("Path", "") gives "Path"; ("Folder", "folder") gives "Folder"; ("Path", "C:")
        /// gives "Path: C:".
        /// </summary>
        private static string Join(string a, string b)
        {
            if (string.IsNullOrEmpty(a)) return b;
            if (string.IsNullOrEmpty(b) || string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) return a;
            return a + ": " + b;
        }

        private static bool IsReadable(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            string text = value.Trim();
            // Internal Unity/game object names and localization keys are never
            // useful verbal identifiers for a blind player.
            return !text.Equals("Button", StringComparison.OrdinalIgnoreCase) &&
                !text.StartsWith("btn", StringComparison.OrdinalIgnoreCase) &&
                !text.StartsWith("txt_", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Empty values are spoken as the localized "empty" text; carriage returns are dropped and
        /// line feeds become spaces, so multi-line text is spoken as one phrase.
        /// </summary>
        private static void Say(string value)
        {
            ScreenReader.SayQueued(string.IsNullOrEmpty(value) ? Loc.Get("input_empty") : value.Replace("\r", "").Replace("\n", " "));
        }

        /// <summary>
        /// Returns the line that contains the caret. For "ab\ncd": caret 3 finds '\n' at 2, so
        /// start is 3, no next '\n', so end is 5, giving "cd"; caret 2 finds no earlier '\n' and
        /// the next one at 2, giving "ab".
        /// </summary>
        private static string CurrentLine(string value, int caret)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // caret - 1 makes a caret just after '\n' still count as the start of the next line.
            // At caret 0 nothing precedes it, so the line starts at 0.
            int previous = caret > 0 ? value.LastIndexOf('\n', caret - 1) : -1;
            int next = value.IndexOf('\n', caret);
            int start = previous < 0 ? 0 : previous + 1;
            int end = next < 0 ? value.Length : next;
            return value.Substring(start, end - start);
        }

        /// <summary>
        /// Speaks the character just after the caret: for "abc", caret 1 gives "b", caret 0 gives
        /// start of line, and caret 3 gives end of line.
        /// </summary>
        private static string CaretCharacter(string value, int caret)
        {
            if (string.IsNullOrEmpty(value)) return Loc.Get("input_empty");
            caret = Mathf.Clamp(caret, 0, value.Length);
            if (caret == 0) return Loc.Get("input_start_of_line");
            // A caret right after a line feed sits at the start of the next line, so no character
            // is read there.
            if (caret > 0 && value[caret - 1] == '\n') return Loc.Get("input_start_of_line");
            if (caret < value.Length && value[caret] != '\n' && value[caret] != '\r')
                return value[caret].ToString();
            return Loc.Get("input_end_of_line");
        }

        /// <summary>
        /// Strips the common prefix and then the common suffix, and returns the middle of the
        /// chosen string. "cat" to "cart": the prefix "ca" gives start 2, the suffix "t" gives end
        /// 1, and the added length 4-2-1 = 1 gives "r"; with added false the same pair yields null.
        /// </summary>
        private static string Difference(string before, string after, bool added)
        {
            int start = 0;
            int min = Mathf.Min(before.Length, after.Length);
            while (start < min && before[start] == after[start]) start++;
            int end = 0;
            // The suffix scan is bounded by what remains after the prefix, so prefix and suffix
            // never overlap, for example when a doubled letter is typed.
            int oldRemaining = before.Length - start;
            int newRemaining = after.Length - start;
            while (end < oldRemaining && end < newRemaining &&
                   before[before.Length - 1 - end] == after[after.Length - 1 - end]) end++;
            int length = (added ? after.Length : before.Length) - start - end;
            return length > 0 ? (added ? after : before).Substring(start, length) : null;
        }

        /// <summary>
        /// Also clears _browser, so the next ResolveBrowser call re-reads the static instance.
        /// </summary>
        private void ResetTransient()
        {
            _items.Clear();
            _index = 0;
            _announced = false;
            _editing = null;
            _lastText = null;
            _lastCaret = 0;
            _refreshAfterFrame = -1;
            _currentPathProperty = null;
            _foregroundPanel = null;
            _foregroundButtons.Clear();
            _foregroundIndex = 0;
            _foregroundAnnounced = false;
            _foregroundEditing = null;
            _foregroundLastText = null;
            _foregroundOriginalText = null;
            _foregroundLastCaret = 0;
            _browser = null;
        }

        /// <summary>
        /// Declaration order has no effect on navigation; the call order in Rebuild sets that.
        /// </summary>
        private enum ItemKind
        {
            Back, Forward, Up, MoreOptions, QuickLink, Path, Search, Filename,
            Filter, HiddenFiles, Entry, Submit, Cancel
        }

        /// <summary>
        /// Each item sets only the control field its kind needs and leaves the others null; Rebuild
        /// compares all of them to find the same item again.
        /// </summary>
        private sealed class Item
        {
            public ItemKind Kind;
            public Button Button;
            public InputField Input;
            public FileBrowserItem QuickLink;
            public FileSystemEntry? FileEntry;
            public Dropdown Dropdown;
            public Toggle Toggle;
        }
    }
}
