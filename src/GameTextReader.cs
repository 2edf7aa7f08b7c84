/*
 * Extracts readable text from Unity UI objects: localized strings, Text and TextMesh labels, and
 * dropdown, toggle and slider values. Every label is stripped of rich-text tags and screened by
 * IsUsableGameText, which rejects placeholder strings and unresolved localization. GetText prefers
 * a LocalizeStringEvent on the object over its Text component, and GetChildText, GetTextInChildren
 * and GetVisibleNonButtonText all build on it. Null input or unusable text gives null, so callers
 * can chain fallbacks.
 */
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace TromboneChampAccessibility
{
    public static class GameTextReader
    {
        /// <summary>
        /// Removes anything from "&lt;" to the next "&gt;", e.g. "&lt;b&gt;Play&lt;/b&gt;" becomes
        /// "Play"; a literal "&lt;" followed later by "&gt;" is removed too.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex RichTextRegex =
            new System.Text.RegularExpressions.Regex("<[^>]+>", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>Strips rich text tags and returns clean text.</summary>
        public static string StripRichText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // The result is trimmed after tag removal, so "<color=red> Hi </color>" gives "Hi".
            return RichTextRegex.Replace(text, "").Trim();
        }

        public static string CollapseMarqueeText(string text)
        {
            text = StripRichText(text);
            if (string.IsNullOrEmpty(text)) return text;
            var match = System.Text.RegularExpressions.Regex.Match(
                text, @"^(?<unit>.+?)(?:\s+\k<unit>)+$");
            return match.Success ? match.Groups["unit"].Value.Trim() : text;
        }

        /// <summary>Gets text from a GameObject, checking its LocalizeStringEvent, then its Text component.</summary>
        public static string GetText(GameObject go)
        {
            if (go == null) return null;

            // Check for a LocalizeStringEvent on the object itself.
            string localized = GetLocalizedText(go.transform, go.transform);
            if (!string.IsNullOrEmpty(localized))
                return localized;

            // Check Text component
            Text txt = go.GetComponent<Text>();
            if (txt != null)
            {
                string text = StripRichText(txt.text);
                // Unusable Text content gives null rather than being returned raw.
                return IsUsableGameText(text) ? text : null;
            }

            return null;
        }

        /// <summary>Gets text from the object's own Text component, with no sibling/parent fallback.</summary>
        public static string GetRenderedText(GameObject go)
        {
            if (go == null) return null;
            Text txt = go.GetComponent<Text>();
            if (txt == null) return null;
            string text = StripRichText(txt.text);
            return IsUsableGameText(text) ? text : null;
        }

        /// <summary>Gets text from a child at the given index.</summary>
        public static string GetChildText(GameObject go, int childIndex = 0)
        {
            if (go == null) return null;
            if (go.transform.childCount <= childIndex) return null;
            Transform child = go.transform.GetChild(childIndex);
            if (child == null) return null;
            return GetText(child.gameObject);
        }

        /// <summary>Gets the dropdown's current display value.</summary>
        public static string GetDropdownValue(Dropdown dropdown)
        {
            if (dropdown == null) return null;
            // A selection index outside the options, such as -1 or any index into an empty list,
            // gives null.
            if (dropdown.value < 0 || dropdown.value >= dropdown.options.Count) return null;
            return StripRichText(dropdown.options[dropdown.value].text);
        }

        /// <summary>Gets toggle state as "On" or "Off".</summary>
        public static string GetToggleState(Toggle toggle, object localizerOwner = null)
        {
            if (toggle == null) return null;
            // With a localizer owner, both the game key and the mod's key go to Loc.GameOrLocal;
            // without one, only the mod's key is looked up through Loc.Get.
            return toggle.isOn
                ? (localizerOwner != null ? Loc.GameOrLocal(localizerOwner, "settings_toggle_on", "toggle_on") : Loc.Get("toggle_on"))
                : (localizerOwner != null ? Loc.GameOrLocal(localizerOwner, "settings_toggle_off", "toggle_off") : Loc.Get("toggle_off"));
        }

        /// <summary>Gets slider percentage.</summary>
        public static string GetSliderPercent(Slider slider)
        {
            if (slider == null) return null;
            float range = slider.maxValue - slider.minValue;
            // A zero or inverted range would divide by zero or invert the scale, so the raw value
            // is rounded and returned without a percent sign.
            if (range <= 0) return slider.value.ToString("F0");
            // For example, min 0, max 2 and value 0.5 give 0.25 × 100 = 25, shown as "25%".
            float pct = ((slider.value - slider.minValue) / range) * 100f;
            return $"{pct:F0}%";
        }

        /// <summary>Gets slider raw value.</summary>
        public static string GetSliderValue(Slider slider)
        {
            if (slider == null) return null;
            return slider.value.ToString("F1");
        }

        /// <summary>Returns the first usable text among all child Text components, falling back to the first non-empty raw text.</summary>
        public static string GetTextInChildren(GameObject go)
        {
            if (go == null) return null;
            Text fallback = null;
            // The search includes inactive children, so text under hidden objects can be returned.
            foreach (Text t in go.GetComponentsInChildren<Text>(true))
            {
                if (t == null) continue;
                string text = GetText(t.gameObject);
                if (!string.IsNullOrEmpty(text)) return text;
                // Only the first Text with non-empty raw text is kept as the fallback, and it must
                // still pass IsUsableGameText after stripping.
                if (fallback == null && !string.IsNullOrEmpty(t.text)) fallback = t;
            }
            if (fallback == null) return null;
            string cleanFallback = StripRichText(fallback.text);
            return IsUsableGameText(cleanFallback) ? cleanFallback : null;
        }

        /// <summary>Returns active game-rendered label text under root that isn't part of a button, joined into one line.</summary>
        public static string GetVisibleNonButtonText(GameObject root)
        {
            if (root == null) return null;
            var lines = new System.Collections.Generic.List<string>();

            try
            {
                foreach (Text text in root.GetComponentsInChildren<Text>(true))
                {
                    // Inactive objects are found by the search but skipped here, so only labels
                    // shown in the hierarchy are read.
                    if (text == null || !text.gameObject.activeInHierarchy) continue;
                    // Any Button ancestor excludes the text, which leaves button captions out of
                    // the description.
                    if (text.GetComponentInParent<Button>() != null) continue;

                    string s = GetText(text.gameObject);
                    // Exact duplicates are dropped and the first-seen order is kept, with Text
                    // labels placed before TextMesh labels.
                    if (!string.IsNullOrEmpty(s) && !lines.Contains(s))
                        lines.Add(s);
                }

                foreach (TextMesh mesh in root.GetComponentsInChildren<TextMesh>(true))
                {
                    if (mesh == null || !mesh.gameObject.activeInHierarchy) continue;

                    string s = GetTextMesh(mesh.gameObject);
                    if (!string.IsNullOrEmpty(s) && !lines.Contains(s))
                        lines.Add(s);
                }
            }
            catch { }

            // Lines are joined with ". ", so "Score" and "Rank" give "Score. Rank".
            return lines.Count > 0 ? string.Join(". ", lines.ToArray()) : null;
        }

        /// <summary>Finds the nearest LocalizeStringEvent up to scope and returns its localized string.</summary>
        static string GetLocalizedText(Transform start, Transform scope)
        {
            try
            {
                // The walk moves up through the parents and stops after scope; if scope is not an
                // ancestor, it runs to the root.
                for (Transform current = start; current != null; current = current.parent)
                {
                    LocalizeStringEvent localized = current.GetComponent<LocalizeStringEvent>();
                    if (localized != null)
                    {
                        string localizedText = localized.StringReference.GetLocalizedString();
                        // An unresolved event does not end the walk; the parent is checked next.
                        if (IsResolvedLocalizedText(localizedText))
                            return StripRichText(localizedText);
                    }

                    if (current == scope)
                        break;
                }
            }
            catch { }

            return null;
        }

        static bool IsResolvedLocalizedText(string text) =>
            IsUsableGameText(text)
            && !text.StartsWith("Oops")
            && !text.Contains("missing");

        public static bool IsUsableGameText(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            // The tag-stripped, trimmed copy is used only for these checks; callers keep their own
            // string.
            string clean = StripRichText(text).Trim();
            if (clean.Length == 0) return false;
            // Rejects placeholder text and unresolved localization markers.
            return clean.IndexOf("Lorem Ipsum", System.StringComparison.OrdinalIgnoreCase) < 0
                && clean.IndexOf("IMMUTABLE", System.StringComparison.OrdinalIgnoreCase) < 0
                && !clean.StartsWith("Oops", System.StringComparison.OrdinalIgnoreCase)
                && clean.IndexOf("missing", System.StringComparison.OrdinalIgnoreCase) < 0;
        }

        /// <summary>Reads a TextMesh from a game object.</summary>
        public static string GetTextMesh(GameObject go)
        {
            if (go == null) return null;
            TextMesh tm = go.GetComponent<TextMesh>();
            if (tm != null)
            {
                string text = StripRichText(tm.text);
                return IsUsableGameText(text) ? text : null;
            }
            return null;
        }
    }
}
