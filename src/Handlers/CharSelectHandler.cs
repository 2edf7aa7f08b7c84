/*
 * Gives screen-reader access to the character select screen by polling the game's
 * CharSelectController_new from Update and reading its private fields through reflection handles
 * cached once the controller is found. Outside the trombone workshop, left and right move between
 * sections, and up and down change the choice inside a section through the controller's own click
 * methods; each change is then re-read from the controller and spoken through ScreenReader. While
 * the workshop panel is active, input goes to a flat list of workshop items rebuilt every frame. A
 * text-edit mode speaks what is typed, deleted and moved over in the name field. Reset clears the
 * state so the next Update searches for a new controller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    /// <summary>
    /// The only link to the screen is _controller. Every other field is a cached FieldInfo, a
    /// mirror of a value read back from the controller, or workshop edit state.
    /// </summary>
    public class CharSelectHandler
    {
        /// <summary>
        /// Set once per controller, so the opening announcement plays a single time until Reset
        /// clears it.
        /// </summary>
        private bool _announced;
        /// <summary>
        /// The section that left and right cycle through. NextSection and PreviousSection skip
        /// Extras when it has no visible buttons and skip Workshop when it is unavailable.
        /// </summary>
        private Section _section = Section.Character;
        private CharSelectController_new _controller;
        /// <summary>
        /// These mirror the controller's chosen_puppet, chosen_color and chosen_soundpack values.
        /// SyncIndices refreshes them after every click, and comparing the value before and after a
        /// click shows whether the click took effect.
        /// </summary>
        private int _charIndex;
        private int _trombIndex;
        private int _sfxIndex;
        /// <summary>
        /// Tracked only here. SelectExtra changes it, and only after clicking a visible extras
        /// checkbox.
        /// </summary>
        private int _extraIndex;
        /// <summary>
        /// Cleared on every frame the workshop is closed, so each reopening of the workshop is
        /// announced again.
        /// </summary>
        private bool _workshopAnnounced;
        /// <summary>
        /// Position in the workshop item list. The list is rebuilt every frame, so this value is
        /// clamped before each use.
        /// </summary>
        private int _workshopIndex;
        /// <summary>
        /// The workshop name field being edited. It is set when the Name item is activated and
        /// cleared by FinishWorkshopTextEdit.
        /// </summary>
        private InputField _workshopEditing;
        /// <summary>
        /// The last text seen in the field, used to work out which characters were added or removed
        /// between frames.
        /// </summary>
        private string _workshopLastText;
        /// <summary>
        /// The text the field had when editing began, written back when the edit is cancelled.
        /// </summary>
        private string _workshopOriginalText;
        private int _workshopLastCaret;
        private enum Section { Character, Trombone, SoundPack, Vibe, Extras, Workshop }

        /// <summary>
        /// For Slider items, Index is the position in color_sliders. For Texture items, it is the
        /// position in the texture button array. Name, Save and Cancel items do not use it.
        /// </summary>
        private struct WorkshopItem
        {
            public WorkshopItemKind Kind;
            public int Index;
        }

        private enum WorkshopItemKind { Name, Slider, Texture, Save, Cancel }

        /// <summary>
        /// Any of these handles is null if GetField finds no matching field. Every reader checks
        /// for null, or catches the failure, and falls back to null, 0 or false.
        /// </summary>
        private FieldInfo _workshopNameField;
        private FieldInfo _workshopTextureButtonsField;
        private FieldInfo _workshopSelectedTextureField;
        private FieldInfo _charNamesField;
        private FieldInfo _trombNamesField;
        private FieldInfo _chosenPuppetField;
        private FieldInfo _chosenColorField;
        private FieldInfo _chosenSoundpackField;
        private FieldInfo _clickTimerField;
        private FieldInfo _allCharButtonsField;
        private FieldInfo _allTrombButtonsField;
        private FieldInfo _allSfxButtonsField;
        private FieldInfo _allVibeButtonsField;
        private FieldInfo _allExtrasButtonsField;
        private FieldInfo _workshopButtonsField;
        private FieldInfo _workshopPanelField;
        private FieldInfo _workshopScriptField;

        /// <summary>
        /// Must run every frame. The steps run in a fixed order: find the controller, cache the
        /// handles, sync the indices, make the one-time announcement, then route input to either
        /// the workshop or the normal sections.
        /// </summary>
        public void Update()
        {
            if (_controller == null)
            {
                // The scene search runs only while no controller is held, so it repeats every
                // frame until the screen exists.
                _controller = UnityEngine.Object.FindObjectOfType<CharSelectController_new>();
                if (_controller == null) return;
                // The handles must be cached before SyncIndices, because SyncIndices reads through
                // them.
                CacheReflection();
                SyncIndices();
            }

            if (!_announced)
            {
                _announced = true;
                ScreenReader.SayQueued(Loc.Get("charselect_opened"));
                AnnounceCurrentSelection();
            }

            // The workshop takes priority, and the early return keeps ProcessInput from acting on
            // the same key press in the same frame.
            if (WorkshopOpen())
            {
                if (!_workshopAnnounced)
                {
                    _workshopAnnounced = true;
                    ScreenReader.SayQueued(Loc.Get("charselect_workshop"));
                }
                ProcessWorkshopInput();
                return;
            }

            // Outside the workshop the flag is cleared, so the next time the workshop opens it is
            // announced again.
            _workshopAnnounced = false;
            ProcessInput();
        }

        private void CacheReflection()
        {
            // Public and non-public instance flags let private controller fields be found by name.
            var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            var t = typeof(CharSelectController_new);
            _charNamesField = t.GetField("char_names", flags);
            _trombNamesField = t.GetField("tromb_names", flags);
            _chosenPuppetField = t.GetField("chosen_puppet", flags);
            _chosenColorField = t.GetField("chosen_color", flags);
            _chosenSoundpackField = t.GetField("chosen_soundpack", flags);
            _clickTimerField = t.GetField("clicktimer", flags);
            _allCharButtonsField = t.GetField("all_char_button_controllers", flags);
            _allTrombButtonsField = t.GetField("all_tromb_button_controllers", flags);
            _allSfxButtonsField = t.GetField("all_sfx_buttons", flags);
            _allVibeButtonsField = t.GetField("all_vibe_buttons", flags);
            _allExtrasButtonsField = t.GetField("all_extras_buttons", flags);
            _workshopButtonsField = t.GetField("workshopbuttons", flags);
            _workshopPanelField = t.GetField("tromb_workshop", flags);
            _workshopScriptField = t.GetField("tromb_workshop_script", flags);
            // These three look up fields on TromboneCustomizer, not on the controller. They are
            // read later from the workshop script object.
            _workshopNameField = typeof(TromboneCustomizer).GetField("tromb_name_field", flags);
            _workshopTextureButtonsField = typeof(TromboneCustomizer).GetField("texture_buttons", flags);
            _workshopSelectedTextureField = typeof(TromboneCustomizer).GetField("selected_texture_index", flags);
        }

        private void SyncIndices()
        {
            // Each read has its own try, so a failed read or a failed int cast leaves that one
            // index unchanged while the others still update.
            try { if (_chosenPuppetField != null) _charIndex = (int)_chosenPuppetField.GetValue(_controller); } catch { }
            try { if (_chosenColorField != null) _trombIndex = (int)_chosenColorField.GetValue(_controller); } catch { }
            try { if (_chosenSoundpackField != null) _sfxIndex = (int)_chosenSoundpackField.GetValue(_controller); } catch { }
        }

        private bool NativeReady()
        {
            // Ready when the clicktimer field is missing or its value is at most 0. A failed read
            // counts as not ready, so the click is skipped rather than sent.
            try { return _clickTimerField == null || (float)_clickTimerField.GetValue(_controller) <= 0f; }
            catch { return false; }
        }

        /// <summary>
        /// The else-if chain handles only one action per frame, in this priority: left, right, up,
        /// down, confirm, cancel.
        /// </summary>
        private void ProcessInput()
        {
            if (InputHelper.NavLeft)
            {
                _section = PreviousSection(_section); AnnounceCurrentSelection();
            }
            else if (InputHelper.NavRight)
            {
                _section = NextSection(_section); AnnounceCurrentSelection();
            }
            else if (InputHelper.NavUp)
            {
                NavigateInSection(-1);
            }
            else if (InputHelper.NavDown)
            {
                NavigateInSection(+1);
            }
            else if (InputHelper.Confirm)
            {
                // Character, Trombone and SoundPack have no case of their own, so confirm in those
                // sections falls through to clickOk.
                switch (_section)
                {
                    case Section.Vibe:
                        SelectVibe(GetSelectedIndex(_allVibeButtonsField));
                        break;
                    case Section.Extras:
                        SelectExtra(_extraIndex);
                        break;
                    case Section.Workshop:
                        if (NativeReady())
                        {
                            _controller.showTrombWorkshop();
                            // Setting the flag here keeps Update from repeating the same
                            // announcement on the next frame.
                            if (WorkshopOpen()) { _workshopAnnounced = true; ScreenReader.SayQueued(Loc.Get("charselect_workshop")); }
                        }
                        break;
                    default:
                        if (NativeReady()) _controller.clickOk();
                        break;
                }
            }
            else if (InputHelper.Cancel)
            {
                // Cancel is not gated by NativeReady, unlike the other clicks.
                _controller.clickBack();
            }
        }

        private void NavigateInSection(int dir)
        {
            // While the controller's click timer is running, up and down do nothing and nothing is
            // spoken.
            if (!NativeReady()) return;
            switch (_section)
            {
                case Section.Character:
                    SelectCharacter(Wrap(_charIndex, dir, GetCharCount()));
                    break;
                case Section.Trombone:
                    SelectTrombone(Wrap(_trombIndex, dir, GetTrombCount()));
                    break;
                case Section.SoundPack:
                    SelectSoundPack(Wrap(_sfxIndex, dir, GetSfxCount()));
                    break;
                case Section.Vibe:
                    // Vibe always wraps over exactly 2 positions, starting from whichever checkbox
                    // is currently selected.
                    SelectVibe(Wrap(GetSelectedIndex(_allVibeButtonsField), dir, 2));
                    break;
                case Section.Extras:
                    SelectExtra(NextVisibleExtra(_extraIndex, dir));
                    break;
                case Section.Workshop:
                    break;
            }
        }

        /// <summary>
        /// Adding count before the modulo keeps the result non-negative for direction -1. With
        /// current 0 and count 5, (0 - 1 + 5) % 5 = 4; with current 4 and direction +1, the result
        /// is 0. A count of 0 or less returns current unchanged, which avoids a modulo by zero.
        /// </summary>
        private static int Wrap(int current, int direction, int count)
        {
            return count <= 0 ? current : (current + direction + count) % count;
        }

        private void SelectCharacter(int target)
        {
            // The lock state is read before the click, because the click may change the button. If
            // the index changed, the new choice is announced. If it did not change and the button
            // was locked, the name is spoken with the locked word. Otherwise nothing is said.
            int oldIndex = _charIndex;
            bool locked = IsLocked(_allCharButtonsField, target);
            _controller.clickCharButton(target);
            SyncIndices();
            if (_charIndex != oldIndex) AnnounceCurrentSelection();
            else if (locked) AnnounceLocked(GetCharName(target));
        }

        private void SelectTrombone(int target)
        {
            int oldIndex = _trombIndex;
            bool locked = IsLocked(_allTrombButtonsField, target);
            _controller.clickTrombButton(target);
            SyncIndices();
            if (_trombIndex != oldIndex) AnnounceCurrentSelection();
            else if (locked) AnnounceLocked(GetTrombName(target));
        }

        private void SelectSoundPack(int target)
        {
            int oldIndex = _sfxIndex;
            bool locked = IsLocked(_allSfxButtonsField, target);
            _controller.clickSfxButton(target);
            SyncIndices();
            if (_sfxIndex != oldIndex) AnnounceCurrentSelection();
            else if (locked) AnnounceLocked(GetButtonText(_allSfxButtonsField, target));
        }

        /// <summary>
        /// With a name, the result is the name, a full stop, then the locked text. Without a name,
        /// only the locked text is spoken, and only if the locale has one.
        /// </summary>
        private void AnnounceLocked(string name)
        {
            string suffix = Loc.Get("lock_key_locked");
            if (!string.IsNullOrEmpty(name)) ScreenReader.SayQueued(name + ". " + suffix);
            else if (!string.IsNullOrEmpty(suffix)) ScreenReader.SayQueued(suffix);
        }

        /// <summary>
        /// Picks a value and a locale key for the current section. Vibe and Extras speak the label,
        /// a colon, then the value. Workshop speaks its text once. The other sections pass the
        /// value into the localised format string. An empty value speaks nothing.
        /// </summary>
        private void AnnounceCurrentSelection()
        {
            string value = null;
            string label = null;
            switch (_section)
            {
                case Section.Character:
                    value = GetCharName(_charIndex); label = "charselect_char";
                    break;
                case Section.Trombone:
                    value = GetTrombName(_trombIndex); label = "charselect_tromb";
                    break;
                case Section.SoundPack:
                    value = GetButtonText(_allSfxButtonsField, _sfxIndex); label = "charselect_sfx";
                    break;
                case Section.Vibe:
                    value = GetCheckboxAnnouncement(_allVibeButtonsField, GetSelectedIndex(_allVibeButtonsField)); label = "charselect_vibe";
                    break;
                case Section.Extras:
                    value = GetCheckboxAnnouncement(_allExtrasButtonsField, _extraIndex); label = "charselect_extra";
                    break;
                case Section.Workshop:
                    value = Loc.Get("charselect_workshop"); label = "charselect_workshop";
                    break;
            }

            if (string.IsNullOrEmpty(value)) return;
            if (_section == Section.Vibe || _section == Section.Extras) ScreenReader.SayQueued(Loc.Get(label) + ": " + value);
            else if (_section == Section.Workshop) ScreenReader.SayQueued(value);
            else ScreenReader.SayQueued(Loc.Get(label, value));
        }

        private void ProcessWorkshopInput()
        {
            // When the workshop script field is missing or holds a different type, workshop input
            // is ignored, although ProcessInput stays bypassed while the panel is open.
            var workshop = GetWorkshopScript() as TromboneCustomizer;
            if (workshop == null) return;

            // While the name field has focus, every key belongs to the field. Confirm keeps the
            // text. Cancel restores the original text, but only when EscapeGuard.Consume returns
            // true.
            if (IsWorkshopEditing())
            {
                HandleWorkshopTextEdit();
                if (InputHelper.Confirm) FinishWorkshopTextEdit(true);
                else if (InputHelper.Cancel && EscapeGuard.Consume())
                    FinishWorkshopTextEdit(false);
                return;
            }

            // Rebuilding every frame drops items that were hidden or disabled, and the clamp keeps
            // the index valid when the list shrinks.
            var items = BuildWorkshopItems(workshop);
            if (items.Count == 0) return;
            _workshopIndex = Mathf.Clamp(_workshopIndex, 0, items.Count - 1);
            // The item is taken before navigation runs, so left, right and confirm act on the item
            // that had focus at the start of the frame.
            var item = items[_workshopIndex];

            if (InputHelper.NavUp)
            {
                // Adding Count before the modulo wraps upward from the top. With index 0 and 5
                // items, the new index is 4.
                _workshopIndex = (_workshopIndex + items.Count - 1) % items.Count;
                AnnounceWorkshopItem(workshop, items[_workshopIndex]);
            }
            else if (InputHelper.NavDown)
            {
                _workshopIndex = (_workshopIndex + 1) % items.Count;
                AnnounceWorkshopItem(workshop, items[_workshopIndex]);
            }
            else if (InputHelper.NavLeft || InputHelper.NavRight)
            {
                // Left and right change only sliders and textures. Other item kinds ignore them.
                if (item.Kind == WorkshopItemKind.Slider) AdjustWorkshopSlider(workshop, item.Index, InputHelper.NavRight ? 1 : -1);
                else if (item.Kind == WorkshopItemKind.Texture) MoveWorkshopTexture(workshop, item.Index, InputHelper.NavRight ? 1 : -1);
            }
            else if (InputHelper.Confirm)
            {
                ActivateWorkshopItem(workshop, item);
            }
            else if (InputHelper.Cancel && EscapeGuard.Consume())
            {
                workshop.cancelAndExit();
            }
        }

        /// <summary>
        /// Items are listed in a fixed order: the name field, then sliders, then texture buttons,
        /// then Save and Cancel. Save and Cancel are added every time, so the list holds at least
        /// two items.
        /// </summary>
        private List<WorkshopItem> BuildWorkshopItems(TromboneCustomizer workshop)
        {
            var items = new List<WorkshopItem>();
            var name = GetWorkshopNameField(workshop);
            if (name != null && name.gameObject.activeInHierarchy && name.interactable) items.Add(new WorkshopItem { Kind = WorkshopItemKind.Name });
            if (workshop.color_sliders != null)
            {
                for (int i = 0; i < workshop.color_sliders.Length; i++)
                {
                    var slider = workshop.color_sliders[i];
                    // The stored Index is the slider's position in color_sliders, not its place in
                    // this list. Skipped sliders therefore do not shift the routing in
                    // ApplyWorkshopSlider.
                    if (slider != null && slider.gameObject.activeInHierarchy && slider.interactable) items.Add(new WorkshopItem { Kind = WorkshopItemKind.Slider, Index = i });
                }
            }
            var textures = GetWorkshopTextureButtons(workshop);
            if (textures != null)
            {
                for (int i = 0; i < textures.Length; i++) if (textures[i] != null && textures[i].activeInHierarchy) items.Add(new WorkshopItem { Kind = WorkshopItemKind.Texture, Index = i });
            }
            items.Add(new WorkshopItem { Kind = WorkshopItemKind.Save });
            items.Add(new WorkshopItem { Kind = WorkshopItemKind.Cancel });
            return items;
        }

        /// <summary>
        /// Slider items have no case here, so confirm on a slider does nothing.
        /// </summary>
        private void ActivateWorkshopItem(TromboneCustomizer workshop, WorkshopItem item)
        {
            switch (item.Kind)
            {
                case WorkshopItemKind.Name:
                    var field = GetWorkshopNameField(workshop);
                    if (field == null) return;
                    field.Select();
                    // Select and ActivateInputField give the field focus. IsWorkshopEditing
                    // depends on that focus.
                    field.ActivateInputField();
                    _workshopEditing = field;
                    // The original text is kept for cancel. Starting the last-text value at the
                    // same string stops the first edit frame from speaking the whole existing name
                    // as newly added.
                    _workshopOriginalText = field.text ?? string.Empty;
                    _workshopLastText = _workshopOriginalText;
                    _workshopLastCaret = Mathf.Clamp(field.caretPosition, 0, _workshopLastText.Length);
                    break;
                case WorkshopItemKind.Texture:
                    workshop.setTexture(item.Index);
                    AnnounceWorkshopItem(workshop, item);
                    break;
                case WorkshopItemKind.Save:
                    workshop.saveAndExit();
                    break;
                case WorkshopItemKind.Cancel:
                    workshop.cancelAndExit();
                    break;
            }
        }

        /// <summary>
        /// Searches up to Length steps in the given direction and picks the first button that is
        /// non-null and active. With 4 buttons, current 3 and direction +1, step 1 gives index 0.
        /// At the final step the search returns to current itself. If no button qualifies, nothing
        /// happens.
        /// </summary>
        private void MoveWorkshopTexture(TromboneCustomizer workshop, int current, int direction)
        {
            var buttons = GetWorkshopTextureButtons(workshop);
            if (buttons == null || buttons.Length == 0) return;
            for (int step = 1; step <= buttons.Length; step++)
            {
                int index = (current + direction * step + buttons.Length) % buttons.Length;
                if (buttons[index] != null && buttons[index].activeInHierarchy)
                {
                    workshop.setTexture(index);
                    AnnounceWorkshopItem(workshop, new WorkshopItem { Kind = WorkshopItemKind.Texture, Index = index });
                    return;
                }
            }
        }

        private void AdjustWorkshopSlider(TromboneCustomizer workshop, int index, int direction)
        {
            if (workshop.color_sliders == null || index < 0 || index >= workshop.color_sliders.Length) return;
            var slider = workshop.color_sliders[index];
            if (slider == null || !slider.interactable) return;
            // Whole-number sliders step by 1. Other sliders step by a hundredth of their range,
            // with a minimum of 0.01. A 0 to 1 slider steps by 0.01, and a 0 to 10 slider steps by
            // 0.1.
            float step = slider.wholeNumbers ? 1f : Mathf.Max(0.01f, (slider.maxValue - slider.minValue) / 100f);
            float old = slider.value;
            slider.value = Mathf.Clamp(old + step * direction, slider.minValue, slider.maxValue);
            // At either end the clamp leaves the value unchanged. In that case the customizer is
            // not updated and nothing is announced.
            if (Mathf.Approximately(old, slider.value)) return;
            ApplyWorkshopSlider(workshop, index);
            AnnounceWorkshopItem(workshop, new WorkshopItem { Kind = WorkshopItemKind.Slider, Index = index });
        }

        /// <summary>
        /// Maps a color_sliders position to the customizer method for it. Positions 0 to 2 pass a
        /// channel 0 to 2 to updateColor1. Positions 5 to 7 pass index minus 5, so 6 becomes
        /// channel 1. Positions 10 to 13 pass channels 0 to 3 to updateColor3. Position 16 updates
        /// texture tiling. Any position above 16, or negative, calls nothing.
        /// </summary>
        private static void ApplyWorkshopSlider(TromboneCustomizer workshop, int index)
        {
            if (index >= 0 && index <= 2) workshop.updateColor1(index);
            else if (index == 3) workshop.adjustMetallic1();
            else if (index == 4) workshop.adjustSmoothness1();
            else if (index >= 5 && index <= 7) workshop.updateColor2(index - 5);
            else if (index == 8) workshop.adjustMetallic2();
            else if (index == 9) workshop.adjustSmoothness2();
            else if (index >= 10 && index <= 13) workshop.updateColor3(index - 10);
            else if (index == 14) workshop.adjustMetallic3();
            else if (index == 15) workshop.adjustSmoothness3();
            else if (index == 16) workshop.updateTextureTiling();
        }

        private void AnnounceWorkshopItem(TromboneCustomizer workshop, WorkshopItem item)
        {
            string value = null;
            switch (item.Kind)
            {
                case WorkshopItemKind.Name:
                    var field = GetWorkshopNameField(workshop);
                    // The field text is stripped of rich-text tags, so markup inside the name is
                    // not read aloud.
                    value = JoinWorkshop(Loc.Get("workshop_name"), field != null ? GameTextReader.StripRichText(field.text) : null);
                    break;
                case WorkshopItemKind.Slider:
                    value = JoinWorkshop(GetWorkshopSliderLabel(workshop, item.Index), GetWorkshopSliderValue(workshop, item.Index));
                    break;
                case WorkshopItemKind.Texture:
                    value = GetWorkshopTextureLabel(workshop, item.Index);
                    int selected = GetWorkshopTextureIndex(workshop);
                    // The selected or unselected word comes from comparing the item with
                    // selected_texture_index. A failed read counts as index 0.
                    value = JoinWorkshop(value, item.Index == selected ? Loc.Get("radio_selected") : Loc.Get("radio_unselected"));
                    break;
                case WorkshopItemKind.Save:
                    value = Loc.Get("workshop_save");
                    break;
                case WorkshopItemKind.Cancel:
                    value = Loc.Get("ui_cancel");
                    break;
            }
            if (!string.IsNullOrEmpty(value)) ScreenReader.SayQueued(value);
        }

        /// <summary>
        /// Looks for a caption near the slider. It checks up to three ancestors, starting at the
        /// slider's parent, and scans their active Text components. It skips any Text that sits
        /// inside a Slider and accepts the first caption that passes IsSpecificWorkshopCaption. If
        /// none passes, a localised label keyed by the slider index is used.
        /// </summary>
        private string GetWorkshopSliderLabel(TromboneCustomizer workshop, int index)
        {
            var slider = workshop.color_sliders != null && index >= 0 && index < workshop.color_sliders.Length ? workshop.color_sliders[index] : null;
            if (slider != null)
            {
                Transform parent = slider.transform.parent;
                for (int depth = 0; parent != null && depth < 3; depth++, parent = parent.parent)
                {
                    // Passing false excludes inactive children, so hidden captions are never read.
                    foreach (var text in parent.GetComponentsInChildren<Text>(false))
                    {
                        if (text == null) continue;
                        if (text.GetComponentInParent<Slider>() != null) continue;
                        string value = GameTextReader.GetText(text.gameObject);
                        if (IsSpecificWorkshopCaption(value)) return value;
                    }
                }
            }
            return Loc.Get("workshop_slider_" + index);
        }

        /// <summary>
        /// Prefers the value text the game itself shows in slider_values. Otherwise the slider
        /// value is formatted: whole-number sliders are rounded, and other sliders keep up to two
        /// decimals, so 0.333 becomes "0.33" and 0.5 becomes "0.5". Any exception returns null, and
        /// JoinWorkshop then speaks the label alone.
        /// </summary>
        private string GetWorkshopSliderValue(TromboneCustomizer workshop, int index)
        {
            try
            {
                if (workshop.slider_values != null && index >= 0 && index < workshop.slider_values.Length &&
                    workshop.slider_values[index] != null)
                {
                    string text = GameTextReader.GetText(workshop.slider_values[index].gameObject);
                    if (GameTextReader.IsUsableGameText(text)) return text;
                }
                var slider = workshop.color_sliders[index];
                return slider != null ? slider.wholeNumbers ? Mathf.RoundToInt(slider.value).ToString() : slider.value.ToString("0.##") : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Tries the label sources in order: the button's own caption if it is specific, then a
        /// fixed "none" label for index 0, then a cleaned texture asset name, and finally a
        /// numbered label.
        /// </summary>
        private string GetWorkshopTextureLabel(TromboneCustomizer workshop, int index)
        {
            var buttons = GetWorkshopTextureButtons(workshop);
            if (buttons != null && index >= 0 && index < buttons.Length && buttons[index] != null)
            {
                string text = GameTextReader.GetTextInChildren(buttons[index]);
                if (IsSpecificWorkshopCaption(text)) return text;
            }
            if (index == 0) return Loc.Get("workshop_texture_none");
            try
            {
                // The subtraction is needed because index 0 is the no-texture button. Button 3
                // therefore reads tromb_texes[2].
                var tex = workshop.tromb_texes != null && index - 1 < workshop.tromb_texes.Length ? workshop.tromb_texes[index - 1] : null;
                string name = tex != null ? HumanizeWorkshopTextureName(tex.name) : null;
                if (GameTextReader.IsUsableGameText(name)) return JoinWorkshop(Loc.Get("workshop_texture_label"), name);
            }
            catch { }
            // The number is shifted by one for speech, so index 2 is spoken as 3.
            return Loc.Get("workshop_texture", index + 1);
        }

        private InputField GetWorkshopNameField(TromboneCustomizer workshop)
        {
            try { return _workshopNameField != null ? _workshopNameField.GetValue(workshop) as InputField : null; }
            catch { return null; }
        }

        private GameObject[] GetWorkshopTextureButtons(TromboneCustomizer workshop)
        {
            try { return _workshopTextureButtonsField != null ? _workshopTextureButtonsField.GetValue(workshop) as GameObject[] : null; }
            catch { return null; }
        }

        private int GetWorkshopTextureIndex(TromboneCustomizer workshop)
        {
            // A missing handle or a failed read gives 0, so texture 0 is then reported as the
            // selected one.
            try { return _workshopSelectedTextureField != null ? (int)_workshopSelectedTextureField.GetValue(workshop) : 0; }
            catch { return 0; }
        }

        private bool IsWorkshopEditing()
        {
            // Editing needs both a stored field and focus. If the field loses focus another way,
            // normal workshop navigation resumes on the next frame even though the stored field is
            // not cleared.
            return _workshopEditing != null && _workshopEditing.isFocused;
        }

        private void FinishWorkshopTextEdit(bool commit)
        {
            if (_workshopEditing == null) return;
            var field = _workshopEditing;
            // When cancelling, the original text is written back before focus is released.
            if (!commit) field.text = _workshopOriginalText ?? string.Empty;
            if (field.isFocused) InputFieldFocus.Finish(field);
            _workshopEditing = null;
            _workshopLastText = null;
            _workshopOriginalText = null;
        }

        /// <summary>
        /// Runs every frame while editing, before the confirm and cancel checks. Only the first
        /// matching key is handled. Home and End speak a boundary word and then the line. Vertical
        /// keys speak the line. Horizontal arrows speak the character at the caret. Backspace and
        /// Delete speak the removed text. Any other change of text speaks the added text.
        /// </summary>
        private void HandleWorkshopTextEdit()
        {
            if (_workshopEditing == null) return;
            string value = _workshopEditing.text ?? string.Empty;
            int caret = Mathf.Clamp(_workshopEditing.caretPosition, 0, value.Length);
            bool control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            // Control only switches the wording between document and line. The same current line
            // is spoken either way.
            if (Input.GetKeyDown(KeyCode.Home)) { SayWorkshopText(control ? Loc.Get("input_start_of_document") : Loc.Get("input_start_of_line")); SayWorkshopText(CurrentWorkshopLine(value, caret)); }
            else if (Input.GetKeyDown(KeyCode.End)) { SayWorkshopText(control ? Loc.Get("input_end_of_document") : Loc.Get("input_end_of_line")); SayWorkshopText(CurrentWorkshopLine(value, caret)); }
            else if (Input.GetKeyDown(KeyCode.PageUp) || Input.GetKeyDown(KeyCode.PageDown) || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow)) SayWorkshopText(CurrentWorkshopLine(value, caret));
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow)) SayWorkshopText(WorkshopCaretCharacter(value, caret));
            else if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
            {
                string removed = WorkshopDifference(_workshopLastText ?? string.Empty, value, false);
                if (!string.IsNullOrEmpty(removed)) SayWorkshopText(removed);
            }
            else if (value != _workshopLastText)
            {
                string added = WorkshopDifference(_workshopLastText ?? string.Empty, value, true);
                if (!string.IsNullOrEmpty(added)) SayWorkshopText(added);
            }
            // The stored text is updated every frame, so each comparison covers only one frame of
            // change.
            _workshopLastText = value;
            _workshopLastCaret = caret;
        }

        private static string CurrentWorkshopLine(string value, int caret)
        {
            if (string.IsNullOrEmpty(value)) return Loc.Get("input_empty");
            caret = Mathf.Clamp(caret, 0, value.Length);
            // LastIndexOf searches backward from caret-1, so a caret right after a newline still
            // finds the line that the newline ends. At caret 0 nothing precedes it, so the line
            // starts at 0.
            int start = caret > 0 ? value.LastIndexOf('\n', caret - 1) : -1;
            // For "ab\ncd" with caret 4, start is 2 and there is no newline after the caret, so
            // the line begins at 3 and runs to the end, giving "cd".
            int end = value.IndexOf('\n', caret);
            int line = start < 0 ? 0 : start + 1;
            return value.Substring(line, (end < 0 ? value.Length : end) - line);
        }

        /// <summary>
        /// Speaks the character just after the caret. The caret 0 and after-newline cases speak the
        /// start-of-line word. At the text end, or before a newline or carriage return, the
        /// end-of-line word is spoken. With "ab", caret 1 gives "b" and caret 2 gives the
        /// end-of-line word.
        /// </summary>
        private static string WorkshopCaretCharacter(string value, int caret)
        {
            if (string.IsNullOrEmpty(value)) return Loc.Get("input_empty");
            caret = Mathf.Clamp(caret, 0, value.Length);
            if (caret == 0) return Loc.Get("input_start_of_line");
            if (caret > 0 && value[caret - 1] == '\n') return Loc.Get("input_start_of_line");
            return caret < value.Length && value[caret] != '\n' && value[caret] != '\r' ? value[caret].ToString() : Loc.Get("input_end_of_line");
        }

        /// <summary>
        /// Strips the common prefix, then the common suffix, and returns the middle of the
        /// requested string. The suffix is limited to the length left after the prefix, so the two
        /// never overlap. From "cat" to "cart", the prefix is 2 and the suffix is 1. The added
        /// length is 4 - 2 - 1 = 1, giving "r". The removed length is 3 - 2 - 1 = 0, giving null.
        /// </summary>
        private static string WorkshopDifference(string before, string after, bool added)
        {
            int prefix = 0;
            int max = Mathf.Min(before.Length, after.Length);
            while (prefix < max && before[prefix] == after[prefix]) prefix++;
            int suffix = 0;
            int changeBefore = before.Length - prefix;
            int changeAfter = after.Length - prefix;
            while (suffix < changeBefore && suffix < changeAfter && before[before.Length - 1 - suffix] == after[after.Length - 1 - suffix]) suffix++;
            int length = (added ? after.Length : before.Length) - prefix - suffix;
            return length > 0 ? (added ? after : before).Substring(prefix, length) : null;
        }

        private static void SayWorkshopText(string value)
        {
            // Carriage returns are dropped and newlines become spaces, so multi-line text is
            // spoken as one phrase.
            ScreenReader.SayQueued(string.IsNullOrEmpty(value) ? Loc.Get("input_empty") : value.Replace("\r", "").Replace("\n", " "));
        }

        private static bool IsNumeric(string value)
        {
            float ignored;
            // Parses with the current culture, so what counts as numeric depends on the decimal
            // separator in use.
            return float.TryParse(value, out ignored);
        }

        /// <summary>
        /// Rejects text that is unusable, numeric, or equal to a fixed list of generic group words
        /// after stripping tags, trimming and lower-casing. Such text would name a whole group
        /// rather than one slider or texture, so the caller moves on to a more specific source.
        /// </summary>
        private static bool IsSpecificWorkshopCaption(string value)
        {
            if (!GameTextReader.IsUsableGameText(value) || IsNumeric(value)) return false;
            string clean = GameTextReader.StripRichText(value).Trim().ToLowerInvariant();
            return clean != "color" && clean != "colour" && clean != "颜色" && clean != "色" &&
                   clean != "pattern" && clean != "图案" && clean != "texture" && clean != "纹理";
        }

        /// <summary>
        /// Turns underscores and hyphens into spaces. Names that are only generic asset prefixes
        /// are rejected: "gold_leaf" becomes "gold leaf", but "tex_01" becomes "tex 01", which
        /// starts with "tex " and returns null.
        /// </summary>
        private static string HumanizeWorkshopTextureName(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            string name = value.Replace('_', ' ').Replace('-', ' ').Trim();
            string lower = name.ToLowerInvariant();
            if (lower == "texture2d" || lower.StartsWith("texture2d ") || lower.StartsWith("tex ") || lower.StartsWith("img ")) return null;
            return name;
        }

        private static string JoinWorkshop(string a, string b)
        {
            // When either part is empty the other is returned as it is. Only when both are present
            // is the result "a: b".
            return string.IsNullOrEmpty(a) ? b : string.IsNullOrEmpty(b) ? a : a + ": " + b;
        }

        /// <summary>
        /// Walks backward through the fixed order, skipping Workshop when unavailable and Extras
        /// when no extras button is visible. The last step of the loop reaches the starting section
        /// again. From Character with the workshop unavailable, step 1 skips Workshop and step 2
        /// gives Extras if any extras button is visible.
        /// </summary>
        private Section PreviousSection(Section section)
        {
            var sections = new[] { Section.Character, Section.Trombone, Section.SoundPack, Section.Vibe, Section.Extras, Section.Workshop };
            int current = Array.IndexOf(sections, section);
            for (int step = 1; step <= sections.Length; step++)
            {
                var candidate = sections[(current - step + sections.Length) % sections.Length];
                if (candidate == Section.Workshop && !WorkshopAvailable()) continue;
                if (candidate == Section.Extras && GetVisibleButtonCount(_allExtrasButtonsField) == 0) continue;
                return candidate;
            }
            return Section.Character;
        }

        /// <summary>
        /// The forward twin of PreviousSection, with the same skip rules and the same Character
        /// fallback.
        /// </summary>
        private Section NextSection(Section section)
        {
            var sections = new[] { Section.Character, Section.Trombone, Section.SoundPack, Section.Vibe, Section.Extras, Section.Workshop };
            int current = Array.IndexOf(sections, section);
            for (int step = 1; step <= sections.Length; step++)
            {
                var candidate = sections[(current + step) % sections.Length];
                if (candidate == Section.Workshop && !WorkshopAvailable()) continue;
                if (candidate == Section.Extras && GetVisibleButtonCount(_allExtrasButtonsField) == 0) continue;
                return candidate;
            }
            return Section.Character;
        }

        private bool WorkshopAvailable()
        {
            try
            {
                // When the chosen colour index is 8, availability depends only on the workshop
                // panel object existing. Otherwise at least one workshop button must be active in
                // the hierarchy.
                if (_chosenColorField != null && (int)_chosenColorField.GetValue(_controller) == 8)
                    return _workshopPanelField != null && _workshopPanelField.GetValue(_controller) != null;
                var buttons = _workshopButtonsField?.GetValue(_controller) as GameObject[];
                return buttons != null && Array.Exists(buttons, x => x != null && x.activeInHierarchy);
            }
            catch { return false; }
        }

        private bool WorkshopOpen()
        {
            try
            {
                // The panel must be active in the hierarchy, not merely present. Any read failure
                // counts as closed.
                var panel = _workshopPanelField?.GetValue(_controller) as GameObject;
                return panel != null && panel.activeInHierarchy;
            }
            catch { return false; }
        }

        private object GetWorkshopScript()
        {
            try { return _workshopScriptField?.GetValue(_controller); }
            catch { return null; }
        }

        /// <summary>
        /// Returns the first selected checkbox, or 0 when none is selected. A null array throws
        /// inside the try, and that path also returns 0.
        /// </summary>
        private int GetSelectedIndex(FieldInfo field)
        {
            try
            {
                var items = field?.GetValue(_controller) as CharSelectCheckboxController[];
                for (int i = 0; i < items.Length; i++) if (items[i] != null && items[i].is_selected) return i;
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Uses the same wrapping search as MoveWorkshopTexture over the extras checkboxes. It
        /// returns current when none is visible or the read fails.
        /// </summary>
        private int NextVisibleExtra(int current, int direction)
        {
            try
            {
                var items = _allExtrasButtonsField?.GetValue(_controller) as CharSelectCheckboxController[];
                if (items == null || items.Length == 0) return current;
                for (int step = 1; step <= items.Length; step++)
                {
                    int index = (current + direction * step + items.Length) % items.Length;
                    if (items[index] != null && items[index].gameObject.activeInHierarchy) return index;
                }
            }
            catch { }
            return current;
        }

        /// <summary>
        /// Counts only non-null checkboxes that are active in the hierarchy, so extras hidden by
        /// the game do not count.
        /// </summary>
        private int GetVisibleButtonCount(FieldInfo field)
        {
            try
            {
                var items = field?.GetValue(_controller) as CharSelectCheckboxController[];
                int count = 0;
                if (items != null) foreach (var item in items) if (item != null && item.gameObject.activeInHierarchy) count++;
                return count;
            }
            catch { return 0; }
        }

        private void SelectVibe(int target)
        {
            // A failed click is swallowed, and the state spoken next is re-read from the
            // checkboxes, so it reflects what actually happened.
            try { _controller.clickVibeButton(target); }
            catch { }
            AnnounceCurrentSelection();
        }

        private void SelectExtra(int target)
        {
            try
            {
                var items = _allExtrasButtonsField?.GetValue(_controller) as CharSelectCheckboxController[];
                // An invalid or hidden target returns straight out of the method, so nothing is
                // clicked and nothing is announced.
                if (items == null || target < 0 || target >= items.Length || items[target] == null || !items[target].gameObject.activeInHierarchy) return;
                _controller.clickExtraButton(target);
                _extraIndex = target;
            }
            catch { }
            AnnounceCurrentSelection();
        }

        /// <summary>
        /// Produces "label. state", or only the state when the checkbox has no readable label. A
        /// missing array or index gives null, which makes AnnounceCurrentSelection stay silent.
        /// </summary>
        private string GetCheckboxAnnouncement(FieldInfo field, int index)
        {
            try
            {
                var items = field?.GetValue(_controller) as CharSelectCheckboxController[];
                if (items == null || index < 0 || index >= items.Length || items[index] == null) return null;
                string label = items[index].text_obj != null ? GameTextReader.GetTextInChildren(items[index].text_obj) : null;
                string state = items[index].is_selected ? Loc.Get("radio_selected") : Loc.Get("radio_unselected");
                if (string.IsNullOrEmpty(label)) return state;
                return string.IsNullOrEmpty(state) ? label : label + ". " + state;
            }
            catch { return null; }
        }

        private string GetCharName(int index)
        {
            // Prefers the controller's name list with rich-text tags stripped, and falls back to
            // the button's own caption when the entry is missing or unusable.
            var names = _charNamesField?.GetValue(_controller) as List<string>;
            if (names != null && index >= 0 && index < names.Count && GameTextReader.IsUsableGameText(names[index]))
                return GameTextReader.StripRichText(names[index]);
            return GetButtonText(_allCharButtonsField, index);
        }

        private string GetTrombName(int index)
        {
            // For index 8 the rendered text of the third text label is tried first, before the
            // name list and the button caption.
            if (index == 8 && _controller.text_labels != null && _controller.text_labels.Length > 2)
            {
                string rendered = GameTextReader.GetRenderedText(_controller.text_labels[2].gameObject);
                if (!string.IsNullOrEmpty(rendered)) return rendered;
            }
            var names = _trombNamesField?.GetValue(_controller) as List<string>;
            if (names != null && index >= 0 && index < names.Count && GameTextReader.IsUsableGameText(names[index]))
                return GameTextReader.StripRichText(names[index]);
            return GetButtonText(_allTrombButtonsField, index);
        }

        private string GetButtonText(FieldInfo buttonsField, int index)
        {
            try
            {
                var buttons = buttonsField?.GetValue(_controller) as CharSelectButtonController[];
                // Reads the caption under the button's img_text object. Any missing piece or
                // exception gives null.
                if (buttons != null && index >= 0 && index < buttons.Length && buttons[index] != null && buttons[index].img_text != null)
                    return GameTextReader.GetTextInChildren(buttons[index].img_text);
            }
            catch { }
            return null;
        }

        private bool IsLocked(FieldInfo buttonsField, int index)
        {
            try
            {
                var buttons = buttonsField?.GetValue(_controller) as CharSelectButtonController[];
                // Any missing piece or failed read counts as unlocked.
                return buttons != null && index >= 0 && index < buttons.Length && buttons[index] != null && buttons[index].locked;
            }
            catch { return false; }
        }

        private int GetCharCount() { return GetButtonCount(_allCharButtonsField); }
        private int GetTrombCount() { return GetButtonCount(_allTrombButtonsField); }
        private int GetSfxCount() { return GetButtonCount(_allSfxButtonsField); }

        /// <summary>
        /// Counts only the leading run of non-null buttons and stops at the first null. The array
        /// [b, b, null, b] gives 2, so Wrap then cycles over indices 0 and 1 only.
        /// </summary>
        private int GetButtonCount(FieldInfo buttonsField)
        {
            try
            {
                var buttons = buttonsField?.GetValue(_controller) as CharSelectButtonController[];
                if (buttons == null) return 0;

                int count = 0;
                while (count < buttons.Length && buttons[count] != null) count++;
                return count;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Clearing the controller makes the next Update search the scene again and re-cache the
        /// handles. Cached FieldInfo values stay until CacheReflection overwrites them.
        /// </summary>
        public void Reset()
        {
            _announced = false;
            _controller = null;
            _section = Section.Character;
            _charIndex = _trombIndex = _sfxIndex = _extraIndex = 0;
            _workshopAnnounced = false;
            _workshopIndex = 0;
            _workshopEditing = null;
            _workshopLastText = null;
            _workshopLastCaret = 0;
        }
    }
}
