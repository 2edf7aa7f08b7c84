// Stand-in for the game's StringLocalizer (looks up the text of a localization key).
using System.Collections.Generic;
using UnityEngine;

public class StringLocalizer : MonoBehaviour
{
    // The texts the host sets, by key.
    public readonly Dictionary<string, string> strings = new Dictionary<string, string>();

    // A key with no text comes back as the key itself.
    public string getLocalizedText(string key)
    {
        string text;
        return key != null && strings.TryGetValue(key, out text) ? text : key;
    }
}
