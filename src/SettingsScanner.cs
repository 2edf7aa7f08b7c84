/*
 * Builds the list of settings rows that the accessibility layer presents for the game's settings
 * menu, by reflecting over a fixed registry of HomeController field names. The registry is built
 * once during static initialization. Each row pairs a control field with its save field, kind,
 * category, and the native methods to call. Scan walks the registry in order, reads each control
 * through reflection, and fills a SettingDefinition with a label, description, options and slider
 * range. Text comes first from the game's localized strings (a positional string array, then the
 * settings localizer cached per HomeController), and otherwise from nearby UI Text found by
 * walking the control's hierarchy. RefreshPresentation reruns only the text-dependent parts on an
 * existing definition, and category names are gathered from grouping Text objects under
 * fullsettingspanel.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility
{
    public static class SettingsScanner
    {
        /// <summary>
        /// Every reflection lookup here uses these flags, so private HomeController fields and
        /// private localizer members are reachable. Static is not included, so a static field with
        /// a matching name is never found.
        /// </summary>
        private const BindingFlags Flags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // ================================================================
        //  Registry — every control in the settings menu.
        //  This is the ONLY thing you maintain when the game updates.
        //  ControlField names verified against HomeController reflection.
        // ================================================================
        private static readonly List<RegEntry> _registry = BuildRegistry();

        /// <summary>
        /// One registry row names the HomeController member to read and says how the resulting
        /// SettingDefinition is filled. Scan copies most fields straight across. A string left null
        /// means "none": no save field, no mixer, or no native method.
        /// </summary>
        private struct RegEntry
        {
            /// <summary>
            /// Name of the HomeController field that holds the control: a Slider, Toggle, Dropdown,
            /// GameObject or GameObject array. If the field is absent or its value is null, Scan
            /// logs it and skips the row entirely.
            /// </summary>
            public string ControlField;
            /// <summary>
            /// Passed through unchanged to SettingDefinition.SaveFieldName. Two rows may share one
            /// save field, as the absolute and relative mouse-mode toggles do.
            /// </summary>
            public string SaveField;
            /// <summary>
            /// Selects which branch of Scan and RefreshPresentation reads the control. Action rows
            /// only receive a label and a method name, never options or a slider range.
            /// </summary>
            public SettingType Type;
            /// <summary>
            /// Key into the dictionary that ReadCategoryNames returns. A key with no entry there
            /// leaves SettingDefinition.Category null.
            /// </summary>
            public string CategoryKey;
            /// <summary>
            /// Copied to the definition unchanged. In the registry it is true only for the
            /// song-preview mute, menu-music mute and jumpscare toggles.
            /// </summary>
            public bool Inverted;
            /// <summary>
            /// Mixer parameter name, copied together with MixerFormula. Both stay null/None for the
            /// music slider and for every row that is not a volume slider.
            /// </summary>
            public string MixerParam;
            public MixerFormula MixerFormula;
            // For Action: which method to invoke on click
            public string ActionMethod;
            public string ActionLabelKey;
            // Explicit localization key (overrides the auto-lookup table)
            public string LabelLocKey;
            /// <summary>
            /// Marks toggles whose HomeController field is a plain GameObject rather than a Toggle
            /// component. Scan and RefreshPresentation then cast to GameObject and search labels
            /// from its transform.
            /// </summary>
            public bool IsGameObjectToggle;
            // Native game flow for sounds and saves
            public string NativeMethod;
            /// <summary>
            /// Name of the save-step method, kept apart from NativeMethod. Several controls rows
            /// share "saveCloseControlsPanel" here.
            /// </summary>
            public string NativeSaveMethod;
        }

        // ---- Localization keys ----

        // Maps each control to its dedicated localized description key, so the
        // Description field holds only the helper text for that control instead of
        // every sibling text under the same parent.
        private static readonly Dictionary<string, string> DescriptionLocalizationKeys = new Dictionary<string, string>
        {
            { "set_tog_streamer_mode",            "settings_streamermode_desc" },
            { "set_tog_disable_mouse",            "settings_keyboardonlytoots_desc" },
            { "setting_tog_multkeysmute",         "settings_multkeysmute_desc" },
            { "setting_tog_abs",                  "settings_defaultmouse_desc" },
            { "setting_tog_rel",                  "settings_altmouse_desc" },
            { "set_tog_accessb_jumpscare",        "settings_jumpscares_02" },
            { "set_tog_accessb_songbgs",          "settings_backgrounds_02" },
            { "set_tog_accessb_hatches",          "settings_hatch_02" },
            { "set_tog_accessb_nobloom",          "settings_bloom_02" },
            { "set_tog_accessb_norainbow",        "settings_bloomflash_02" },
            { "set_tog_accessb_flashing",         "settings_flashing_02" },
            { "set_tog_accessb_chestclicks",      "settings_clicks_02" },
            { "set_tog_accessb_autotoot",         "settings_autotoot_02" },
            { "set_tog_accessb_reversetootinput", "settings_acc_reversebutton_desc" },
            { "bufferpanel",                      "setttings_audbuffer_body" },
            // Sensitivity and Smoothing have no localized description key; they fall
            // back to the live sibling text.
        };

        // For controls without an explicit locKey: uses the game's localized strings.
        private static readonly Dictionary<string, string> LabelLocalizationKeys = new Dictionary<string, string>
        {
            { "set_sld_volume",           "settings_switch_sound_master" },
            { "set_sld_volume_tromb",     "settings_switch_sound_trombone" },
            { "set_sld_volume_airhorn",   "settings_switch_sound_airhorn" },
            { "set_sld_volume_music",     "settings_sound_music" },
            { "set_drp_fullscreenmode",   "settings_displaymode" },
            { "set_drp_resolution",       "settings_resolution" },
            { "set_drp_framerate",        "settings_targetframerate" },
            { "set_drp_antialiasing",     "settings_antialiasing" },
            { "set_tog_motionblur",       "settings_motionblur" },
            { "set_tog_disable_custom_cursor", "settings_graphics_disablecustcursor" },
            { "set_tog_disable_mouse",    "settings_keyboardonlytoots" },
            { "setting_tog_multkeysmute", "settings_multkeysmute" },
            { "controlspanel",            "settings_keyboardbindings" },
            // Baboon (Bab) alliance row labels.
            { "set_drp_baboon_qty",       "settings_pc_bab_allegiance_02" },
            { "set_drp_baboon_pref",      "settings_pc_bab_allegiance_03" },
        };

        // Positions of these keys in HomeController.localized_settings_strings.
        // The array position is the lookup contract for these keys.
        private static readonly Dictionary<string, int> LabelArrayIndices = new Dictionary<string, int>
        {
            { "settings_toggle_on",                 0 },
            { "settings_toggle_off",                1 },
            { "settings_switch_sensitivity_subhead", 2 },
            { "settings_smoothing",                 3 },
            { "settings_mousedir_00",               4 },
            { "settings_mousedir_01",               5 },
            { "settings_mousedir_02",               6 },
            { "settings_mousedir_03",               7 },
            { "settings_mouse_direction",           4 },
            { "settings_settings_header",           8 },
            { "settings_fullscreen_02",             9 },
            { "settings_fullscreen_03",            10 },
            { "settings_fullscreen_04",            11 },
            { "settings_fullscreen_05",            12 },
            { "settings_vsync",                    13 },
            { "settings_switch_timing_01",         14 },
            { "settings_scroll_00",                15 },
            { "settings_scroll_01_min",            16 },
            { "settings_scroll_02_min",            17 },
            { "setttings_audbuffer",               18 },
            { "settings_accessibility_numactive",   19 },
        };
        // Cached HomeController.string_localizer_settings and its getLocalizedText method,
        // reset whenever the owning HomeController changes.
        private static object _settingsLocalizer;
        /// <summary>
        /// Stays null when the localizer object or its getLocalizedText method is not found, and
        /// every lookup that misses the string array then returns null. If the localizer exists but
        /// lacks the method, the localizer is still cached, so the method is not looked up again
        /// for that owner.
        /// </summary>
        private static MethodInfo _getLocalizedText;
        /// <summary>
        /// Compared by reference on every ReadGameLocalized call. A different HomeController clears
        /// both cached values, so they are re-read from the new instance.
        /// </summary>
        private static HomeController _settingsLocalizerOwner;

        // ================================================================
        //  Registry builder
        // ================================================================

        private static List<RegEntry> BuildRegistry()
        {
            var r = new List<RegEntry>();

            // ============================================================
            //  AUDIO
            // ============================================================

            // Volume sliders — native changeVol/changeTrombVol/changeAirhornVol/changeMusicVol.
            r.Add(Sld("set_sld_volume",          "maxvolume",          "audio", "mastervol", MixerFormula.MasterVol, "changeVol"));
            r.Add(Sld("set_sld_volume_tromb",    "maxvolume_tromb",    "audio", "trombvol",  MixerFormula.TrombVol,  "changeTrombVol"));
            r.Add(Sld("set_sld_volume_airhorn",  "maxvolume_airhorn",  "audio", "airhornvol",MixerFormula.AirhornVol,"changeAirhornVol"));
            // The music slider has no mixer parameter: MixerParam is null and MixerFormula is
            // None, with only the native method set.
            r.Add(Sld("set_sld_volume_music",    "maxvolume_music",    "audio", null,MixerFormula.None,             "changeMusicVol"));

            // Audio toggles
            r.Add(TogLoc("set_tog_mute_song_previews",  "mute_previews",       "audio", "settings_pc_songpreviews", true));
            // Here null fills the save-method slot and "clickMenuMusicToggle" becomes
            // NativeMethod, with Inverted set to true.
            r.Add(TogLoc("set_tog_mute_menu_music",     "menu_music_global",   "audio", "settings_switch_mutemenu_01",  true,  null, "clickMenuMusicToggle"));
            r.Add(TogLoc("set_tog_mute_crowd_sounds",   "mute_crowdsounds",    "audio", "settings_mute_crowd_reactions"));
            r.Add(TogLoc("set_tog_streamer_mode",       "streamer_mode",       "audio", "settings_streamermode"));

            // ============================================================
            //  TIMING — open sub-panels
            // ============================================================

            r.Add(Act("latencypanel",   "timing", "openLatencyPanel", "settings_pc_latency"));
            r.Add(Act("bufferpanel",    "timing", "openBufferPanel", "setttings_audbuffer"));

            // ============================================================
            //  GRAPHICS — dropdowns use native changeGraphicSetting
            // ============================================================

            r.Add(Drp("set_drp_fullscreenmode",  "fullscreenmode",  "graphics", null, "changeGraphicSetting"));
            r.Add(Drp("set_drp_resolution",      "resolution",      "graphics", null, "changeGraphicSetting"));
            r.Add(Drp("set_drp_framerate",       "targetframerate", "graphics", null, "changeGraphicSetting"));
            r.Add(Drp("set_drp_antialiasing",    "antialiasing",    "graphics", null, "changeGraphicSetting"));
            // vsync has no entry in LabelLocalizationKeys, so its key is given explicitly here.
            // That key also sits in LabelArrayIndices, so it is read from the string array first.
            r.Add(TogLoc("set_tog_vsync",        "vsync",           "graphics", "settings_vsync", false, null, "changeboolvsync"));
            // With Tog, the slots after the category are inverted, native save method, and native
            // method. So null followed by "changeboolmotionblur" sets only NativeMethod.
            r.Add(Tog("set_tog_motionblur",      "motionblur",      "graphics", false, null, "changeboolmotionblur"));
            r.Add(Tog("set_tog_disable_custom_cursor", "disable_custom_cursor", "graphics", false, null, "changeboolcustomcursor"));

            // ============================================================
            //  CONTROLS
            // ============================================================

            // Mouse movement mode: two GameObject toggles sharing one save field.
            r.Add(GObjTog("setting_tog_abs",    "mouse_movementmode", "controls", "settings_defaultmouse", false, "toggleAbs",    "saveCloseControlsPanel"));
            r.Add(GObjTog("setting_tog_rel",    "mouse_movementmode", "controls", "settings_altmouse",     false, "toggleRel",    "saveCloseControlsPanel"));

            // Same shape as the mouse-mode rows, but with its own save field. Its label key also
            // sits in LabelArrayIndices, at slot 6.
            r.Add(GObjTog("setting_tog_calibrate", "calibrationscreen", "controls", "settings_mousedir_02", false, "toggleCalibrate", "saveCloseControlsPanel"));

            // Passes an explicit label key, then null for the native method, then
            // "saveCloseControlsPanel" for the save method.
            r.Add(Drp("set_drp_mousecontrol",    "mousecontrolmode", "controls", "settings_mousedir_subhead", null, "saveCloseControlsPanel"));

            // Sensitivity / Smoothing
            r.Add(SldLoc("set_sld_mousespeed",  "sensitivity",   "controls", "settings_switch_sensitivity_subhead", "saveCloseControlsPanel", "setSensLabel"));
            r.Add(SldLoc("set_sld_mousesmooth", "mouse_smoothing", "controls", "settings_smoothing",                   "saveCloseControlsPanel", "setSmoothLabel"));

            // Tog's fifth argument is the save method, so "saveCloseControlsPanel" lands in
            // NativeSaveMethod and NativeMethod stays null.
            r.Add(Tog("set_tog_disable_mouse",  "disable_mouse_tooting", "controls", false, "saveCloseControlsPanel"));
            r.Add(Tog("setting_tog_multkeysmute", "multiple_keys_mutes", "controls", false, "saveCloseControlsPanel"));

            // Open Key Bindings panel.
            r.Add(Act("controlspanel",            "controls", "openKeyboardBindingPanel", "settings_keyboardbindings"));

            // ============================================================
            //  ACCESSIBILITY
            // ============================================================

            r.Add(Tog("set_tog_accessb_jumpscare",         "jumpscare",            "accessibility", true));  // Inverted
            r.Add(Tog("set_tog_accessb_flashing",          "acc_reduceflashing",   "accessibility"));
            r.Add(Tog("set_tog_accessb_songbgs",           "acc_disablesongbgs",   "accessibility"));
            r.Add(Tog("set_tog_accessb_chestclicks",       "acc_reducechestclicks","accessibility"));
            r.Add(Tog("set_tog_accessb_hatches",           "acc_unlockhatches",    "accessibility"));
            r.Add(Tog("set_tog_accessb_nobloom",           "acc_nochampbloom",     "accessibility"));
            r.Add(Tog("set_tog_accessb_autotoot",          "acc_autotoot",         "accessibility"));
            r.Add(Tog("set_tog_accessb_norainbow",         "acc_nochamprainbow",   "accessibility"));
            r.Add(Tog("set_tog_accessb_reversetootinput",  "acc_reversetootinput", "accessibility"));

            // Baboon Allegiance.
            r.Add(Drp("set_drp_baboon_qty",  "baboonqty",  "baboon"));
            r.Add(Drp("set_drp_baboon_pref", "baboonpref", "baboon"));

            // ============================================================
            //  COLLECTIONS
            // ============================================================

            r.Add(Act("customspanel", "collections", "openCustomsPanel", "settings_customs_name"));

            // The language row is declared as a Dropdown, but its field is a GameObject array of
            // buttons. Scan and RefreshPresentation therefore handle it in a branch keyed on the
            // name "language_buttons", not on Type. It has no SaveField, and "changeLanguage"
            // becomes ActionMethodName.
            r.Add(new RegEntry {
                ControlField   = "language_buttons",
                Type           = SettingType.Dropdown,
                CategoryKey    = "language",
                ActionLabelKey = "settings_language_title",
                ActionMethod   = "changeLanguage",
            });

            return r;
        }

        /// <summary>
        /// Only the control, type, category, method and label key are set. Every other field keeps
        /// its default, so IsGameObjectToggle is false and there is no save field.
        /// </summary>
        private static RegEntry Act(string ctrl, string cat, string method, string locKey)
        {
            return new RegEntry {
                ControlField   = ctrl,
                Type           = SettingType.Action,
                CategoryKey    = cat,
                ActionMethod   = method,
                ActionLabelKey = locKey,
            };
        }

        // Shorthand constructors
        private static RegEntry Sld(string ctrl, string save, string cat, string mixer = null, MixerFormula formula = MixerFormula.None, string nativeMethod = null) =>
            new RegEntry { ControlField = ctrl, SaveField = save, Type = SettingType.Slider, CategoryKey = cat, MixerParam = mixer, MixerFormula = formula, NativeMethod = nativeMethod };

        /// <summary>
        /// Toggle shorthand without a label key. The label comes from the auto-map or FindLabel.
        /// </summary>
        private static RegEntry Tog(string ctrl, string save, string cat, bool inverted = false, string nativeSaveMethod = null, string nativeMethod = null) =>
            new RegEntry { ControlField = ctrl, SaveField = save, Type = SettingType.Toggle, CategoryKey = cat, Inverted = inverted, NativeSaveMethod = nativeSaveMethod, NativeMethod = nativeMethod };

        /// <summary>
        /// Always sets IsGameObjectToggle and takes a required label key. Its trailing arguments
        /// are ordered native method, then native save method.
        /// </summary>
        private static RegEntry GObjTog(string ctrl, string save, string cat, string locKey, bool inverted = false, string nativeMethod = null, string nativeSaveMethod = null) =>
            new RegEntry { ControlField = ctrl, SaveField = save, Type = SettingType.Toggle, CategoryKey = cat, LabelLocKey = locKey, Inverted = inverted, IsGameObjectToggle = true, NativeMethod = nativeMethod, NativeSaveMethod = nativeSaveMethod };

        /// <summary>
        /// Used both for real Dropdown fields and with only three arguments, which leaves the label
        /// key and both methods null.
        /// </summary>
        private static RegEntry Drp(string ctrl, string save, string cat, string locKey = null, string nativeMethod = null, string nativeSaveMethod = null) =>
            new RegEntry { ControlField = ctrl, SaveField = save, Type = SettingType.Dropdown, CategoryKey = cat, LabelLocKey = locKey, NativeMethod = nativeMethod, NativeSaveMethod = nativeSaveMethod };

        /// <summary>
        /// Slider shorthand that carries a label key instead of mixer data, so MixerFormula stays
        /// None.
        /// </summary>
        private static RegEntry SldLoc(string ctrl, string save, string cat, string locKey, string nativeSaveMethod = null, string nativeMethod = null) =>
            new RegEntry { ControlField = ctrl, SaveField = save, Type = SettingType.Slider, CategoryKey = cat, LabelLocKey = locKey, NativeSaveMethod = nativeSaveMethod, NativeMethod = nativeMethod };

        private static RegEntry TogLoc(string ctrl, string save, string cat, string locKey, bool inverted = false, string nativeSaveMethod = null, string nativeMethod = null) =>
            new RegEntry { ControlField = ctrl, SaveField = save, Type = SettingType.Toggle, CategoryKey = cat, Inverted = inverted, LabelLocKey = locKey, NativeSaveMethod = nativeSaveMethod, NativeMethod = nativeMethod };

        // ================================================================
        //  Helpers
        // ================================================================

        /// Effective label localization key: explicit LabelLocKey wins; otherwise the
        /// per-ControlField map.
        private static string EffectiveLabelKey(RegEntry entry)
        {
            if (!string.IsNullOrEmpty(entry.LabelLocKey)) return entry.LabelLocKey;
            return LookupLabelKey(entry.ControlField);
        }

        /// ControlField -> localization key (auto-map, used when RegEntry.LabelLocKey is null).
        private static string LookupLabelKey(string controlField)
        {
            if (string.IsNullOrEmpty(controlField)) return null;
            string key;
            return LabelLocalizationKeys.TryGetValue(controlField, out key) ? key : null;
        }

        /// ControlField -> description localization key (optional).
        private static string LookupDescriptionKey(string controlField)
        {
            if (string.IsNullOrEmpty(controlField)) return null;
            string key;
            return DescriptionLocalizationKeys.TryGetValue(controlField, out key) ? key : null;
        }

        /// <summary>
        /// Two-stage lookup that returns null, never a placeholder. Example for
        /// "settings_smoothing": the key maps to slot 3. If the array has at least four entries and
        /// slot 3 is non-empty, that string is returned as stored, without rich-text stripping.
        /// Otherwise the localizer is asked and its answer is filtered.
        /// </summary>
        private static string ReadGameLocalized(HomeController hc, string key)
        {
            if (string.IsNullOrEmpty(key)) return null;

            int arrayIndex;
            if (LabelArrayIndices.TryGetValue(key, out arrayIndex))
            {
                try
                {
                    // The array field is looked up on every call and is not cached. Any exception
                    // here is logged, and the lookup continues with the localizer.
                    var arrField = typeof(HomeController).GetField(
                        "localized_settings_strings", Flags);
                    var arr = arrField?.GetValue(hc) as string[];
                    if (arr != null && arrayIndex >= 0 && arrayIndex < arr.Length &&
                        !string.IsNullOrEmpty(arr[arrayIndex]))
                    {
                        return arr[arrayIndex];
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.Log(LogCategory.Handler, "Scanner",
                        "Localized array error for '" + key + "': " + ex.Message);
                }
            }

            try
            {
                // The localizer belongs to a specific HomeController, so switching owners drops
                // the cached object and method before reading from the new owner.
                if (_settingsLocalizerOwner != hc)
                {
                    _settingsLocalizerOwner = hc;
                    _settingsLocalizer = null;
                    _getLocalizedText = null;
                }

                // If the field is missing or its value is null, _settingsLocalizer stays null and
                // the read is retried on the next call.
                if (_settingsLocalizer == null)
                {
                    var locField = typeof(HomeController).GetField("string_localizer_settings", Flags);
                    _settingsLocalizer = locField?.GetValue(hc);
                    if (_settingsLocalizer != null)
                        _getLocalizedText = _settingsLocalizer.GetType().GetMethod("getLocalizedText");
                }
                if (_getLocalizedText == null) return null;

                // A result that is not a string becomes null through the as-cast and is then
                // treated as missing.
                string result = _getLocalizedText.Invoke(_settingsLocalizer, new object[] { key }) as string;
                if (string.IsNullOrEmpty(result)) return null;
                // Tags are stripped before the placeholder checks, so the comparisons below see
                // the visible text.
                result = GameTextReader.StripRichText(result);

                // Treats the answer as unresolved when it echoes the key back, starts with "Oops",
                // or contains "missing" in any letter case. Any text containing that word is
                // therefore rejected, whatever else it says.
                if (result == key || result.StartsWith("Oops") ||
                    result.IndexOf("missing", StringComparison.OrdinalIgnoreCase) >= 0)
                    return null;

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions from reflection or from inside getLocalizedText end up here. They are
                // logged and the lookup yields null.
                DebugLogger.Log(LogCategory.Handler, "Scanner",
                    "Localizer error for '" + key + "': " + ex.Message);
                return null;
            }
        }

        /// Used by SettingsReaction to voice panel header and subheader chrome.
        public static string GetSettingsText(HomeController hc, string key)
        {
            return ReadGameLocalized(hc, key);
        }

        // ================================================================
        //  Scan — reads field values, builds SettingDefinitions
        // ================================================================

        public static List<SettingDefinition> Scan(HomeController hc)
        {
            var results = new List<SettingDefinition>();
            if (hc == null) return results;

            var type = typeof(HomeController);

            // Read category header names from UI
            var categoryNames = ReadCategoryNames(hc);

            foreach (var entry in _registry)
            {
                var field = type.GetField(entry.ControlField, Flags);
                if (field == null)
                {
                    DebugLogger.Log(LogCategory.Handler, "Scanner",
                        "Field not found: " + entry.ControlField);
                    continue;
                }

                var value = field.GetValue(hc);
                if (value == null)
                {
                    DebugLogger.Log(LogCategory.Handler, "Scanner",
                        "Field null: " + entry.ControlField);
                    continue;
                }

                var def = new SettingDefinition
                {
                    ControlFieldName       = entry.ControlField,
                    SaveFieldName          = entry.SaveField,
                    Type                   = entry.Type,
                    Inverted               = entry.Inverted,
                    MixerParam             = entry.MixerParam,
                    MixerFormula           = entry.MixerFormula,
                    IsGameObjectToggle     = entry.IsGameObjectToggle,
                    NativeMethodName       = entry.NativeMethod,
                    NativeSaveMethodName   = entry.NativeSaveMethod,
                    CategoryKey            = entry.CategoryKey,
                    // Actions: ActionLabelKey holds the row's own localization key.
                    // Controls: LabelLocKey override + per-ControlField auto-map.
                    LabelLocalizationKey   = (entry.ActionLabelKey != null)
                                                ? entry.ActionLabelKey
                                                : EffectiveLabelKey(entry),
                    Description            = ReadGameLocalized(hc, LookupDescriptionKey(entry.ControlField)),
                };

                string catKey = entry.CategoryKey;
                // Set before the branches so that Action rows using "@category" can read it as
                // their label.
                def.Category = categoryNames.ContainsKey(catKey) ? categoryNames[catKey] : null;

                // The language row is added even when the value is not a non-empty GameObject
                // array. In that case only the base fields copied above are set.
                if (entry.ControlField == "language_buttons")
                {
                    GameObject[] languageButtons = value as GameObject[];
                    if (languageButtons != null && languageButtons.Length > 0)
                    {
                        // Label
                        def.Label = ReadGameLocalized(hc, "settings_language_title");
                        if (string.IsNullOrEmpty(def.Label))
                            def.Label = FindLanguageLabel(languageButtons);

                        // Options
                        def.ActionMethodName = entry.ActionMethod;
                        def.DropdownOptions = new List<string>();
                        // Buttons without visible text are dropped. So if any are skipped, an
                        // option's position no longer equals the button index that CurrentIndex
                        // refers to.
                        for (int i = 0; i < languageButtons.Length; i++)
                        {
                            string optText = GameTextReader.GetTextInChildren(languageButtons[i]);
                            if (!string.IsNullOrEmpty(optText))
                                def.DropdownOptions.Add(optText);
                        }

                        // Current index
                        var langIndexField = type.GetField("previous_language_index", Flags);
                        def.CurrentIndex = langIndexField != null ? (int)langIndexField.GetValue(hc) : 0;
                    }
                    results.Add(def);
                    continue;
                }

                if (entry.Type == SettingType.Action)
                {
                    // For "@category" the label is the category name, which may be null if the
                    // category was not found. FindActionLabel then takes over.
                    def.Label = (entry.ActionLabelKey == "@category") ? def.Category : ReadGameLocalized(hc, entry.ActionLabelKey);

                    if (string.IsNullOrEmpty(def.Label))
                        def.Label = FindActionLabel(value as GameObject, entry.ActionMethod);
                    def.ActionMethodName = entry.ActionMethod;

                    results.Add(def);
                    continue;
                }

                // Only Slider, Toggle and Dropdown rows reach this switch. A value that fails its
                // cast leaves the label null, which is logged below.
                switch (entry.Type)
                {
                    case SettingType.Slider:
                        var sld = value as Slider;
                        if (sld != null)
                        {
                            // The effective key is computed twice with the same result. A null key
                            // skips the localizer, and the label falls back to FindLabel.
                            string locLabel = !string.IsNullOrEmpty(EffectiveLabelKey(entry))
                                    ? ReadGameLocalized(hc, EffectiveLabelKey(entry)) : null;
                            def.Label   = string.IsNullOrEmpty(locLabel) ? FindLabel(sld, SettingType.Slider) : locLabel;
                            // Only the range is captured. The slider's current value is not stored
                            // in the definition.
                            def.SliderMin = sld.minValue;
                            def.SliderMax = sld.maxValue;
                        }
                        break;

                    case SettingType.Toggle:
                        if (entry.IsGameObjectToggle)
                        {
                            var toggleObj = value as GameObject;
                            if (toggleObj != null)
                            {
                                // Label only — the current state is read live elsewhere.
                                string objLoc = !string.IsNullOrEmpty(EffectiveLabelKey(entry))
                                        ? ReadGameLocalized(hc, EffectiveLabelKey(entry)) : null;
                                // def.Label is still null at this point because def was just
                                // created, so in Scan this check always passes.
                                if (string.IsNullOrEmpty(def.Label))
                                    def.Label   = string.IsNullOrEmpty(objLoc) ? FindLabel(toggleObj.transform, SettingType.Toggle) : objLoc;
                            }
                        }
                        else
                        {
                            var tog = value as Toggle;
                            if (tog != null)
                            {
                                string locLabel = !string.IsNullOrEmpty(EffectiveLabelKey(entry))
                                        ? ReadGameLocalized(hc, EffectiveLabelKey(entry)) : null;
                                def.Label   = string.IsNullOrEmpty(locLabel) ? FindLabel(tog, SettingType.Toggle) : locLabel;
                                // Current value is not snapshotted here; it is read live.
                            }
                        }
                        break;

                    case SettingType.Dropdown:
                        var drp = value as Dropdown;
                        if (drp != null)
                        {
                            // As in the toggle branch, def.Label is still null here, so the
                            // localized key is tried whenever one exists.
                            if (string.IsNullOrEmpty(def.Label) && !string.IsNullOrEmpty(EffectiveLabelKey(entry)))
                                def.Label = ReadGameLocalized(hc, EffectiveLabelKey(entry));
                            if (string.IsNullOrEmpty(def.Label))
                                def.Label = FindLabel(drp, SettingType.Dropdown);
                            // A snapshot taken at scan time. Options keep drp.options order with
                            // rich text stripped, so CurrentIndex indexes DropdownOptions
                            // directly.
                            def.CurrentIndex = drp.value;
                            def.DropdownOptions = new List<string>();
                            foreach (var opt in drp.options)
                                def.DropdownOptions.Add(GameTextReader.StripRichText(opt.text));
                        }
                        break;
                }

                // A missing label does not drop the row. The row is still added, so callers must
                // handle a null Label.
                if (string.IsNullOrEmpty(def.Label))
                    DebugLogger.Log(LogCategory.Handler, "Scanner",
                        "No trustworthy label for: " + entry.ControlField);

                results.Add(def);
            }

            DebugLogger.Log(LogCategory.Handler, "Scanner", string.Format("Scanned {0} settings", results.Count));
            return results;
        }

        /// Reruns the parts of a scan that change after the fullsettingspanel opens or
        /// the Language selection changes: localized strings, fresh Dropdown labels,
        /// and the language_buttons index.
        public static void RefreshPresentation(HomeController hc, SettingDefinition def)
        {
            if (hc == null || def == null || string.IsNullOrEmpty(def.ControlFieldName)) return;
            try
            {
                var field = typeof(HomeController).GetField(def.ControlFieldName, Flags);
                var value = field?.GetValue(hc);
                if (value == null) return;

                if (def.ControlFieldName == "language_buttons")
                {
                    var buttons = value as GameObject[];
                    // Uses the stored key, which for this row is "settings_language_title",
                    // falling back to text beside the buttons.
                    string locLabel = ReadGameLocalized(hc, def.LabelLocalizationKey);
                    def.Label = !string.IsNullOrEmpty(locLabel)
                        ? locLabel
                        : FindLanguageLabel(buttons);

                    // When the value is not a GameObject array, the previous options are kept and
                    // only the label and index are refreshed.
                    if (buttons != null)
                    {
                        def.DropdownOptions = new List<string>();
                        for (int i = 0; i < buttons.Length; i++)
                        {
                            string optText = GameTextReader.GetTextInChildren(buttons[i]);
                            if (!string.IsNullOrEmpty(optText))
                                def.DropdownOptions.Add(optText);
                        }
                    }

                    var langIndexField = typeof(HomeController).GetField("previous_language_index", Flags);
                    // The index is refreshed only while language_popup_fullobj is not active in
                    // the hierarchy. If that object cannot be found, the null-coalescing default
                    // treats the popup as closed and the index is read.
                    if (langIndexField != null && !((typeof(HomeController).GetField("language_popup_fullobj", Flags)?.GetValue(hc) as GameObject)?.activeInHierarchy ?? false))
                        def.CurrentIndex = (int)langIndexField.GetValue(hc);
                    return;
                }

                // Action rows return before the description step, so their Description stays
                // whatever Scan set.
                if (def.Type == SettingType.Action)
                {
                    // Action rows: label localization only.
                    string locLabel = ReadGameLocalized(hc, def.LabelLocalizationKey);
                    def.Label = !string.IsNullOrEmpty(locLabel)
                        ? locLabel
                        : FindActionLabel(value as GameObject, def.ActionMethodName);
                    return;
                }

                // Refresh localized text — may have changed since scan.
                string locLabelRefresh = ReadGameLocalized(hc, def.LabelLocalizationKey);

                if (def.Type == SettingType.Slider)
                {
                    var sld = value as Slider;
                    if (sld != null)
                    {
                        def.SliderMin = sld.minValue;
                        def.SliderMax = sld.maxValue;
                        def.Label = !string.IsNullOrEmpty(locLabelRefresh) ? locLabelRefresh : FindLabel(sld, SettingType.Slider);
                    }
                }
                else if (def.Type == SettingType.Toggle)
                {
                    if (def.IsGameObjectToggle)
                    {
                        var toggleObj = value as GameObject;
                        // If the value is not a GameObject and no localized text exists, the label
                        // becomes null.
                        def.Label = !string.IsNullOrEmpty(locLabelRefresh)
                            ? locLabelRefresh
                            : (toggleObj != null ? FindLabel(toggleObj.transform, SettingType.Toggle) : null);
                    }
                    else
                    {
                        var tog = value as Toggle;
                        def.Label = !string.IsNullOrEmpty(locLabelRefresh)
                            ? locLabelRefresh
                            : (tog != null ? FindLabel(tog, SettingType.Toggle) : null);
                    }
                }
                else if (def.Type == SettingType.Dropdown)
                {
                    var drp = value as Dropdown;
                    if (drp != null)
                    {
                        // Options and selection are rebuilt from the live dropdown, so a language
                        // change also refreshes the option texts.
                        def.Label = !string.IsNullOrEmpty(locLabelRefresh) ? locLabelRefresh : FindLabel(drp, SettingType.Dropdown);
                        def.CurrentIndex = drp.value;
                        def.DropdownOptions = new List<string>();
                        foreach (var opt in drp.options)
                            def.DropdownOptions.Add(GameTextReader.StripRichText(opt.text));
                    }
                }

                // Prefer the dedicated localized description key when one is registered
                // for this ControlField; otherwise read the live sibling texts.
                string locDescription = ReadGameLocalized(hc, LookupDescriptionKey(def.ControlFieldName));
                def.Description = !string.IsNullOrEmpty(locDescription)
                    ? locDescription
                    : ReadLiveDescription(value as Component, def.Label);
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "Scanner",
                    "Live setting text error for '" + def.ControlFieldName + "': " + ex.Message);
            }
        }

        /// <summary>
        /// For each non-null button with a parent, scans that parent's children in order and
        /// returns the first child that is not a control and has non-value text in its subtree.
        /// Children that are Selectables, such as the language buttons themselves, are skipped.
        /// </summary>
        private static string FindLanguageLabel(GameObject[] buttons)
        {
            if (buttons == null) return null;
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] == null) continue;
                Transform parent = buttons[i].transform.parent;
                if (parent == null) continue;
                for (int c = 0; c < parent.childCount; c++)
                {
                    Transform child = parent.GetChild(c);
                    if (child.GetComponent<Selectable>() != null) continue;
                    string text = GameTextReader.GetTextInChildren(child.gameObject);
                    if (!string.IsNullOrEmpty(text) && !IsValueOnly(text))
                        return text;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries three sources in order: a button whose inspector-assigned onClick calls the action
        /// method, then a direct non-control child's own text, then any non-control Text anywhere
        /// under the panel. It returns null when all three fail.
        /// </summary>
        private static string FindActionLabel(GameObject panel, string actionMethod)
        {
            if (panel == null) return null;

            // Prefer a native button that opens the panel; then a direct non-control title.
            if (!string.IsNullOrEmpty(actionMethod))
            {
                // Includes inactive buttons, so a matching button on a hidden part of the panel
                // can still supply the label.
                var buttons = panel.GetComponentsInChildren<Button>(true);
                for (int i = 0; i < buttons.Length; i++)
                {
                    var button = buttons[i];
                    if (button == null) continue;
                    bool matches = false;
                    // Only persistent listeners are visible through these calls, and the method
                    // name must match exactly. Listeners added from code with AddListener are not
                    // seen.
                    for (int e = 0; e < button.onClick.GetPersistentEventCount(); e++)
                    {
                        if (string.Equals(button.onClick.GetPersistentMethodName(e), actionMethod, StringComparison.Ordinal))
                        {
                            matches = true;
                            break;
                        }
                    }
                    if (!matches) continue;

                    // For a matching button, its text is tried first, then a tooltip, then an
                    // image description. If all are empty, the loop moves on to the next matching
                    // button.
                    string text = GameTextReader.GetTextInChildren(button.gameObject);
                    if (!string.IsNullOrEmpty(text) && !IsValueOnly(text))
                        return text;

                    string tip = ImageButtonReader.FindTooltipText(button);
                    if (!string.IsNullOrEmpty(tip))
                        return tip;
                    string describedImage = ImageButtonReader.Describe(button);
                    if (!string.IsNullOrEmpty(describedImage))
                        return describedImage;
                }
            }

            // Reads only each direct child's own text, not its descendants, and skips children
            // that are controls.
            for (int c = 0; c < panel.transform.childCount; c++)
            {
                Transform child = panel.transform.GetChild(c);
                if (child.GetComponent<Selectable>() != null) continue;
                string text = GameTextReader.GetText(child.gameObject);
                if (!string.IsNullOrEmpty(text) && !IsValueOnly(text))
                    return text;
            }

            // Last pass over every Text under the panel, inactive ones included, skipping any Text
            // that sits on or under a Selectable.
            var texts = panel.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i].GetComponentInParent<Selectable>() != null) continue;
                string text = GameTextReader.GetText(texts[i].gameObject);
                if (!string.IsNullOrEmpty(text) && !IsValueOnly(text))
                    return text;
            }

            return null;
        }

        /// Reads helper text that lives next to a settings control: walks every
        /// direct child of the control's parent, skips the control itself, the label
        /// and value-only texts, and joins the rest.
        ///
        /// Gate: returns nothing if the parent contains any other Selectable besides
        /// the control itself, since the surrounding text then belongs to other controls.
        private static string ReadLiveDescription(Component control, string label)
        {
            // A control without a parent has no siblings to read.
            if (control == null || control.transform.parent == null) return null;
            Transform parent = control.transform.parent;

            // The control itself and anything under it pass IsDescendantOf. Any other Selectable
            // under the parent, even an inactive one, makes the method return null. Example: a
            // Toggle alone with two Text siblings passes, while a panel holding both a Slider and
            // a Toggle returns null for either.
            var others = parent.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < others.Length; i++)
            {
                if (others[i] != null &&
                    !IsDescendantOf(others[i].transform, control.transform)) return null;
            }

            var desc = new List<string>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform sib = parent.GetChild(i);
                if (sib == control.transform) continue;
                // Siblings that are controls or contain one are skipped, including inactive nested
                // controls.
                if (sib.GetComponent<Selectable>() != null) continue;
                if (sib.GetComponentInChildren<Selectable>(true) != null) continue;

                Text t = sib.GetComponent<Text>();
                // Only a Text on the sibling itself counts, and only while it is active in the
                // hierarchy.
                if (t == null || !t.gameObject.activeInHierarchy) continue;

                string text = GameTextReader.GetRenderedText(t.gameObject);
                if (string.IsNullOrEmpty(text)) continue;
                if (IsValueOnly(text)) continue;
                // Drops the text equal to the row's label and the same placeholder forms that
                // ReadGameLocalized rejects.
                if (!string.IsNullOrEmpty(label) && string.Equals(text, label, StringComparison.Ordinal)) continue;
                if (text.StartsWith("Oops") ||
                    text.IndexOf("missing", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                // Duplicates are dropped and the rest joined in sibling order. Example: "Reduces
                // flashes" and "Applies in songs" become "Reduces flashes. Applies in songs".
                if (seen.Add(text)) desc.Add(text);
            }

            return desc.Count > 0 ? string.Join(". ", desc.ToArray()) : null;
        }

        /// <summary>
        /// Walks up from child through its parents. Returns true when child equals parent as well,
        /// which is what lets the control itself pass the gate in ReadLiveDescription.
        /// </summary>
        private static bool IsDescendantOf(Transform child, Transform parent)
        {
            for (Transform t = child; t != null; t = t.parent)
                if (t == parent) return true;
            return false;
        }

        /// Reads the on-screen label of a control found by its HomeController field name.
        public static string ReadLiveControlLabel(HomeController hc, string controlFieldName, SettingType type)
        {
            if (hc == null || string.IsNullOrEmpty(controlFieldName)) return null;
            try
            {
                var field = typeof(HomeController).GetField(controlFieldName, Flags);
                var value = field?.GetValue(hc);
                var comp = value as Component;
                if (comp != null) return FindLabel(comp, type);
                var go = value as GameObject;
                return go != null ? FindLabel(go.transform, type) : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tries strategies in a fixed order and returns the first text accepted by GetValidText.
        /// Strategies that need a parent are skipped when the control has none. For dropdowns,
        /// option texts and the current selection text are excluded first, so a selected value is
        /// not mistaken for the label.
        /// </summary>
        private static string FindLabel(Component control, SettingType type)
        {
            Transform parent = control.transform.parent;

            // Build exclusion set: known option and selected texts to avoid confusing options with labels
            HashSet<string> excludeTexts = null;
            if (type == SettingType.Dropdown)
            {
                var drp = control as Dropdown;
                if (drp != null)
                {
                    excludeTexts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var opt in drp.options)
                    {
                        string stripped = GameTextReader.StripRichText(opt.text);
                        if (!string.IsNullOrEmpty(stripped)) excludeTexts.Add(stripped);
                    }
                    // If current selection valueText exists natively, exclude it
                    var selText = control.transform.Find("Label");
                    if (selText != null)
                    {
                        var t = selText.GetComponent<Text>();
                        if (t != null)
                        {
                            string s = GameTextReader.GetText(t.gameObject);
                            if (!string.IsNullOrEmpty(s)) excludeTexts.Add(s);
                        }
                    }
                }
            }

            // Strategy 0: Sliders — the parent panel's own Text
            if (type == SettingType.Slider && parent != null)
            {
                string parentText = GetValidText(parent.GetComponent<Text>(), excludeTexts);
                if (parentText != null) return parentText;
            }

            // Strategy A: Label is the first text child of the panel before the control
            if (type == SettingType.Toggle && parent != null && parent.childCount <= 5)
            {
                for (int i = 0; i < parent.childCount; i++)
                {
                    var sibling = parent.GetChild(i);
                    if (sibling == control.transform) break;
                    
                    string txt = GetValidText(sibling.GetComponent<Text>(), excludeTexts);
                    if (txt != null) return txt;
                }
            }

            // Strategy B: Explicit "Label" child (Toggle)
            if (type == SettingType.Toggle)
            {
                // Reached when no earlier sibling in a small container gave text, or the container
                // has more than five children.
                var labelTransform = control.transform.Find("Label");
                if (labelTransform != null)
                {
                    string txt = GetValidText(labelTransform.GetComponent<Text>(), excludeTexts);
                    if (txt != null) return txt;
                }
            }

            // Strategy C: Walk preceding siblings
            if (parent != null)
            {
                int siblingIndex = control.transform.GetSiblingIndex();
                // Walks backwards from the nearest preceding sibling. It stops at a sibling that
                // is itself a control, whose text would belong to that control, and skips siblings
                // that only contain an active control.
                for (int i = siblingIndex - 1; i >= 0; i--)
                {
                    var sibling = parent.GetChild(i);
                    
                    // Stop walking if we hit another interactive control
                    if (sibling.GetComponent<Selectable>() != null) break;
                    if (sibling.GetComponentInChildren<Selectable>(false) != null) continue;

                    // Read sibling's own text
                    string txt = GetValidText(sibling.GetComponent<Text>(), excludeTexts);
                    if (txt != null) return txt;

                    // Read nested text (e.g. sibling is an empty container, text is inside)
                    var t = sibling.GetComponentInChildren<Text>(false);
                    txt = GetValidText(t, excludeTexts);
                    if (txt != null) return txt;
                }
            }

            // Strategy D: Parent's own Text (fallback)
            if (parent != null)
            {
                // For sliders this repeats the Strategy 0 check. For toggles and dropdowns it is
                // the only time the parent's own Text is tried.
                string txt = GetValidText(parent.GetComponent<Text>(), excludeTexts);
                if (txt != null) return txt;
            }

            return null;
        }

        /// <summary>
        /// Rejects null, empty and value-only text, excluded text (matched case-insensitively for
        /// dropdowns), and resolution-like text. Otherwise the text is returned as GetText produced
        /// it.
        /// </summary>
        private static string GetValidText(Text t, HashSet<string> excludeTexts = null)
        {
            if (t == null) return null;
            string s = GameTextReader.GetText(t.gameObject);
            if (string.IsNullOrEmpty(s)) return null;
            if (IsValueOnly(s)) return null;
            if (excludeTexts != null && excludeTexts.Contains(s)) return null;
            if (IsResolutionText(s)) return null;
            return s;
        }

        /// Resolution display format is "{width} x {height}".
        private static bool IsResolutionText(string text)
        {
            // Example: "1920 x 1080" (11 characters) is rejected as a value. Text containing " x "
            // that is 20 or more characters long is still accepted.
            return text.Contains(" x ") && text.Length < 20;
        }

        /// <summary>
        /// Decides that text is a value rather than a label. This covers empty text, on/off in
        /// English in any case, the localized toggle_on/toggle_off strings (exact match), a few
        /// fixed single words, percentages, and plain numbers. Parsing uses the current culture,
        /// and the default style allows surrounding whitespace, so "100 %" trims to "100 " and
        /// counts as a value.
        /// </summary>
        private static bool IsValueOnly(string text)
        {
            if (string.IsNullOrEmpty(text)) return true;
            string trimmed = text.Trim();
            string upper = trimmed.ToUpperInvariant();
            if (upper == "ON" || upper == "OFF") return true;
            if (trimmed == Loc.Get("toggle_on") || trimmed == Loc.Get("toggle_off")) return true;
            if (trimmed == "开" || trimmed == "关" || trimmed == "An" || trimmed == "Aus") return true;

            // Percentage value? e.g. "100%" or "100 %"
            if (trimmed.EndsWith("%"))
            {
                float val;
                if (float.TryParse(trimmed.TrimEnd('%'), out val)) return true;
            }

            // Just a number? e.g. "100" (Latency offset)
            float numeric;
            // Any parsable number, such as "-3" or "1e3", counts as a value, so a purely numeric
            // text is never chosen as a label.
            if (float.TryParse(trimmed, out numeric)) return true;

            return false;
        }

        // ================================================================
        //  Category name extraction
        // ================================================================

        private static Dictionary<string, string> ReadCategoryNames(HomeController hc)
        {
            var names = new Dictionary<string, string>();
            if (hc.fullsettingspanel == null) return names;

            TryReadGroupingText(hc, "txt_grouping_audio",          "audio",          names);
            TryReadGroupingText(hc, "txt_grouping_graphics",       "graphics",       names);
            TryReadGroupingText(hc, "txt_grouping_controls",       "controls",       names);
            TryReadGroupingText(hc, "txt_grouping_timing",         "timing",         names);
            TryReadGroupingText(hc, "txt_grouping_accessibility",  "accessibility",  names);
            TryReadGroupingText(hc, "txt_grouping_allegiance",     "baboon",         names);
            TryReadGroupingText(hc, "txt_grouping_language",       "language",       names);

            // Custom songs — localized key (settings_customs_name).
            string customsLocalized = ReadGameLocalized(hc, "settings_customs_name");
            if (!string.IsNullOrEmpty(customsLocalized))
                names["collections"] = customsLocalized;

            SearchGroupingTexts(hc.fullsettingspanel, names);

            return names;
        }

        /// <summary>
        /// A Text value is stored through GetText whenever its raw text is non-empty, even if
        /// GetText returns empty. A GameObject is stored only when text in its children is
        /// non-empty. A missing field, a null value or any other type changes nothing.
        /// </summary>
        private static void TryReadGroupingText(HomeController hc, string fieldName, string catKey,
            Dictionary<string, string> names)
        {
            var field = typeof(HomeController).GetField(fieldName, Flags);
            if (field == null) return;

            var value = field.GetValue(hc);

            // Could be Text component
            Text t = value as Text;
            if (t != null && !string.IsNullOrEmpty(t.text))
            {
                names[catKey] = GameTextReader.GetText(t.gameObject);
                return;
            }

            // Could be GameObject containing a Text
            GameObject go = value as GameObject;
            if (go != null)
            {
                string txt = GameTextReader.GetTextInChildren(go);
                if (!string.IsNullOrEmpty(txt))
                    names[catKey] = txt;
            }
        }

        /// <summary>
        /// Covers all Text objects under the panel, inactive ones included, whose lowercased names
        /// start with one of the three prefixes. Values found here overwrite those read from
        /// fields.
        /// </summary>
        private static void SearchGroupingTexts(GameObject panel, Dictionary<string, string> names)
        {
            // Search for any Text whose name starts with txt_grouping, txt_section or txt_header
            var texts = panel.GetComponentsInChildren<Text>(true);
            foreach (var t in texts)
            {
                string n = t.gameObject.name.ToLowerInvariant();
                if (!n.StartsWith("txt_grouping") && !n.StartsWith("txt_section") &&
                    !n.StartsWith("txt_header"))
                    continue;

                string val = GameTextReader.GetText(t.gameObject);
                if (string.IsNullOrEmpty(val) || IsValueOnly(val))
                    continue;

                // The first keyword in this order wins. For example, "txt_grouping_audio_controls"
                // maps to audio. A name that matches no keyword is only logged.
                if (n.Contains("audio"))        names["audio"] = val;
                else if (n.Contains("graphic")) names["graphics"] = val;
                else if (n.Contains("control")) names["controls"] = val;
                else if (n.Contains("timing") || n.Contains("latency"))        names["timing"] = val;
                else if (n.Contains("accessib")) names["accessibility"] = val;
                else if (n.Contains("baboon") || n.Contains("allegiance")) names["baboon"] = val;
                else if (n.Contains("collection")) names["collections"] = val;
                else if (n.Contains("language"))    names["language"] = val;

                DebugLogger.Log(LogCategory.Handler, "Scanner",
                    "Category '" + n + "' = '" + val + "'");
            }

            FindCategoryNameNearControls(panel, names);
        }

        private static void FindCategoryNameNearControls(GameObject panel, Dictionary<string, string> names)
        {
            // Walks every Text under the panel, skipping texts attached to controls.
            var texts = panel.GetComponentsInChildren<Text>(true);
            foreach (var t in texts)
            {
                string n = t.gameObject.name.ToLowerInvariant();
                string val = GameTextReader.GetText(t.gameObject);
                if (string.IsNullOrEmpty(val) || IsValueOnly(val)) continue;

                // Skip if it's already attached to a control (parent check)
                if (t.GetComponent<Selectable>() != null) continue;
                var parentSelectable = t.transform.parent?.GetComponent<Selectable>();
                if (parentSelectable != null) continue;
            }
        }
    }
}
