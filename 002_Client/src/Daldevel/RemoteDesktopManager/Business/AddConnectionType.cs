namespace Daldevel.RemoteDesktopManager.Business
{
    public enum AddConnectionType
    {
        Credential,
        Group,
        Unset,
        Information,
        SessionTool,
        Contact,
        Document,
        Session,
        Import,
        Connection = Session,
        Entry = Unset,
        DataEntry = Information,
        DocumentEntry = Document,
        Credentials = Credential,
        OnlyAuthenticationConnection = Credential
    }
}
