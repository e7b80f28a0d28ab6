namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The type of an application tool entry. Tools are told apart by their subtype; no type has
    /// a name of its own yet, so every entry holds None (the value an entry is saved with).
    /// </summary>
    public enum ApplicationToolConnectionType
    {
        None = 0,
    }
}
