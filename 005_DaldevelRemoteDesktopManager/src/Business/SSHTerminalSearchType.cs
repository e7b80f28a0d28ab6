namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SSHTerminalSearchType
    {
        RegularExpression
    }
}
