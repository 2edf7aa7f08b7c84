// Stand-in for UnityEngine.Localization: the selected Locale and LocalizeStringEvent with a host-set string.
namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
        public override string ToString() => Code;
    }

    public class Locale : Object
    {
        public LocaleIdentifier Identifier { get; set; }

        public static Locale CreateLocale(string code) => new Locale { Identifier = new LocaleIdentifier(code), name = code };
    }

    /// <summary>A localized string; the host sets the text it gives (there are no string tables).</summary>
    public class LocalizedString
    {
        public LocalizedString() { }
        public LocalizedString(string text) { Text = text; }

        /// <summary>Host side: the text GetLocalizedString returns.</summary>
        public string Text { get; set; }

        public string GetLocalizedString() => Text;
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        /// <summary>The selected locale; the host sets it (null until set).</summary>
        public static Locale SelectedLocale { get; set; }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        public LocalizedString StringReference { get; set; } = new LocalizedString();
    }
}
