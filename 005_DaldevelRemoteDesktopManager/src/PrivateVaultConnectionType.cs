namespace Daldevel.RemoteDesktopManager
{
    public enum PrivateVaultConnectionType
    {
        None,
        Default,
        Favorites,
        Team,
        File,
        OnlineStorage,
        Embedded,
        URL,
        LoginInfo,
        LocalOverrideRemote,
        BackupJobServer,
        InMemory,
        Database,
        SecurityProvider_Soft,
        SecurityProvider_Hard,
        Device,
        Custom,
        Cloud,
        // Other names for the same kinds: the vault that is a data source of the parent's kind in
        // its own database (the database data sources' defaults), and the one on the online drive.
        Xml = Database,
        NewConnectionDataSource = Database,
        OnDataSource = Database,
        SQLServer = Database,
        SharedFile = Database,
        ConnectionSpecific = Database,
        DaldevelOnlineDrive = OnlineStorage
    }
}
