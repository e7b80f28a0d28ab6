using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a data source is used for and allows (flags): reading, writing, personal use, favorites
    /// only, ...
    /// </summary>
    [Flags]
    public enum DataSourceUsage
    {
        Readable = 1,
        Writable = 2,
        ReadWrite = Readable | Writable,
        Personal = 4,
        OnlyFavorites = 8,
        Enterprise = 16,
        File = 32,
        Normal = 64,
        Database = 128,
        Connection = 256,
        Connections = 512,
        Repository = 1024,
        Databases = 2048,
        Full = 4096
    }
}
