namespace TromboneChampAccessibility
{
    /// <summary>
    /// Which audio-mixer volume a settings slider feeds. None: the slider has no mixer parameter
    /// and its level is applied by the game's own method.
    /// </summary>
    public enum MixerFormula
    {
        None,
        MasterVol,
        TrombVol,
        AirhornVol
    }
}
