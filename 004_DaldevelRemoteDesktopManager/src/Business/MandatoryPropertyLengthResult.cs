namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Whether a mandatory value has the length asked for, and which rule it breaks.
    /// </summary>
    public enum MandatoryPropertyLengthResult
    {
        Valid,
        MinimumLength,
        MaximumLength,
        BetweenMinimumAndMaximumLength,
        ExactLength
    }
}
