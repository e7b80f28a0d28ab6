namespace Daldevel.RemoteDesktopManager.Business.SecurityProviders
{
    /// <summary>
    /// The security provider settings of a password server instance.
    /// </summary>
    public class ServerSecurityProviderConfiguration
    {
    }
}
