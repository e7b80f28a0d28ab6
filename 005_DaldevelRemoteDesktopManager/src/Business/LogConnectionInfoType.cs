namespace Daldevel.RemoteDesktopManager.Business
{
    public enum LogConnectionInfoType
    {
        ConnectionInformation,
        Closed,
        Opened,
        VpnClosed,
        VpnOpened,
        MacroScriptToolExecution,
        CredentialsSentToPlugin
    }
}
