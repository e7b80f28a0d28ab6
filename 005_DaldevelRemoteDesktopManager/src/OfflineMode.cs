using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a data source may do without its server. The three rights are flags: ReadOnly (keep a
    /// cache), OfflineMode (work from it when offline) and CreateAndModify (change entries while
    /// offline). A request is allowed when every flag it names is set. The other names are the
    /// settings and requests the data sources and views speak of, mapped onto those flags; Unknown,
    /// NotSupported and Online grant nothing.
    /// </summary>
    [Flags]
    public enum OfflineMode
    {
        None = 0,
        ReadOnly = 1,
        OfflineMode = 2,
        CreateAndModify = 4,
        All = ReadOnly | OfflineMode | CreateAndModify,

        Read = ReadOnly,
        Cache = ReadOnly,
        ConnectionCache = ReadOnly,
        OnConfigChange = ReadOnly,
        SessionWithPasswords = ReadOnly,
        Offline = OfflineMode,
        OfflineMenu = OfflineMode,
        DataSourceUnavailable = OfflineMode,
        ApplicationAndDataSource = OfflineMode,
        PrivateVault = OfflineMode,
        Edit = All,
        Write = CreateAndModify,

        On = All,
        Enabled = ReadOnly | OfflineMode,
        Download = All,
        Permanent = ReadOnly | OfflineMode,
        Always = ReadOnly | OfflineMode,
        FullOffline = ReadOnly | OfflineMode,
        ReadWrite = All,
        Both = All,

        Unknown = 8,
        Undefined = Unknown,
        NotSupported = 16,
        Online = 32,
        Default = 64,
        Backup = 128,
        Manual = 256,
        Granular = 512,
        Optional = 1024,
        Password = 2048,
        PasswordAndProfile = 4096,
        EnabledWithUserSettings = 8192,
        FullOfflineImport = 16384
    }
}
