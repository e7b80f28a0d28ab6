namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionRootType
    {
        None,
        Credential,
        SessionTool
    }
}
