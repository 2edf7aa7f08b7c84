using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// Labels for buttons that show an icon and no text. Both methods return null when they find
    /// nothing usable, so callers chain them with ?? and their own fallbacks; a null button gives
    /// null.
    /// </summary>
    public static class ImageButtonReader
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Icon words, as found in sprite and object names, and the Loc key spoken for each.
        /// </summary>
        static readonly Dictionary<string, string> IconWords = new Dictionary<string, string>
        {
            { "delete", "ui_delete" }, { "trash", "ui_delete" }, { "bin", "ui_delete" }, { "remove", "ui_delete" },
            { "close", "ui_close" },
            { "cancel", "ui_cancel" },
            { "confirm", "ui_confirm" }, { "ok", "ui_confirm" }, { "accept", "ui_confirm" }, { "check", "ui_confirm" }, { "checkmark", "ui_confirm" },
            { "yes", "ui_yes" },
            { "no", "ui_no" },
            { "options", "ui_options" }, { "more", "ui_options" }, { "menu", "ui_options" }, { "dots", "ui_options" }, { "ellipsis", "ui_options" },
        };

        /// <summary>
        /// The button's tooltip: a tooltip field of a script on the button (a string, a Text, or an
        /// object holding text), else the text under a child object named as a tooltip, even an
        /// inactive one (tooltips are hidden until hovered).
        /// </summary>
        public static string FindTooltipText(Button button)
        {
            if (button == null) return null;
            try
            {
                foreach (MonoBehaviour script in button.GetComponents<MonoBehaviour>())
                {
                    // The engine's own components (Button, Image...) hold no tooltips.
                    if (script == null || IsEngineType(script.GetType())) continue;
                    foreach (FieldInfo field in script.GetType().GetFields(Flags))
                    {
                        if (!IsTooltipName(field.Name)) continue;
                        string text = TextOf(field.GetValue(script));
                        if (text != null) return text;
                    }
                }
                Transform tooltip = FindTooltipChild(button.transform);
                return tooltip != null ? GameTextReader.GetTextInChildren(tooltip.gameObject) : null;
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "ImageButtonReader", $"FindTooltipText failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// A word for what the button shows or is named: the sprites of its images (its own first,
        /// then its children's), then its object name, are split into words and the first known
        /// icon word is spoken in the player's language. "icon_trash" gives "Delete",
        /// "btnMoreOptions" gives "More options".
        /// </summary>
        public static string Describe(Button button)
        {
            if (button == null) return null;
            try
            {
                foreach (Image image in button.GetComponentsInChildren<Image>(true))
                {
                    if (image == null || image.sprite == null) continue;
                    string word = KnownWord(image.sprite.name);
                    if (word != null) return word;
                }
                return KnownWord(button.gameObject.name);
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "ImageButtonReader", $"Describe failed: {ex.Message}");
                return null;
            }
        }

        static bool IsEngineType(Type type)
        {
            string ns = type.Namespace ?? string.Empty;
            return ns == "UnityEngine" || ns.StartsWith("UnityEngine.", StringComparison.Ordinal);
        }

        /// <summary>
        /// "tooltip", "toolTipText", "tip" or "..._tip"; not names that merely contain the letters
        /// (e.g. "multiplier").
        /// </summary>
        static bool IsTooltipName(string name)
        {
            string lower = name.ToLowerInvariant();
            return lower.Contains("tooltip") || lower == "tip" || lower.StartsWith("tip_", StringComparison.Ordinal)
                || lower.EndsWith("_tip", StringComparison.Ordinal);
        }

        static string TextOf(object value)
        {
            string text = null;
            if (value is string s) text = GameTextReader.StripRichText(s);
            else if (value is Text label) text = label != null ? GameTextReader.StripRichText(label.text) : null;
            else if (value is GameObject go) text = go != null ? GameTextReader.GetTextInChildren(go) : null;
            else if (value is Component component) text = component != null ? GameTextReader.GetTextInChildren(component.gameObject) : null;
            return GameTextReader.IsUsableGameText(text) ? text : null;
        }

        static Transform FindTooltipChild(Transform parent)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (IsTooltipName(child.name)) return child;
                Transform deeper = FindTooltipChild(child);
                if (deeper != null) return deeper;
            }
            return null;
        }

        static string KnownWord(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (string word in Words(name))
            {
                if (IconWords.TryGetValue(word, out string key)) return Loc.Get(key);
            }
            return null;
        }

        /// <summary>
        /// Splits at every non-letter and at each lower-to-upper change: "btnMore_Options2" gives
        /// "btn", "more", "options".
        /// </summary>
        static IEnumerable<string> Words(string name)
        {
            var word = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                bool boundary = !char.IsLetter(c) || (char.IsUpper(c) && i > 0 && char.IsLower(name[i - 1]));
                if (boundary && word.Length > 0)
                {
                    yield return word.ToString().ToLowerInvariant();
                    word.Length = 0;
                }
                if (char.IsLetter(c)) word.Append(c);
            }
            if (word.Length > 0) yield return word.ToString().ToLowerInvariant();
        }
    }
}
