namespace Daldevel.RemoteDesktopManager.Business
{
    public enum LinkedConnectionInfoOrigin
    {
        CredentialsOverride,
        OriginalConnection
    }
}
