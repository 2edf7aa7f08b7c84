namespace TromboneChampAccessibility
{
    /// <summary>The kind of control a settings row drives.</summary>
    public enum SettingType
    {
        Toggle,
        Slider,
        Dropdown,
        Action
    }
}
