namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The type of an application tool entry. Tools are told apart by their subtype; no type has
    /// a name of its own yet.
    /// </summary>
    public enum ApplicationToolConnectionType
    {
    }
}
