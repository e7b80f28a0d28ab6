namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PortKnockProtocolType
    {
        TCP,
        UDP
    }
}
