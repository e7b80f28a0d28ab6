/*
 * Centralizes file-system locations and file helpers. Read-only properties give directories and
 * well-known file names as strings. Paths specific to a data source are derived from a
 * BaseConnectionDataSource. Other helpers cover path parts, MD5 hashes, MIME types, replacing
 * invalid characters, writing text and creating a watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IFileService : IService
    {
        string ApplicationDataDirectory { get; }
        string ApplicationDirectory { get; }
        string ConnectionLogFileName { get; }
        string CurrentDataSourceDirectory { get; }
        string CurrentFavoriteFolderListFileName { get; }
        string CurrentMruFileName { get; }
        string CurrentOptionFileName { get; }
        string DbLogFileName { get; }
        string DefaultConfigurationFileName { get; }
        string DataSourceDefaultDirectory { get; }
        string ExecutablePath { get; }
        string ForbiddenPasswordFileName { get; }
        string LocalApplicationDirectory { get; }
        string LogDebugFileName { get; }
        string LogFileName { get; }
        string OfflineDataDirectory { get; }
        /// <summary>
        /// The only multi-valued location: recording data may span several directories.
        /// </summary>
        IEnumerable<String> RecordingDataDirectories { get; }
        string RepositoriesFileName { get; }
        string TempDirectory { get; }

        /// <summary>
        /// Takes the data source explicitly, unlike CurrentDataSourceDirectory, which needs no
        /// argument.
        /// </summary>
        string GetDataSourceDirectory(BaseConnectionDataSource dataSource);
        string GetDirectoryName(string path);
        /// <summary>
        /// Returns the hash as a string, not raw bytes.
        /// </summary>
        string GetFileMD5Hash(string filename);
        string GetFileName(string path);
        string GetFullPath(string fileName);
        string GetImageNameFromDefaultDirectory(string filename);
        string GetMIMEType(string fileName);
        /// <summary>
        /// Extension defaults to null and isMeta to false, so a bare call supplies only the data
        /// source.
        /// </summary>
        string GetOfflineFileName(BaseConnectionDataSource connectionDataSource, string extension = null, bool isMeta = false);
        string[] GetOfflineDataFileNames();
        string GetOfflineUserInfoFileName(BaseConnectionDataSource connectionDataSource);
        /// <summary>
        /// Takes and returns a name string, leaving the caller to decide where the cleaned name is
        /// used.
        /// </summary>
        string ReplaceInvalidChars(string name);
        void WriteAllText(string fileName, string text);
        /// <summary>
        /// The returned FileSystemWatcher implements IDisposable, and nothing on this interface
        /// takes it back for disposal.
        /// </summary>
        FileSystemWatcher CreateFileSystemWatcher();
    }
}
