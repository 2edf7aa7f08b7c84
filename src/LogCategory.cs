namespace TromboneChampAccessibility
{
    /// <summary>What part of the mod a DebugLogger line comes from.</summary>
    public enum LogCategory
    {
        Handler
    }
}
