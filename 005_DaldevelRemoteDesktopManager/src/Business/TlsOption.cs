namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TlsOption
    {
        Custom,
        X509,
        SSL,
        Any,
        UseGlobalSettings
    }
}
