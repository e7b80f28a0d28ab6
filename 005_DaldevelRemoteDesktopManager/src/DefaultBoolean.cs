namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A yes/no setting that may also be left to its default: Default, True, False, ....
    /// </summary>
    public enum DefaultBoolean
    {
        Default,
        True,
        False,
        // Other names for the same meanings, as the callers use them.
        Yes = True,
        No = False,
        None = Default,
        NotDefined = Default,
        Inherited = Default,
        // A software entry's serials show as visible tags only when they are not hidden.
        Custom = False
    }
}
