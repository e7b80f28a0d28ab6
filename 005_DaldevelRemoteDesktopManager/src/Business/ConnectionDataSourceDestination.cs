namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The connection data source destination values: AllCompatible, Auto, Both, Current, ....
    /// </summary>
    public enum ConnectionDataSourceDestination
    {
        AllCompatible,
        Auto,
        Both,
        Current,
        Database,
        DataSource,
        Default,
        MainCache,
        None,
        Online,
        Private,
        PrivateSession,
        PrivateVaultCache,
        Public,
        Session,
        UseSetting
    }
}
