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
        IntegratedSecurity,
        AzureActiveDirectoryIntegratedSecurity,
        ContainedDatabaseUserIntegratedSecurity,
        AzureActiveDirectory,
        Windows,
        SQLSPI,
        SQLServerAzureADPassword,
        SQLServerAzureADIntegrated,
        SQLServerAzureADInteractive,
        CustomAuth,
        Mixed
    }
}
