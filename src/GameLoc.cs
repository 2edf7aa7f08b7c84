/*
 * Resolves a localization key by scanning an object's instance fields for StringLocalizer values
 * and asking each one in turn. The first usable answer is returned after rich-text tags are
 * stripped and repeated sentence words are collapsed. Any exception, or an answer that is still
 * unresolved, gives null, so callers can fall back to their own text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// Resolves a game-supplied localization key via the game's own localizer, found among the
    /// owner's StringLocalizer fields.
    /// </summary>
    public static class GameLoc
    {
        const BindingFlags InstanceFields =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static string Get(object owner, string key)
        {
            if (owner == null || string.IsNullOrEmpty(key)) return null;
            try
            {
                FieldInfo[] fields = owner.GetType().GetFields(InstanceFields);
                for (int i = 0; i < fields.Length; i++)
                {
                    // The field's declared type must equal StringLocalizer exactly, so a field
                    // declared as a subclass or as object is skipped even if it holds a localizer.
                    if (fields[i].FieldType != typeof(StringLocalizer)) continue;
                    StringLocalizer loc = fields[i].GetValue(owner) as StringLocalizer;
                    string resolved = Get(loc, key);
                    // An empty or unresolved result does not end the search; the remaining
                    // localizer fields are still tried.
                    if (!string.IsNullOrEmpty(resolved)) return resolved;
                }
            }
            catch { }
            return null;
        }

        static string Get(StringLocalizer localizer, string key)
        {
            if (localizer == null) return null;
            try
            {
                string result = localizer.getLocalizedText(key);
                if (IsResolved(result, key))
                    return CollapseMarquee(GameTextReader.StripRichText(result));
            }
            catch { }
            return null;
        }

        static bool IsResolved(string s, string key)
        {
            if (string.IsNullOrEmpty(s)) return false;
            if (s == key) return false;                         // unresolved fallback is the raw key
            // Unlike GameTextReader.IsUsableGameText, these checks are case-sensitive.
            if (s.StartsWith("Oops") || s.Contains("missing")) return false;
            return true;
        }

        // Drops a word that exactly repeats the previous one when it ends a sentence.
        static string CollapseMarquee(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            string[] words = text.Split(new[] { ' ', '\t', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            // A single word is returned untouched; otherwise the words are rejoined with single
            // spaces, so tabs and newlines become spaces even when nothing is dropped.
            if (words.Length <= 1) return text;
            var kept = new System.Collections.Generic.List<string>();
            foreach (string w in words)
            {
                bool sentenceWord = w.EndsWith("！") || w.EndsWith("!") || w.EndsWith("。") || w.EndsWith(".");
                // Each word is compared only with the last word kept, so "Go! Go! Go!" becomes
                // "Go!" while "la la" stays, because "la" has no ending punctuation.
                if (kept.Count > 0 && kept[kept.Count - 1] == w && sentenceWord)
                    continue;   // exact repeat of a complete sentence — drop it
                kept.Add(w);
            }
            return string.Join(" ", kept.ToArray());
        }
    }
}
