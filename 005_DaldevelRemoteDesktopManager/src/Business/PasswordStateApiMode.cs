namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PasswordStateApiMode
    {
        ApiKey,
        WinLogon,
        API,
        WinAPI
    }
}
