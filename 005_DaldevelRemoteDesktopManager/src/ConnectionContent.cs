namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The connection content values: All, ApplicationTools, Computers, ConnectionStrings, ....
    /// </summary>
    public enum ConnectionContent
    {
        All,
        ApplicationTools,
        Computers,
        ConnectionStrings,
        Contact,
        Contacts,
        Credentials,
        CredentialsAndCredentialDataEntries,
        CredentialsWithSubConnections,
        DataEntries,
        Documents,
        Groups,
        Hosts,
        LocalTemplates,
        MacroOrScriptOnly,
        Macros,
        MacroScriptTools,
        Phonebooks,
        Sessions,
        SessionTools,
        SharedTemplates,
        SyncReports,
        VPNs
    }
}
