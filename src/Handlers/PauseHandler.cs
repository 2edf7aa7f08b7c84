/*
 * Makes the pause menu navigable by speech in both GameController and GameControllerSwitch scenes.
 * Update finds whichever controller exists plus the PauseCanvasController, and detects pause
 * changes by comparing against _wasPaused. Once the menu has finished animating, input goes either
 * to the four pause buttons or, while the audio settings box is active, to a five-item dialog of
 * four volume sliders and a back button. The Switch controller's paused and quitting flags are
 * private and go through reflection. The dialog state is shared by both input paths and reset when
 * pause ends.
 */
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility.Handlers
{
    public class PauseHandler
    {
        /// <summary>
        /// Pause selection 0 to 3: resume, the buttons behind clickButton1 and clickButton2, then
        /// audio settings.
        /// </summary>
        private int _currentIndex;
        private bool _wasPaused;
        private GameController _gc;
        private GameControllerSwitch _gcSwitch;
        private PauseCanvasController _pauseController;
        private FieldInfo _switchPausedField;
        private FieldInfo _switchQuittingField;
        private FieldInfo _audioSettingsBoxField;
        private FieldInfo _audioCloseButtonField;
        private FieldInfo[] _audioSliderFields;
        private int _audioIndex;
        /// <summary>
        /// _audioAnnounced marks that the dialog's first item was spoken. _audioClosing blocks
        /// dialog input after a close request until the box is seen inactive.
        /// </summary>
        private bool _audioAnnounced;
        private bool _audioClosing;

        public void Update()
        {
            // The Switch controller is searched for only when no GameController exists, and its
            // reflected fields are fetched at that moment. Once either controller is found,
            // neither is searched for again until Reset.
            if (_gc == null && _gcSwitch == null)
            {
                _gc = UnityEngine.Object.FindObjectOfType<GameController>();
                if (_gc == null)
                {
                    _gcSwitch = UnityEngine.Object.FindObjectOfType<GameControllerSwitch>();
                    if (_gcSwitch == null) return;
                    var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
                    _switchPausedField = typeof(GameControllerSwitch).GetField("paused", flags);
                    _switchQuittingField = typeof(GameControllerSwitch).GetField("quitting", flags);
                }
            }

            if (_pauseController == null)
            {
                _pauseController = UnityEngine.Object.FindObjectOfType<PauseCanvasController>();
                if (_pauseController == null) return;
            }

            // In Switch scenes, a missing paused field reads as not paused.
            bool isPaused = _gc != null
                ? _gc.paused
                : _switchPausedField != null && _gcSwitch != null && (bool)_switchPausedField.GetValue(_gcSwitch);

            // On the frame pause begins, the selection starts on resume. It starts on the next
            // button instead when the resume button is not interactable.
            if (isPaused && !_wasPaused)
            {
                // Announce pause and maybe first button
                _currentIndex = CanResume() ? 0 : 1;
                ScreenReader.SayQueued(Loc.Get("pause_opened"));
                AnnounceButton();
            }
            else if (!isPaused && _wasPaused)
            {
                // Leaving pause forgets the dialog position, so the next visit starts from the
                // first slider.
                _audioAnnounced = false;
                _audioIndex = 0;
            }
            // Stored before the early returns below, so changes are still detected while input is
            // being ignored.
            _wasPaused = isPaused;

            if (!isPaused) return;

            // Wait for pause animation to finish before processing input
            if (!_pauseController.done_animating) return;

            // While the audio box is active, pause-button input is not handled at all.
            if (PauseAudioSettingsOpen())
            {
                HandlePauseAudioSettings();
                return;
            }
            // Reaching this point means the audio box is inactive. Any pending close has therefore
            // finished, and the dialog must be announced again when next opened.
            _audioClosing = false;
            _audioAnnounced = false;

            // Navigate the four pause buttons; index 3 is audio settings
            if (InputHelper.NavDown)
            {
                _currentIndex = NextPauseIndex(1);
                // Passing the new index to mouseOverButton makes the game's own highlight follow
                // the spoken selection.
                _pauseController.mouseOverButton(_currentIndex);
                AnnounceButton();
            }
            else if (InputHelper.NavUp)
            {
                _currentIndex = NextPauseIndex(-1);
                _pauseController.mouseOverButton(_currentIndex);
                AnnounceButton();
            }
            else if (InputHelper.Confirm)
            {
                ActivateButton();
            }
            else if (InputHelper.Cancel)
            {
                // Cancel resumes only when the resume button is interactable. GameController
                // scenes use the game's clickResume. Switch scenes are resumed by
                // ResumeSwitchGameplay.
                if (!EscapeGuard.Consume()) return;
                if (!CanResume()) return;
                if (_gc != null) _pauseController.clickResume();
                else ResumeSwitchGameplay();
            }
        }

        private int NextPauseIndex(int direction)
        {
            // Tries successive steps in the given direction, wrapping through 0 to 3. It skips
            // resume when it cannot be used and audio settings when that button is hidden. For
            // example, moving up from 1 with resume disabled: step 1 gives (1-1+4)%4 = 0, which is
            // skipped; step 2 gives 3.
            for (int step = 1; step <= 4; step++)
            {
                int candidate = (_currentIndex + direction * step + 4) % 4;
                if (candidate == 0 && !CanResume()) continue;
                if (candidate == 3 && !AudioSettingsButtonVisible()) continue;
                return candidate;
            }
            return _currentIndex;
        }

        private bool AudioSettingsButtonVisible()
        {
            try
            {
                // The field is looked up on each call. A missing field, null value or exception
                // all count as hidden.
                var field = typeof(PauseCanvasController).GetField("btn_audio_settings",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                var button = field != null ? field.GetValue(_pauseController) as GameObject : null;
                return button != null && button.activeInHierarchy;
            }
            catch { return false; }
        }

        private bool CanResume()
        {
            try
            {
                // Resume availability is taken from whether defaultbutton is interactable. Any
                // failure counts as not resumable.
                var field = typeof(PauseCanvasController).GetField("defaultbutton",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                var btn = field != null ? field.GetValue(_pauseController) as Button : null;
                return btn != null && btn.interactable;
            }
            catch { return false; }
        }

        private void HandlePauseAudioSettings()
        {
            EnsureAudioFields();
            // Input is ignored after a close request, and also until the dialog's close button is
            // active, which is taken as the sign that the dialog is ready.
            if (_audioClosing || !AudioDialogControlsReady())
                return;

            if (!_audioAnnounced)
            {
                _audioAnnounced = true;
                // The first ready frame speaks the first slider.
                _audioIndex = 0;
                AnnounceAudioItem();
            }

            if (InputHelper.NavDown)
            {
                // The five items wrap in both directions: going up from 0 gives (0+4)%5 = 4, the
                // back item.
                _audioIndex = (_audioIndex + 1) % 5;
                AnnounceAudioItem();
            }
            else if (InputHelper.NavUp)
            {
                _audioIndex = (_audioIndex + 4) % 5;
                AnnounceAudioItem();
            }
            else if (InputHelper.NavLeft || InputHelper.NavRight)
            {
                // On the back item, index 4, AdjustAudioSlider does nothing.
                AdjustAudioSlider(InputHelper.NavRight ? 1 : -1);
            }
            else if (InputHelper.Confirm && _audioIndex == 4)
            {
                // Confirm acts only on the back item and is ignored while a slider is selected.
                BeginClosingAudioSettings();
            }
            else if (InputHelper.Cancel)
            {
                if (!EscapeGuard.Consume()) return;
                BeginClosingAudioSettings();
            }
        }

        private bool AudioDialogControlsReady()
        {
            try
            {
                var closeButton = _audioCloseButtonField != null ? _audioCloseButtonField.GetValue(_pauseController) as GameObject : null;
                return closeButton != null && closeButton.activeInHierarchy;
            }
            catch { return false; }
        }

        private void BeginClosingAudioSettings()
        {
            if (_audioClosing || !AudioDialogControlsReady()) return;
            // The flag is set before the call, so repeated presses during the closing animation
            // issue only one close.
            _audioClosing = true;
            _pauseController.closeAudioSettings(true);
        }

        private void EnsureAudioFields()
        {
            // The handles are looked up once and kept until Reset. Dialog indices 0 to 3 follow
            // this array's order, which matches the fallback labels in GetAudioSliderLabel.
            if (_audioSliderFields != null) return;
            var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            string[] names = { "slider_vol_master", "slider_vol_tromb", "slider_vol_music", "slider_vol_airhorn" };
            _audioSliderFields = new FieldInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
                _audioSliderFields[i] = typeof(PauseCanvasController).GetField(names[i], flags);
            _audioCloseButtonField = typeof(PauseCanvasController).GetField("btn_close_audio_settings", flags);
        }

        private Slider GetAudioSlider(int index)
        {
            if (_audioSliderFields == null || index < 0 || index >= _audioSliderFields.Length) return null;
            return _audioSliderFields[index] != null ? _audioSliderFields[index].GetValue(_pauseController) as Slider : null;
        }

        private void AdjustAudioSlider(int direction)
        {
            if (_audioIndex >= 4) return;
            var slider = GetAudioSlider(_audioIndex);
            if (slider == null) return;
            // Each press moves the slider by 5% of its range, at least 0.01, clamped to the range.
            // On a 0 to 1 slider, 0.5 becomes 0.55. applyVolumeSettings is then called before the
            // value is announced again.
            float range = slider.maxValue - slider.minValue;
            float step = Mathf.Max(range * 0.05f, 0.01f);
            slider.value = Mathf.Clamp(slider.value + direction * step, slider.minValue, slider.maxValue);
            _pauseController.applyVolumeSettings();
            AnnounceAudioItem();
        }

        private void AnnounceAudioItem()
        {
            if (_audioIndex == 4)
            {
                var button = _audioCloseButtonField != null ? _audioCloseButtonField.GetValue(_pauseController) as GameObject : null;
                var text = button != null ? GameTextReader.GetTextInChildren(button) : null;
                if (string.IsNullOrEmpty(text)) text = Loc.Get("pause_audio_back");
                if (!string.IsNullOrEmpty(text)) ScreenReader.SayQueued(text);
                return;
            }

            var slider = GetAudioSlider(_audioIndex);
            if (slider == null) return;
            string label = GetAudioSliderLabel(slider, _audioIndex);
            // The percentage assumes a value between 0 and 1. For example, 0.555 becomes
            // floor(55.5) = 55%.
            string value = Mathf.Floor(slider.value * 100).ToString() + "%";
            if (!string.IsNullOrEmpty(label)) ScreenReader.SayQueued(label + ": " + value);
            else ScreenReader.SayQueued(value);
        }

        private string GetAudioSliderLabel(Slider slider, int index)
        {
            try
            {
                var parent = slider != null ? slider.transform.parent : null;
                // Searches the slider's parent and up to two further ancestors for the first
                // active text that is not numeric. This skips a value readout such as "75%" in
                // favour of a caption. If none is found, a localized label is chosen by index.
                for (int depth = 0; parent != null && depth < 3; depth++)
                {
                    var texts = parent.GetComponentsInChildren<UnityEngine.UI.Text>(true);
                    foreach (var text in texts)
                    {
                        if (text == null || !text.gameObject.activeInHierarchy) continue;
                        string value = GameTextReader.GetText(text.gameObject);
                        if (!string.IsNullOrEmpty(value) && !IsAudioNumericText(value)) return value;
                    }
                    parent = parent.parent;
                }
            }
            catch { }

            string[] fallback = {
                Loc.Get("pause_audio_master"), Loc.Get("pause_audio_tromb"),
                Loc.Get("pause_audio_music"), Loc.Get("pause_audio_airhorn")
            };
            return index >= 0 && index < fallback.Length ? fallback[index] : null;
        }

        private static bool IsAudioNumericText(string value)
        {
            if (string.IsNullOrEmpty(value)) return true;
            // Text counts as numeric when, trimmed and with "%" removed, it parses as a float in
            // either the invariant or the current culture. Empty text also counts, so it is never
            // used as a label.
            value = value.Trim().Replace("%", "");
            float parsed;
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ||
                   float.TryParse(value, out parsed);
        }

        private bool PauseAudioSettingsOpen()
        {
            try
            {
                if (_audioSettingsBoxField == null)
                    _audioSettingsBoxField = typeof(PauseCanvasController).GetField("box_audio_settings",
                        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                var box = _audioSettingsBoxField != null ? _audioSettingsBoxField.GetValue(_pauseController) as GameObject : null;
                return box != null && box.activeInHierarchy;
            }
            catch { return false; }
        }

        private void ResumeSwitchGameplay()
        {
            try
            {
                // Resuming is refused until the menu has finished animating.
                if (_gcSwitch == null || _pauseController == null || !_pauseController.done_animating) return;
                // The native Escape key state may remain true while this menu closes.
                // Suppress both pause openers until that shared physical key is released.
                GameplaySwitchHandler.SuppressNativeEscapeUntilReleased();
                // Restarts the music, clears the private paused and quitting flags, hides the
                // pause canvas and hides the cursor. Clearing _wasPaused here means the following
                // frame sees no end of pause, so the dialog state is not reset by that path.
                if (_gcSwitch.musictrack != null) _gcSwitch.musictrack.Play();
                _switchPausedField?.SetValue(_gcSwitch, false);
                _switchQuittingField?.SetValue(_gcSwitch, false);
                if (_gcSwitch.pausecanvas != null) _gcSwitch.pausecanvas.SetActive(false);
                Cursor.visible = false;
                _wasPaused = false;
            }
            catch { }
        }

        private void AnnounceButton()
        {
            string text = GetPauseButtonText(_currentIndex);
            if (!string.IsNullOrEmpty(text))
                ScreenReader.SayQueued(text);
        }

        private string GetPauseButtonText(int index)
        {
            // Index 3 is the audio settings button — get text directly from it
            if (index == 3)
            {
                try
                {
                    var field = typeof(PauseCanvasController).GetField("btn_audio_settings",
                        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                    var btn = field != null ? field.GetValue(_pauseController) as GameObject : null;
                    var t = btn != null ? GameTextReader.GetTextInChildren(btn) : null;
                    // Falls back to the localized label both when the button has no text and when
                    // reflection throws.
                    return !string.IsNullOrEmpty(t) ? t : Loc.Get("pause_audio_settings");
                }
                catch { return Loc.Get("pause_audio_settings"); }
            }

            // Use defaultbutton's parent to find sibling buttons by index
            try
            {
                var defaultBtnField = typeof(PauseCanvasController).GetField("defaultbutton",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (defaultBtnField == null) return null;
                var defaultBtn = defaultBtnField.GetValue(_pauseController) as Button;
                if (defaultBtn == null) return null;
                // Buttons 0 to 2 are taken to be the children of defaultbutton's parent at the
                // same positions. A missing parent or too few children gives null, and
                // AnnounceButton then stays silent.
                var parent = defaultBtn.transform.parent;
                if (parent == null || parent.childCount <= index) return null;
                var child = parent.GetChild(index);
                string text = GameTextReader.GetTextInChildren(child.gameObject);
                if (!string.IsNullOrEmpty(text)) return text;
                return null;
            }
            catch { return null; }
        }

        private void ActivateButton()
        {
            switch (_currentIndex)
            {
                case 0:
                    if (_gc != null) _pauseController.clickResume();
                    else ResumeSwitchGameplay();
                    break;
                case 1:
                    _pauseController.clickButton1();
                    break;
                case 2:
                    _pauseController.clickButton2();
                    break;
                case 3:
                    // Audio settings — native game handles opening the dialog
                    _pauseController.clickAudioSettingsBtn();
                    // Resets the dialog state so that, once the box becomes active, its first
                    // slider is announced.
                    _audioClosing = false;
                    _audioAnnounced = false;
                    _audioIndex = 0;
                    break;
            }
        }

        /// <summary>
        /// Clearing the controllers and every cached FieldInfo forces a fresh search and fresh
        /// lookups on the next Update.
        /// </summary>
        public void Reset()
        {
            _wasPaused = false;
            _currentIndex = 0;
            _gc = null;
            _gcSwitch = null;
            _pauseController = null;
            _switchPausedField = null;
            _switchQuittingField = null;
            _audioSettingsBoxField = null;
            _audioCloseButtonField = null;
            _audioSliderFields = null;
            _audioIndex = 0;
            _audioAnnounced = false;
            _audioClosing = false;
        }
    }
}
