namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The platform of the client application.
    /// </summary>
    public enum ApplicationPlatform
    {
        Mac
    }
}
