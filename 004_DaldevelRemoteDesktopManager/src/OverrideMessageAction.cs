namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the user chose when an entry would be overwritten.
    /// </summary>
    public enum OverrideMessageAction
    {
        Cancel,
        Override,
        OverrideAll,
        SKipAll,
        Skip
    }
}
