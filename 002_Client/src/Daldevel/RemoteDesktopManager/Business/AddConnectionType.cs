namespace Daldevel.RemoteDesktopManager.Business
{
    public enum AddConnectionType
    {
        Credential,
        Group,
        Unset,
        Connection,
        Entry,
        DataEntry,
        DocumentEntry,
        Information,
        SessionTool,
        Contact,
        Document,
        Session,
        Import,
        Credentials,
        OnlyAuthenticationConnection
    }
}
