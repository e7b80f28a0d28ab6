namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SqlServerLoginMode
    {
        SQLServerAuthentication,
        Integrated,
        Credential,
        AzureActiveDirectoryInteractive,
        CustomLogin,
        ActiveDirectoryPassword,
        // Other names for the same modes, as the data sources build and check them: Credential is
        // Azure AD integrated, with no user or password on the form.
        SQLSPI = SQLServerAuthentication,
        IntegratedSecurity = Integrated,
        Windows = Integrated,
        Mixed = Integrated,
        SQLServerAzureADIntegrated = Credential,
        AzureActiveDirectoryIntegratedSecurity = Credential,
        SQLServerAzureADInteractive = AzureActiveDirectoryInteractive,
        ContainedDatabaseUserIntegratedSecurity = AzureActiveDirectoryInteractive,
        CustomAuth = CustomLogin,
        SQLServerAzureADPassword = ActiveDirectoryPassword,
        AzureActiveDirectory = ActiveDirectoryPassword
    }
}
