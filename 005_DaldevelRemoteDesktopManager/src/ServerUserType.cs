namespace Daldevel.RemoteDesktopManager
{
    public enum ServerUserType
    {
        Custom,
        Local,
        Machine,
        DynamicWindowsUser,
        NamedAccount,
        SqlServer,
        Database,
        Internal,
        AzureActiveDirectory,
        SqlServerAuthentication,
        Windows,
        PasswordOnly,
        Domain,
        Standard,
        Advanced,
        RemoteDesktopManagerOnline
    }
}
