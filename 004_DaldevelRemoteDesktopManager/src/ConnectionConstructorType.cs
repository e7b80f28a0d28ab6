namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How new entries are built.
    /// </summary>
    public enum ConnectionConstructorType
    {
        None
    }
}
