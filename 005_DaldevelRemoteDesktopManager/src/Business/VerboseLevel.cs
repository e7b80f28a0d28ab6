namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The verbose level values: None.
    /// </summary>
    public enum VerboseLevel
    {
        None
    }
}
