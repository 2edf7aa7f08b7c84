/*
 * Gives screen-reader access to the save slot selection screen. It finds the SaveSlotController,
 * reads its private fields through reflection handles cached once, and drives it through its
 * public hover and click methods. Update speaks the screen title and current slot once, then stops
 * whenever the controller reports a save was clicked. Otherwise it watches the yes/no popup for
 * open and close edges and sends input either to the popup or to the slot list. The slot index,
 * delete-button focus and popup choice live only in this handler, and hoverBtn keeps the game's
 * highlight in step with them.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// Handles save slot selection screen (SaveSlotController).
    /// Announces selected slot number, content, and delete button.
    /// </summary>
    public class SaveSlotHandler
    {
        /// <summary>
        /// Set after the first title and slot announcement, so that intro plays once until Reset
        /// clears it.
        /// </summary>
        private bool _announced;
        /// <summary>
        /// Slot index in the range 0 to 2; every move wraps modulo 3.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// True when focus is on the current slot's delete button rather than the slot itself;
        /// ProcessInput only sets it for a slot with save data.
        /// </summary>
        private bool _onDeleteButton;
        /// <summary>
        /// Popup visibility seen on the previous frame; Update compares it with the live state to
        /// detect opening and closing.
        /// </summary>
        private bool _popupOpen;
        /// <summary>
        /// Set to 1 whenever the popup opens, so a Confirm pressed without moving picks no.
        /// </summary>
        private int _popupChoice;          // 0=yes, 1=no
        /// <summary>
        /// Set as soon as Confirm or Cancel is sent to the popup, so input is ignored until the
        /// popup is actually gone.
        /// </summary>
        private bool _popupClosing;

        /// <summary>
        /// Found lazily; while it is null the reflection handles below have not been cached.
        /// </summary>
        private SaveSlotController _controller;
        /// <summary>
        /// Each handle is resolved once in CacheReflection and is null if the name is not found;
        /// every reader checks for null or catches the failure.
        /// </summary>
        private FieldInfo _allsavesField;
        private FieldInfo _saveBoxesField;
        private FieldInfo _allTextLabelsField;
        private FieldInfo _allTextDataField;
        private FieldInfo _allEmptiesField;
        private FieldInfo _allDeleteButtonsField;
        private FieldInfo _fullyesnoField;
        private FieldInfo _popupPromptField;
        private FieldInfo _popupModeField;
        private FieldInfo _popupSaveIndexField;
        private FieldInfo _clickedSaveField;

        public void Update()
        {
            // The search repeats every frame until the controller exists, and the reflection cache
            // is filled only on the frame it is found.
            if (_controller == null)
            {
                _controller = Object.FindObjectOfType<SaveSlotController>();
                if (_controller == null) return;
                CacheReflection();
            }

            if (!_announced)
            {
                _announced = true;
                string marqueeTitle = ReadMarqueeTitle();
                ScreenReader.SayQueued(string.IsNullOrEmpty(marqueeTitle)
                    ? Loc.Get("saveslot_screen")
                    : marqueeTitle);
                AnnounceSlot();
            }

            // Once the game has begun acting on a clicked save, input and announcements stop so
            // they cannot interfere with its transition.
            if (NativeLeaving()) return;

            bool popupOpen = IsPopupOpen();
            // Opening resets the choice to no and clears the closing flag. Closing drops delete
            // focus and re-reads the slot, because a delete or new save may have changed what it
            // holds.
            if (popupOpen && !_popupOpen)
            {
                _popupOpen = true;
                _popupChoice = 1;
                _popupClosing = false;
                AnnouncePopup();
            }
            else if (!popupOpen && _popupOpen)
            {
                _popupOpen = false;
                _popupClosing = false;
                _onDeleteButton = false;
                AnnounceSlot();
            }

            if (_popupOpen)
            {
                if (!_popupClosing)
                    ProcessPopupInput();
            }
            else
            {
                ProcessInput();
            }
        }

        /// <summary>
        /// Reads the controller's clickedasave flag. A missing field, or any failure in reading or
        /// casting, counts as not leaving.
        /// </summary>
        private bool NativeLeaving()
        {
            try
            {
                return _clickedSaveField != null && (bool)_clickedSaveField.GetValue(_controller);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Public and non-public instance flags are needed because these fields are private.
        /// GetField returns null for an unknown name instead of throwing.
        /// </summary>
        private void CacheReflection()
        {
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            var type = typeof(SaveSlotController);
            _allsavesField = type.GetField("allsaves", flags);
            _saveBoxesField = type.GetField("saveboxes", flags);
            _allTextLabelsField = type.GetField("allTextLabels", flags);
            _allTextDataField = type.GetField("allTextData", flags);
            _allEmptiesField = type.GetField("allempties", flags);
            _allDeleteButtonsField = type.GetField("allDeleteButtons", flags);
            _fullyesnoField = type.GetField("fullyesnoobj", flags);
            _popupPromptField = type.GetField("popup_prompt_text", flags);
            _popupModeField = type.GetField("popup_mode", flags);
            _popupSaveIndexField = type.GetField("save_popup_interacting", flags);
            _clickedSaveField = type.GetField("clickedasave", flags);
        }

        /// <summary>
        /// Down and Right walk one sequence: slot, then that slot's delete button if it has data,
        /// then the next slot. For example, from slot 2 with data you reach its delete button, then
        /// slot (2+1)%3 = 0. Up and Left go from a delete button back to its own slot, and from a
        /// slot to the previous slot. Confirm clicks whichever of the two has focus.
        /// </summary>
        private void ProcessInput()
        {
            if (InputHelper.NavDown || InputHelper.NavRight)
            {
                if (_onDeleteButton)
                {
                    _onDeleteButton = false;
                    _currentIndex = (_currentIndex + 1) % 3;
                    _controller.hoverBtn(_currentIndex);
                    AnnounceSlot();
                }
                else
                {
                    if (HasSaveData(_currentIndex))
                    {
                        _onDeleteButton = true;
                        AnnounceDeleteButton();
                    }
                    else
                    {
                        _currentIndex = (_currentIndex + 1) % 3;
                        _controller.hoverBtn(_currentIndex);
                        AnnounceSlot();
                    }
                }
            }
            else if (InputHelper.NavUp || InputHelper.NavLeft)
            {
                if (_onDeleteButton)
                {
                    _onDeleteButton = false;
                    AnnounceSlot();
                }
                else
                {
                    // Adding 2 modulo 3 steps back without going negative: 0 becomes 2 and 2
                    // becomes 1.
                    _currentIndex = (_currentIndex + 2) % 3;
                    _onDeleteButton = false;
                    _controller.hoverBtn(_currentIndex);
                    AnnounceSlot();
                }
            }
            else if (InputHelper.Confirm)
            {
                if (_onDeleteButton)
                    _controller.clickDeleteSave(_currentIndex);
                else
                    _controller.clickBtn(_currentIndex);
            }
        }

        /// <summary>
        /// With two choices, any direction key flips between 0 (yes) and 1 (no) and speaks the new
        /// choice.
        /// </summary>
        private void ProcessPopupInput()
        {
            if (InputHelper.NavLeft || InputHelper.NavRight ||
                InputHelper.NavUp || InputHelper.NavDown)
            {
                _popupChoice = _popupChoice == 0 ? 1 : 0;
                AnnouncePopupChoice();
            }
            else if (InputHelper.Confirm)
            {
                // The closing flag is set before the click, so later frames ignore input until
                // IsPopupOpen reports the popup closed.
                _popupClosing = true;
                if (_popupChoice == 0)
                    _controller.clickConfirmInPopUp();
                else
                    _controller.clickCancelPopUp();
            }
            else if (InputHelper.Cancel)
            {
                _popupClosing = true;
                _controller.clickCancelPopUp();
            }
        }

        /// <summary>
        /// The popup counts as open only while fullyesnoobj is active in the hierarchy; a missing
        /// field means closed.
        /// </summary>
        private bool IsPopupOpen()
        {
            if (_fullyesnoField == null) return false;
            var popup = _fullyesnoField.GetValue(_controller) as GameObject;
            return popup != null && popup.activeInHierarchy;
        }

        /// <summary>
        /// Prefers a prompt built from the controller's localizer for the current popup_mode. If
        /// that yields nothing, it falls back to the rendered text of the prompt Text component.
        /// The current choice is queued after the prompt.
        /// </summary>
        private void AnnouncePopup()
        {
            var prompt = _popupPromptField?.GetValue(_controller) as Text;
            string promptText = ReadPopupPromptGameText();
            if (string.IsNullOrEmpty(promptText) && prompt != null)
                promptText = GameTextReader.GetText(prompt.gameObject);

            if (!string.IsNullOrEmpty(promptText))
                ScreenReader.SayQueued(promptText);
            AnnouncePopupChoice();
        }

        /// <summary>
        /// Tries the localized caption for the mode and choice first, then the visible text of the
        /// matching on-screen button.
        /// </summary>
        private void AnnouncePopupChoice()
        {
            string buttonText = ReadPopupButtonGameText();
            if (string.IsNullOrEmpty(buttonText))
                buttonText = ReadPopupButtonVisibleText();
            if (!string.IsNullOrEmpty(buttonText))
                ScreenReader.SayQueued(buttonText);
        }

        private string ReadPopupButtonGameText()
        {
            try
            {
                string mode = _popupModeField?.GetValue(_controller) as string;
                // Any popup_mode other than "deletesave", including null, uses the new-save keys.
                string key = mode == "deletesave"
                    ? (_popupChoice == 0 ? "saveslot_delete_yes" : "saveslot_delete_no")
                    : (_popupChoice == 0 ? "saveslot_new_yes" : "saveslot_new_no");
                return ReadControllerLocalizedText(key);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// For "newsave", the slot number is spliced 1-based between two localized parts:
        /// save_popup_interacting 0 gives part1 + "1" + part2. It returns null for an unknown mode,
        /// a missing part, or any failed read.
        /// </summary>
        private string ReadPopupPromptGameText()
        {
            try
            {
                string mode = _popupModeField?.GetValue(_controller) as string;
                if (mode == "deletesave")
                    return ReadControllerLocalizedText("saveslot_popup_delete");
                if (mode == "newsave")
                {
                    int saveIndex = (int)_popupSaveIndexField.GetValue(_controller);
                    string part1 = ReadControllerLocalizedText("saveslot_popup_new_01");
                    string part2 = ReadControllerLocalizedText("saveslot_popup_new_02");
                    if (!string.IsNullOrEmpty(part1) && !string.IsNullOrEmpty(part2))
                        return part1 + (saveIndex + 1) + part2;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// A localizer result is rejected when it is empty, equal to the key, starts with "Oops" or
        /// contains "missing". Otherwise rich-text tags are stripped before it is returned. It
        /// returns null when there is no controller or localizer, or when anything throws.
        /// </summary>
        private string ReadControllerLocalizedText(string key)
        {
            try
            {
                var controller = _controller;
                string localized = controller != null && controller.string_localizer != null
                    ? controller.string_localizer.getLocalizedText(key)
                    : null;
                if (!string.IsNullOrEmpty(localized) &&
                    localized != key &&
                    !localized.StartsWith("Oops") &&
                    !localized.Contains("missing"))
                {
                    return GameTextReader.StripRichText(localized);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// The field is looked up on every call with public instance flags only. _popupChoice
        /// indexes the array directly, so choice 0 reads element 0.
        /// </summary>
        private string ReadPopupButtonVisibleText()
        {
            try
            {
                var field = typeof(SaveSlotController).GetField(
                    "button_localizers",
                    BindingFlags.Public | BindingFlags.Instance);
                var locs = field?.GetValue(_controller) as UnityEngine.Localization.Components.LocalizeStringEvent[];
                if (locs != null && _popupChoice < locs.Length)
                    return GameTextReader.GetTextInChildren(locs[_popupChoice].gameObject);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Reads the title object's child text and collapses it with CollapseMarqueeText. It
        /// returns null when there is no controller.
        /// </summary>
        private string ReadMarqueeTitle()
        {
            return _controller != null
                ? GameTextReader.CollapseMarqueeText(
                    GameTextReader.GetTextInChildren(_controller.titletext))
                : null;
        }

        /// <summary>
        /// A slot has data when allsaves holds a non-null entry at that index. A missing array or
        /// an index past its end counts as empty.
        /// </summary>
        private bool HasSaveData(int index)
        {
            var saves = _allsavesField?.GetValue(_controller) as SavedCardCollection[];
            return saves != null && index < saves.Length && saves[index] != null;
        }

        /// <summary>
        /// Tries the delete button's child text first, then its tooltip, then a generated
        /// description. Nothing is spoken if all are empty or reading fails.
        /// </summary>
        private void AnnounceDeleteButton()
        {
            try
            {
                var deleteBtns = _allDeleteButtonsField?.GetValue(_controller) as GameObject[];
                if (deleteBtns != null && _currentIndex < deleteBtns.Length)
                {
                    string deleteText = GameTextReader.GetTextInChildren(deleteBtns[_currentIndex]);
                    if (string.IsNullOrEmpty(deleteText))
                    {
                        var deleteButton = deleteBtns[_currentIndex].GetComponent<Button>();
                        deleteText = ImageButtonReader.FindTooltipText(deleteButton)
                                  ?? ImageButtonReader.Describe(deleteButton);
                    }
                    if (!string.IsNullOrEmpty(deleteText))
                    {
                        ScreenReader.SayQueued(deleteText);
                        return;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// An empty slot speaks its title and the empty-placeholder text joined by ". ". A filled
        /// slot speaks the title followed by label and value pairs read from the save card.
        /// </summary>
        private void AnnounceSlot()
        {
            string slotTitle = ReadSlotTitle();

            if (!HasSaveData(_currentIndex))
            {
                string emptyText = ReadEmptySlotText();
                // When both parts exist the result is "title. empty text". Otherwise it is the
                // title if that is non-null, else the empty text.
                string text = string.IsNullOrEmpty(slotTitle) || string.IsNullOrEmpty(emptyText)
                    ? slotTitle ?? emptyText
                    : slotTitle + ". " + emptyText;
                if (!string.IsNullOrEmpty(text))
                    ScreenReader.SayQueued(text);
                return;
            }

            // Read save card text details
            var labels = _allTextLabelsField?.GetValue(_controller) as GameObject[];
            var data = _allTextDataField?.GetValue(_controller) as GameObject[];

            // If the label or data arrays are missing or too short for this slot, only the title
            // is spoken.
            if (labels == null || data == null || _currentIndex >= labels.Length ||
                _currentIndex >= data.Length)
            {
                ScreenReader.SayQueued(slotTitle);
                return;
            }

            string result = slotTitle;
            var slotLabels = labels[_currentIndex];
            var slotData = data[_currentIndex];
            if (slotLabels != null && slotData != null)
            {
                // Pairs are matched by child position up to the smaller child count. Each pair
                // where both texts are non-empty appends ". label value", giving, for example,
                // "title. label1 value1. label2 value2".
                int count = Mathf.Min(slotLabels.transform.childCount, slotData.transform.childCount);
                for (int i = 0; i < count; i++)
                {
                    string label = GameTextReader.GetText(slotLabels.transform.GetChild(i).gameObject);
                    string value = GameTextReader.GetText(slotData.transform.GetChild(i).gameObject);
                    if (!string.IsNullOrEmpty(label) && !string.IsNullOrEmpty(value))
                        result += ". " + label + " " + value;
                }
            }

            ScreenReader.SayQueued(result);
        }

        /// <summary>
        /// The spoken number is 1-based: index 0 passes 1 into the saveslot_select format.
        /// </summary>
        private string ReadSlotTitle()
        {
            return Loc.Get("saveslot_select", _currentIndex + 1);
        }

        private string ReadEmptySlotText()
        {
            try
            {
                var empties = _allEmptiesField?.GetValue(_controller) as GameObject[];
                if (empties != null && _currentIndex >= 0 && _currentIndex < empties.Length)
                    return GameTextReader.GetTextInChildren(empties[_currentIndex]);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Restores the defaults Update expects, including choice 1 for the popup. Clearing the
        /// controller makes the next Update search again, re-cache the reflection handles and
        /// repeat the intro.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _currentIndex = 0;
            _onDeleteButton = false;
            _popupOpen = false;
            _popupChoice = 1;
            _popupClosing = false;
            _controller = null;
        }
    }
}
