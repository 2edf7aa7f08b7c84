/*
 * Gives the Steam Workshop uploader screen keyboard navigation and screen-reader speech.
 * HandleInput returns false, after calling Reset, when no uploader exists or its main window is
 * inactive. Otherwise it claims the input and checks the surfaces in a fixed priority: the
 * user-error popup, then the confirmation popup, then the result and loading popups, and last the
 * main window or the update window. For either window it rebuilds a flat row list on every call
 * from the uploader's private fields, read through reflection. It speaks each row's label and
 * value, and either calls an uploader method or focuses an input field whose edits ObserveInput
 * echoes until the edit is submitted or cancelled. _lastSurface records which surface was last
 * announced, so each surface's text is spoken once when it appears.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    // Accessible SteamWorkshopUploader and its Update Existing Chart page.
    internal sealed class WorkshopUploaderHandler
    {
        /// <summary>
        /// One kind per navigable row. ActivateCurrent's switch dispatches on the plain action rows
        /// only. Title, Description, Youtube, Visibility, UpdateItem and ChangeNote rows carry an
        /// Input or Dropdown, and those controls are handled before the switch is reached.
        /// </summary>
        private enum ActionKind
        {
            ContentFolder,
            Thumbnail,
            Title,
            Description,
            Youtube,
            Visibility,
            Mature,
            Upload,
            OpenUpdate,
            Close,
            UpdateFolder,
            UpdateItem,
            ChangeNote,
            UpdateUpload,
            CloseUpdate
        }

        /// <summary>
        /// One navigable row. AddInput sets Input and AddDropdown sets Dropdown, while AddAction
        /// leaves both null, so at most one control is set. Label is already localized or read from
        /// the scene; the row's value is appended only when it is announced.
        /// </summary>
        private sealed class Item
        {
            public ActionKind Action;
            public InputField Input;
            public Dropdown Dropdown;
            public string Label;
        }

        /// <summary>
        /// Limits the reflection lookups in Get to non-public instance fields, so a public field of
        /// the same name would not be found.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Cached by GetUploader. Unity's overloaded null check makes a destroyed uploader compare
        /// as null, which causes a fresh search.
        /// </summary>
        private SteamWorkshopUploader _uploader;
        private readonly List<Item> _items = new List<Item>();
        /// <summary>
        /// Position in _items. It is kept across the per-call rebuilds and clamped in HandleInput.
        /// If the list shrinks from 10 rows to 9 while the index is 9, focus moves to the new last
        /// row.
        /// </summary>
        private int _index;
        /// <summary>
        /// Whether the current window's title and row have been spoken. It is cleared whenever a
        /// surface opens, closes or is committed, so the next call announces again.
        /// </summary>
        private bool _announced;

        /// <summary>
        /// The field ActivateCurrent focused for editing. While it reports isFocused, HandleInput
        /// sends the keys to ObserveInput instead of row navigation.
        /// </summary>
        private InputField _editing;
        /// <summary>
        /// Text seen on the previous ObserveInput call. It is diffed against the current text to
        /// speak what was inserted or deleted.
        /// </summary>
        private string _lastText;
        private int _lastCaret;
        /// <summary>
        /// Name of the surface last announced: "main", "update", "usererror", "confirm", "loading",
        /// or a result popup kind. Each handler compares against it so that a surface's text is
        /// spoken only on entry.
        /// </summary>
        private string _lastSurface;

        // Buttons of the currently shown result popup.
        private readonly List<Button> _resultButtons = new List<Button>();
        /// <summary>
        /// The focused result button, matched by identity across rebuilds. _resultIndex is its
        /// position in the sorted _resultButtons.
        /// </summary>
        private Button _resultFocused;
        private int _resultIndex;
        /// <summary>
        /// Whether the focused result button has been spoken since the popup finished animating in.
        /// </summary>
        private bool _resultAnnounced;

        // True while the uploader surface shown by the native code is active.
        public bool IsOpen
        {
            // Only the main window object is checked. A missing uploader makes Get return null, so
            // this yields false rather than throwing.
            get
            {
                SteamWorkshopUploader uploader = GetUploader();
                GameObject full = Get<GameObject>(uploader, "fullwindow_obj");
                return full != null && full.activeInHierarchy;
            }
        }

        /// <summary>
        /// A false return lets other handlers act. A true return means this handler took the call's
        /// input even when it did nothing. Popups are checked before the window so that a modal on
        /// top receives the keys.
        /// </summary>
        public bool HandleInput()
        {
            SteamWorkshopUploader uploader = GetUploader();
            if (uploader == null || !IsOpen)
            {
                Reset();
                return false;
            }

            if (HandleUserError(uploader)) return true;
            if (HandleConfirmationSurface(uploader)) return true;
            if (HandleResultSurface(uploader)) return true;

            // The update page's active state selects which object and CanvasGroup stand for the
            // visible window.
            bool update = Active(uploader, "updatewindow_gameobject");
            GameObject surface = update
                ? Get<GameObject>(uploader, "updatewindow_gameobject")
                : Get<GameObject>(uploader, "fullwindow_obj");
            if (surface == null) return true;
            // Do not rebuild while the surface is hidden or still animating.
            if (!SurfaceReady(
                    surface,
                    update
                        ? Get<CanvasGroup>(uploader, "updatewindow_canvasgroup")
                        : Get<CanvasGroup>(uploader, "fullwindow_bg")))
            {
                // A Cancel pressed during a transition is consumed here so it does not close
                // anything once the window settles.
                ConsumeCancel();
                return true;
            }

            // Rebuilt on every call, so rows appear and vanish as the native buttons change state.
            // For example, Upload is listed only while btn_submit is interactable.
            BuildItems(uploader, update);
            if (_items.Count == 0) return true;
            _index = Mathf.Clamp(_index, 0, _items.Count - 1);

            // If focus left the field some other way, _editing is dropped below and navigation
            // resumes.
            if (_editing != null && _editing.isFocused)
            {
                ObserveInput(uploader, _editing);
                return true;
            }
            _editing = null;

            // Runs on the first call and on every switch between the main and update pages. The
            // window text is queued before the current row; _index is not reset here, only clamped
            // above.
            if (!_announced || _lastSurface != (update ? "update" : "main"))
            {
                _announced = true;
                _lastSurface = update ? "update" : "main";
                string title = GameTextReader.GetVisibleNonButtonText(surface);
                if (!string.IsNullOrEmpty(title)) ScreenReader.SayQueued(title);
                AnnounceCurrent();
            }

            // Dropdowns use Left/Right for values.
            if (_items[_index].Dropdown != null && (InputHelper.NavLeft || InputHelper.NavRight))
            {
                Dropdown dropdown = _items[_index].Dropdown;
                int count = dropdown.options != null ? dropdown.options.Count : 0;
                if (count > 0)
                {
                    int next = dropdown.value + (InputHelper.NavRight ? 1 : -1);
                    // Wraps in both directions. With 3 options, value 0 plus Left gives -1, and
                    // ((-1 % 3) + 3) % 3 = 2, the last option.
                    dropdown.value = ((next % count) + count) % count;
                    AnnounceCurrent();
                }
            }
            else if (InputHelper.NavDown || InputHelper.NavRight)
            {
                // Wraps forward. With 5 rows, index 4 becomes 0.
                _index = (_index + 1) % _items.Count;
                AnnounceCurrent();
            }
            else if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                // Adding Count before the modulo keeps the result non-negative. With 5 rows, index
                // 0 becomes (0 + 4) % 5 = 4.
                _index = (_index + _items.Count - 1) % _items.Count;
                AnnounceCurrent();
            }
            else if (InputHelper.Confirm)
            {
                ActivateCurrent(uploader);
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume())
            {
                // These buttons invoke the native animated close methods.
                if (update) uploader.closeUpdateWindow(); else uploader.openWorkshopUploader(false);
                // Cleared so that whatever surface is shown after the close is announced.
                _announced = false;
            }
            return true;
        }

        private SteamWorkshopUploader GetUploader()
        {
            // FindObjectOfType returns the first active instance, or null when none exists. The
            // null is passed through and makes HandleInput call Reset.
            if (_uploader == null) _uploader = Object.FindObjectOfType<SteamWorkshopUploader>();
            return _uploader;
        }

        /// <summary>
        /// Speaks the popup text on entry, even before the popup finishes animating. It clears
        /// _announced so the window beneath is announced again after dismissal. Confirm and Cancel
        /// both call hidePopupUserError.
        /// </summary>
        private bool HandleUserError(SteamWorkshopUploader uploader)
        {
            GameObject go = Get<GameObject>(uploader, "popup_usererror_go");
            if (go == null || !go.activeInHierarchy) return false;
            CanvasGroup group = Get<CanvasGroup>(uploader, "popup_usererror_cg");
            if (_lastSurface != "usererror")
            {
                _lastSurface = "usererror";
                _announced = false;
                string text = GameTextReader.GetVisibleNonButtonText(go);
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
            }
            // Readiness is checked after the announcement, so speech starts while keys are still
            // held back.
            if (!SurfaceReady(go, group))
            {
                ConsumeCancel();
                return true;
            }
            if (InputHelper.Confirm || (InputHelper.Cancel && EscapeGuard.Consume()))
                uploader.hidePopupUserError();
            return true;
        }

        /// <summary>
        /// The message is read from the card object when it exists, otherwise from the holder, and
        /// readiness is judged on the same object. Confirm accepts and Cancel declines, each
        /// through the uploader's own click method.
        /// </summary>
        private bool HandleConfirmationSurface(SteamWorkshopUploader uploader)
        {
            GameObject holder = Get<GameObject>(uploader, "confirm_gameobject");
            if (holder == null || !holder.activeInHierarchy) return false;
            GameObject card = Get<GameObject>(uploader, "popup_confirm_gameobject");
            CanvasGroup group = Get<CanvasGroup>(uploader, "confirm_canvasgroup");
            if (_lastSurface != "confirm")
            {
                _lastSurface = "confirm";
                string text = card != null ? GameTextReader.GetVisibleNonButtonText(card) : GameTextReader.GetVisibleNonButtonText(holder);
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
            }
            if (!SurfaceReady(card ?? holder, group))
            {
                ConsumeCancel();
                return true;
            }
            if (InputHelper.Confirm) uploader.clickConfirmConfirm();
            else if (InputHelper.Cancel && EscapeGuard.Consume()) uploader.clickConfirmCancel();
            return true;
        }

        /// <summary>
        /// The first active popup in the order agreement, error, updated, congrats wins. With no
        /// popup, an active loading overlay still takes input and swallows Cancel. Only when
        /// neither is active does the method return false and let the window be handled.
        /// </summary>
        private bool HandleResultSurface(SteamWorkshopUploader uploader)
        {
            GameObject loading = Get<GameObject>(uploader, "loading_gameobject");
            GameObject[] candidates =
            {
                Get<GameObject>(uploader, "popup_agreement_gameobject"),
                Get<GameObject>(uploader, "popup_error_gameobject"),
                Get<GameObject>(uploader, "popup_congrats_update_gameobject"),
                Get<GameObject>(uploader, "popup_congrats_gameobject")
            };
            GameObject popup = null;
            string kind = "loading";
            if (candidates[0] != null && candidates[0].activeInHierarchy) { popup = candidates[0]; kind = "agreement"; }
            else if (candidates[1] != null && candidates[1].activeInHierarchy) { popup = candidates[1]; kind = "error"; }
            else if (candidates[2] != null && candidates[2].activeInHierarchy) { popup = candidates[2]; kind = "updated"; }
            else if (candidates[3] != null && candidates[3].activeInHierarchy) { popup = candidates[3]; kind = "congrats"; }
            if (popup == null || !popup.activeInHierarchy)
            {
                if (loading != null && loading.activeInHierarchy)
                {
                    if (_lastSurface != "loading")
                    {
                        _lastSurface = "loading";
                        string text = GameTextReader.GetVisibleNonButtonText(loading);
                        if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
                    }
                    ConsumeCancel();
                    return true;
                }
                return false;
            }

            // Entering a different popup kind drops the previous button list and focus, and speaks
            // the popup's body text once.
            if (_lastSurface != kind)
            {
                _lastSurface = kind;
                _resultButtons.Clear();
                _resultFocused = null;
                _resultIndex = 0;
                _resultAnnounced = false;
                string text = GameTextReader.GetVisibleNonButtonText(popup);
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
            }

            // Hold input while the popup animates in.
            if (popup.transform.localScale.x < 0.95f || popup.transform.localScale.y < 0.95f)
            {
                _resultButtons.Clear();
                _resultFocused = null;
                _resultAnnounced = false;
                ConsumeCancel();
                return true;
            }
            // Rebuilt on every call, so buttons that become active later join the list.
            RebuildResultButtons(popup, kind);
            if (_resultButtons.Count > 0)
            {
                if (!_resultAnnounced)
                {
                    _resultAnnounced = true;
                    AnnounceResultButton();
                }
                if (InputHelper.NavDown || InputHelper.NavRight)
                {
                    _resultIndex = (_resultIndex + 1) % _resultButtons.Count;
                    _resultFocused = _resultButtons[_resultIndex];
                    AnnounceResultButton();
                }
                else if (InputHelper.NavUp || InputHelper.NavLeft)
                {
                    _resultIndex = (_resultIndex + _resultButtons.Count - 1) % _resultButtons.Count;
                    _resultFocused = _resultButtons[_resultIndex];
                    AnnounceResultButton();
                }
                else if (InputHelper.Confirm)
                {
                    Button button = _resultButtons[_resultIndex];
                    // The button's onClick is invoked directly; it is never selected through the
                    // EventSystem.
                    if (button != null && button.interactable) button.onClick.Invoke();
                }
                else if (InputHelper.Cancel && EscapeGuard.Consume())
                {
                    // Every popup kind is closed through hideResultPopup.
                    InvokeResultClose(uploader, kind);
                }
                return true;
            }

            // Fallback used when the popup has no interactable button with a label: each kind maps
            // Confirm and Cancel straight to uploader methods.
            if (kind == "agreement")
            {
                if (InputHelper.Confirm) uploader.openWorkshopAgreement();
                else if (InputHelper.Cancel && EscapeGuard.Consume()) uploader.hideResultPopup();
            }
            else if (kind == "error" || kind == "updated")
            {
                if (InputHelper.Confirm || (InputHelper.Cancel && EscapeGuard.Consume()))
                    uploader.hideResultPopup();
            }
            else if (kind == "congrats")
            {
                // Congrats can be left only once its close button is active. Until then Cancel is
                // consumed so it has no effect.
                GameObject close = Get<GameObject>(uploader, "popup_congrats_closebutton");
                if (close != null && close.activeInHierarchy &&
                    (InputHelper.Confirm || (InputHelper.Cancel && EscapeGuard.Consume())))
                    uploader.hideResultPopup();
                else ConsumeCancel();
            }
            return true;
        }

        /// <summary>
        /// Collects buttons under the popup, including ones under inactive parents, then keeps only
        /// those that are active, interactable and labelled. They are sorted top to bottom by world
        /// y, then left to right by x: buttons at y 100 and y 50 order as 100 then 50. If the
        /// previously focused button is still present, focus follows it to its new index; otherwise
        /// the old index is clamped.
        /// </summary>
        private void RebuildResultButtons(GameObject popup, string kind)
        {
            Button previous = _resultFocused;
            _resultButtons.Clear();
            if (popup == null) return;
            Button[] raw = popup.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < raw.Length; i++)
            {
                Button button = raw[i];
                if (button == null || !button.gameObject.activeInHierarchy || !button.interactable) continue;
                // Skip buttons without a readable label.
                if (string.IsNullOrEmpty(ResultButtonLabel(button, kind))) continue;
                _resultButtons.Add(button);
            }
            _resultButtons.Sort(delegate (Button a, Button b)
            {
                int cmp = b.transform.position.y.CompareTo(a.transform.position.y);
                return cmp != 0 ? cmp : a.transform.position.x.CompareTo(b.transform.position.x);
            });
            int kept = previous != null ? _resultButtons.IndexOf(previous) : -1;
            // Mathf.Max keeps the clamp range valid for an empty list. With no buttons the index
            // becomes 0 and _resultFocused is set to null.
            _resultIndex = kept >= 0 ? kept : Mathf.Clamp(_resultIndex, 0, Mathf.Max(0, _resultButtons.Count - 1));
            _resultFocused = _resultButtons.Count > 0 ? _resultButtons[_resultIndex] : null;
        }

        private void AnnounceResultButton()
        {
            if (_resultFocused == null) return;
            // _lastSurface holds the popup kind here, because HandleResultSurface sets it before
            // any button is announced.
            string label = ResultButtonLabel(_resultFocused, _lastSurface);
            if (!string.IsNullOrEmpty(label)) ScreenReader.SayQueued(label);
        }

        /// <summary>
        /// Tries the visible child text first, then the tooltip, then a localized name taken from
        /// the button's persistent onClick method names. Only persistent listeners are visible to
        /// GetPersistentMethodName, so listeners added at runtime give no label. A null result
        /// makes RebuildResultButtons skip the button.
        /// </summary>
        private static string ResultButtonLabel(Button button, string kind)
        {
            if (button == null) return null;
            string label = GameTextReader.GetTextInChildren(button.gameObject);
            if (string.IsNullOrEmpty(label)) label = ImageButtonReader.FindTooltipText(button);
            if (!string.IsNullOrEmpty(label)) return label;
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                string method = button.onClick.GetPersistentMethodName(i);
                if (method == "viewItemOnWorkshop") return Loc.Get("workshop_upload_view_item");
                if (method == "openWorkshopAgreement" || method == "redirectToLegal")
                    return Loc.Get("workshop_upload_open_agreement");
                if (method == "hideResultPopup") return Loc.Get("ui_close");
            }
            return null;
        }

        private static void InvokeResultClose(SteamWorkshopUploader uploader, string kind)
        {
            if (uploader == null) return;
            uploader.hideResultPopup();
        }

        /// <summary>
        /// The order of the rows here is the navigation order. The update page lists folder, item,
        /// change note, the update upload row when its button is interactable, and close. On the
        /// main page, inputs and dropdowns are skipped when they are inactive or not interactable,
        /// and Upload, OpenUpdate and Close appear only when their native objects are usable.
        /// </summary>
        private void BuildItems(SteamWorkshopUploader uploader, bool update)
        {
            _items.Clear();
            if (update)
            {
                AddAction(ActionKind.UpdateFolder, "workshop_upload_update_folder");
                AddDropdown(ActionKind.UpdateItem, Get<Dropdown>(uploader, "field_itemid"), "workshop_upload_item");
                AddInput(ActionKind.ChangeNote, Get<InputField>(uploader, "field_changenote"), "workshop_upload_changenote");
                if (Interactable(Get<Button>(uploader, "btn_submitupdate")))
                    AddAction(ActionKind.UpdateUpload, "workshop_upload_update");
                AddAction(ActionKind.CloseUpdate, "ui_close");
                return;
            }

            AddAction(ActionKind.ContentFolder, "workshop_upload_content_folder");
            AddAction(ActionKind.Thumbnail, "workshop_upload_thumbnail");
            AddInput(ActionKind.Title, Get<InputField>(uploader, "field_itemtitle"), "workshop_upload_title");
            AddInput(ActionKind.Description, Get<InputField>(uploader, "field_itemdescription"), "workshop_upload_description");
            AddInput(ActionKind.Youtube, Get<InputField>(uploader, "field_youtube"), "workshop_upload_youtube");
            AddDropdown(ActionKind.Visibility, Get<Dropdown>(uploader, "field_visibility"), "workshop_upload_visibility");
            AddAction(ActionKind.Mature, "workshop_upload_mature");
            if (Interactable(Get<Button>(uploader, "btn_submit"))) AddAction(ActionKind.Upload, "workshop_upload_submit");
            GameObject open = Get<GameObject>(uploader, "btn_open_updatewindow");
            if (open != null && open.activeInHierarchy) AddAction(ActionKind.OpenUpdate, "workshop_upload_open_update");
            GameObject close = Get<GameObject>(uploader, "btn_close_primary");
            if (close != null && close.activeInHierarchy) AddAction(ActionKind.Close, "ui_close");
        }

        private void AddAction(ActionKind action, string label)
            => _items.Add(new Item { Action = action, Label = Loc.Get(label) });

        /// <summary>
        /// The label is taken from the scene when possible; the localized key is used as the
        /// fallback.
        /// </summary>
        private void AddInput(ActionKind action, InputField input, string fallback)
        {
            if (input != null && input.gameObject.activeInHierarchy && input.interactable)
                _items.Add(new Item { Action = action, Input = input, Label = LabelFor(input, fallback) });
        }

        private void AddDropdown(ActionKind action, Dropdown dropdown, string fallback)
        {
            if (dropdown != null && dropdown.gameObject.activeInHierarchy && dropdown.interactable)
                _items.Add(new Item { Action = action, Dropdown = dropdown, Label = LabelFor(dropdown, fallback) });
        }

        /// <summary>
        /// Speaks the label followed by the row's current value. Input rows use the field text,
        /// dropdowns use the selected option, Mature uses on or off, and the folder and thumbnail
        /// rows read separate path fields. An empty value leaves the label alone.
        /// </summary>
        private void AnnounceCurrent()
        {
            if (_index < 0 || _index >= _items.Count) return;
            Item item = _items[_index];
            string text = item.Label;
            if (item.Input != null)
            {
                string value = GameTextReader.StripRichText(item.Input.text ?? string.Empty);
                if (!string.IsNullOrEmpty(value)) text = Join(text, value);
            }
            else if (item.Dropdown != null && item.Dropdown.options != null &&
                     item.Dropdown.value >= 0 && item.Dropdown.value < item.Dropdown.options.Count)
            {
                // The bounds check above keeps a value of -1, or a value past the option list,
                // from indexing options.
                text = Join(text, item.Dropdown.options[item.Dropdown.value].text);
            }
            else if (item.Action == ActionKind.Mature)
            {
                // The mature state is taken from whether the mature_check object is active, not
                // from a stored flag.
                GameObject check = Get<GameObject>(GetUploader(), "mature_check");
                text = Join(text, check != null && check.activeInHierarchy ? Loc.Get("toggle_on") : Loc.Get("toggle_off"));
            }
            else if (item.Action == ActionKind.ContentFolder)
            {
                // DisplayValue returns null for a hidden or empty path field, so only the label is
                // spoken.
                string value = DisplayValue(Get<InputField>(GetUploader(), "field_trackfolder"));
                if (!string.IsNullOrEmpty(value)) text = Join(text, value);
            }
            else if (item.Action == ActionKind.Thumbnail)
            {
                string value = DisplayValue(Get<InputField>(GetUploader(), "field_previewimgpath"));
                if (!string.IsNullOrEmpty(value)) text = Join(text, value);
            }
            else if (item.Action == ActionKind.UpdateFolder)
            {
                string value = DisplayValue(Get<InputField>(GetUploader(), "field_updatefolder"));
                if (!string.IsNullOrEmpty(value)) text = Join(text, value);
            }

            if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
        }

        /// <summary>
        /// An input row is focused for editing, and its current text is captured so that the first
        /// diff in ObserveInput compares against it. A dropdown row only repeats its announcement.
        /// Every other row calls the matching uploader method, and rows that switch surfaces clear
        /// _announced.
        /// </summary>
        private void ActivateCurrent(SteamWorkshopUploader uploader)
        {
            if (_index < 0 || _index >= _items.Count) return;
            Item item = _items[_index];
            if (item.Input != null)
            {
                item.Input.Select();
                item.Input.ActivateInputField();
                _editing = item.Input;
                _lastText = item.Input.text ?? string.Empty;
                // Clamped so the stored caret always lies between 0 and the text length.
                _lastCaret = Mathf.Clamp(item.Input.caretPosition, 0, _lastText.Length);
                return;
            }
            if (item.Dropdown != null)
            {
                AnnounceCurrent();
                return;
            }

            switch (item.Action)
            {
                case ActionKind.ContentFolder: uploader.setContentPath(); break;
                case ActionKind.Thumbnail: uploader.setThumbnailPath(); break;
                // Announced again at once so the state read back from mature_check is heard.
                case ActionKind.Mature: uploader.toggleMatureContent(); AnnounceCurrent(); break;
                case ActionKind.Upload: uploader.clickUpload(); break;
                case ActionKind.OpenUpdate: uploader.openUpdateWindow(); _announced = false; break;
                case ActionKind.Close: uploader.openWorkshopUploader(false); _announced = false; break;
                case ActionKind.UpdateFolder: uploader.setUpdateContentPath(); break;
                case ActionKind.UpdateUpload: uploader.clickBtnUpdateUpload(); break;
                case ActionKind.CloseUpdate: uploader.closeUpdateWindow(); _announced = false; break;
            }
        }

        /// <summary>
        /// Keys are read straight from UnityEngine.Input in this priority: Home or End, vertical
        /// movement, horizontal movement, deletion, and finally any other text change such as
        /// typing or pasting.
        /// </summary>
        private void ObserveInput(SteamWorkshopUploader uploader, InputField input)
        {
            string text = input.text ?? string.Empty;
            int caret = Mathf.Clamp(input.caretPosition, 0, text.Length);
            if (Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.End))
                SayBoundary(text, caret, Input.GetKeyDown(KeyCode.Home));
            else if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.PageDown) ||
                     Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
                Say(CurrentLine(text, caret));
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
                Say(CaretCharacter(text, caret));
            else if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
            {
                // With added set to false, Difference returns the removed span. Going from "hello"
                // to "helo" gives "l".
                string deleted = Difference(_lastText ?? string.Empty, text, false);
                if (!string.IsNullOrEmpty(deleted)) Say(deleted);
            }
            else if (text != _lastText)
            {
                // Announce the changed range.
                string inserted = Difference(_lastText ?? string.Empty, text, true);
                if (!string.IsNullOrEmpty(inserted)) Say(inserted);
            }

            bool submit = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
            bool controlHeld = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            // Single-line fields submit on Enter. Multi-line fields need Ctrl+Enter, so plain
            // Enter can still insert a new line.
            if (submit && (input.lineType == InputField.LineType.SingleLine || controlHeld))
            {
                CommitInput(uploader, input);
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume())
            {
                // Leaving with Cancel calls no uploader parse method and leaves _announced
                // unchanged.
                InputFieldFocus.Finish(input);
                _editing = null;
            }

            // The snapshot is updated on every call, including after a commit, so each diff covers
            // only one call's change.
            _lastText = text;
            _lastCaret = caret;
        }

        /// <summary>
        /// Passes the committed field to the matching native handler: 0 for the title, 1 for the
        /// description, the URL parser for the YouTube field, and a progress check for the update
        /// fields. It then ends editing and clears _announced so the window and current row are
        /// spoken again.
        /// </summary>
        private void CommitInput(SteamWorkshopUploader uploader, InputField input)
        {
            InputField title = Get<InputField>(uploader, "field_itemtitle");
            InputField desc = Get<InputField>(uploader, "field_itemdescription");
            InputField youtube = Get<InputField>(uploader, "field_youtube");
            InputField updateFolder = Get<InputField>(uploader, "field_updatefolder");
            InputField changeNote = Get<InputField>(uploader, "field_changenote");
            if (input == title) uploader.parseItemDescText(0);
            else if (input == desc) uploader.parseItemDescText(1);
            else if (input == youtube) uploader.parseYoutubeURL();
            else if (input == updateFolder || input == changeNote) uploader.checkUpdateWindowProgress();
            InputFieldFocus.Finish(input);
            _editing = null;
            _announced = false;
        }

        private static bool Active(SteamWorkshopUploader u, string field)
        {
            GameObject go = Get<GameObject>(u, field);
            return go != null && go.activeInHierarchy;
        }

        private static bool Interactable(Button button)
            => button != null && button.gameObject.activeInHierarchy && button.interactable;

        /// <summary>
        /// Reads a named non-public field of SteamWorkshopUploader. It returns null when the field
        /// is missing or of another type, and also when reflection throws, as it does for a null
        /// uploader on an instance field. Callers treat null as "not shown".
        /// </summary>
        private static T Get<T>(SteamWorkshopUploader uploader, string field) where T : class
        {
            try
            {
                FieldInfo info = typeof(SteamWorkshopUploader).GetField(field, Flags);
                return info != null ? info.GetValue(uploader) as T : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// A surface counts as ready when it is active in the hierarchy, its CanvasGroup (if one is
        /// given) has alpha of at least 0.99, and both scale axes are at least 0.95. A pop-in at
        /// scale 0.9 is not ready yet.
        /// </summary>
        private static bool SurfaceReady(GameObject surface, CanvasGroup group)
        {
            if (surface == null || !surface.activeInHierarchy) return false;
            if (group != null && group.alpha < 0.99f) return false;
            return surface.transform.localScale.x >= 0.95f && surface.transform.localScale.y >= 0.95f;
        }

        /// <summary>
        /// Swallows Cancel while a surface cannot act on it.
        /// </summary>
        private static void ConsumeCancel() { if (InputHelper.Cancel) EscapeGuard.Consume(); }

        /// <summary>
        /// The control's own text is its value (an input's text, a dropdown's caption), so the label
        /// is searched for in the visible text of the objects beside it under its parent, then the
        /// localized fallback key.
        /// </summary>
        private static string LabelFor(Selectable selectable, string fallback)
        {
            string value = null;
            Transform parent = selectable.transform.parent;
            // Stops at the first sibling, in child order, that yields visible text. With no
            // parent, the loop is skipped and the fallback key is used.
            for (int i = 0; parent != null && i < parent.childCount && string.IsNullOrEmpty(value); i++)
                if (parent.GetChild(i) != selectable.transform) value = GameTextReader.GetVisibleNonButtonText(parent.GetChild(i).gameObject);
            return string.IsNullOrEmpty(value) ? Loc.Get(fallback) : value;
        }

        private static string DisplayValue(InputField input)
        {
            // Returns null for a hidden field or for text that is empty once stripped, so callers
            // can skip the value.
            if (input == null || !input.gameObject.activeInHierarchy) return null;
            string value = GameTextReader.StripRichText(input.text ?? string.Empty);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// Examples: ("Title", "Song") gives "Title: Song", ("Visibility", "visibility") gives
        /// "Visibility", and ("", "x") gives "x".
        /// </summary>
        private static string Join(string a, string b)
            => string.IsNullOrEmpty(a) ? b : (string.IsNullOrEmpty(b) || string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase) ? a : a + ": " + b);

        /// <summary>
        /// Empty text is spoken as the localized empty word. Carriage returns are removed and line
        /// feeds become spaces, so multi-line text is read as one line.
        /// </summary>
        private static void Say(string t)
            => ScreenReader.SayQueued(string.IsNullOrEmpty(t) ? Loc.Get("input_empty") : t.Replace("\r", "").Replace("\n", " "));

        /// <summary>
        /// With Ctrl held, the boundary is the document's start or end; otherwise it is the line's.
        /// The boundary name is followed by the current line.
        /// </summary>
        private static void SayBoundary(string text, int caret, bool start)
        {
            bool document = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            Say(Loc.Get(document ? (start ? "input_start_of_document" : "input_end_of_document")
                                 : (start ? "input_start_of_line" : "input_end_of_line")));
            Say(CurrentLine(text, caret));
        }

        /// <summary>
        /// Finds the newline before and after the caret. For "ab\ncd" with caret 4, prev is 2 and
        /// next is -1, giving Substring(3, 2), which is "cd". With caret 2, prev is -1 and next is
        /// 2, giving "ab".
        /// </summary>
        private static string CurrentLine(string text, int caret)
        {
            if (string.IsNullOrEmpty(text)) return Loc.Get("input_empty");
            caret = Mathf.Clamp(caret, 0, text.Length);
            int prev = caret > 0 ? text.LastIndexOf('\n', caret - 1) : -1;
            int next = text.IndexOf('\n', caret);
            return text.Substring(prev < 0 ? 0 : prev + 1, (next < 0 ? text.Length : next) - (prev < 0 ? 0 : prev + 1));
        }

        /// <summary>
        /// Speaks the character after the caret. For "ab", caret 1 gives "b" and caret 2 gives end
        /// of line. Caret 0, or a caret just after a newline, reports start of line even when a
        /// character follows.
        /// </summary>
        private static string CaretCharacter(string t, int c)
        {
            if (string.IsNullOrEmpty(t)) return Loc.Get("input_empty");
            c = Mathf.Clamp(c, 0, t.Length);
            return c == 0 || t[c - 1] == '\n' ? Loc.Get("input_start_of_line") : (c < t.Length && t[c] != '\n' && t[c] != '\r' ? t[c].ToString() : Loc.Get("input_end_of_line"));
        }

        /// <summary>
        /// Trims the common prefix, then a common suffix limited so it never overlaps the prefix,
        /// and returns the middle of after (added) or of before (removed). For "cat" to "cart":
        /// prefix 2, suffix 1, inserted length 4 - 2 - 1 = 1, giving "r". For "abc" to "axc" the
        /// added span is "x". It returns null when the texts are equal.
        /// </summary>
        private static string Difference(string before, string after, bool added)
        {
            int prefix = 0, limit = Mathf.Min(before.Length, after.Length);
            while (prefix < limit && before[prefix] == after[prefix]) prefix++;
            int suffix = 0, oldLeft = before.Length - prefix, newLeft = after.Length - prefix;
            while (suffix < oldLeft && suffix < newLeft && before[before.Length - 1 - suffix] == after[after.Length - 1 - suffix]) suffix++;
            int len = (added ? after.Length : before.Length) - prefix - suffix;
            return len > 0 ? (added ? after : before).Substring(prefix, len) : null;
        }

        /// <summary>
        /// Called when the uploader is missing or closed, so reopening starts at the first row and
        /// announces everything again.
        /// </summary>
        private void Reset()
        {
            _items.Clear();
            _index = 0;
            _announced = false;
            _editing = null;
            _lastText = null;
            _lastCaret = 0;
            _lastSurface = null;
            _resultButtons.Clear();
            _resultFocused = null;
            _resultIndex = 0;
            _resultAnnounced = false;
        }
    }
}
