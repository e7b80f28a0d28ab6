namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The data source type values: DaldevelServer, DataSourceRDMServer, Dropbox, Hub, ....
    /// </summary>
    public enum DataSourceType
    {
        DaldevelServer,
        DataSourceRDMServer,
        Dropbox,
        Hub,
        HubPersonal,
        MariaDB,
        MDB,
        MongoDB,
        None,
        Offline,
        PrivateVault,
        RDMLocalFile,
        RDMLocalFileOldFormat,
        RdmOnline,
        RDMS,
        RemoteDesktopManagerSql,
        Server,
        SQLite,
        SqlServer,
        Undefined,
        WebMode,
        RDMServer,
        MYSQL_Database,
        GoogleDrive,
        XML_FILE,
        SQLServer,
        RDMO,
        DaldevelOnlineDrive,
        PluginWebDav,
        Wdm,
        DropBox,
        MySQL,
        XML,
        Dod,
        Wayk,
        S3,
        RDMSConnectionDataSource,
        Database,
        FTP,
        SFtp
    }
}
