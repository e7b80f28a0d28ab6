/*
 * Exposes application paths and file helpers through IFileService by reading them from the static
 * FileManager. Every path property is read again from the manager on each access, and nothing is
 * cached here. CreateFileSystemWatcher is the only member not backed by FileManager; it constructs
 * a System.IO.FileSystemWatcher directly.
 */
using System.Collections.Generic;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class FileService : IFileService
    {
        /// <summary>
        /// Despite its name, this property reads FileManager.ApplicationHomeDirectory, so callers
        /// receive the home directory value.
        /// </summary>
        public string ApplicationDataDirectory
        {
            get { return FileManager.ApplicationHomeDirectory; }
        }

        public string ApplicationDirectory
        {
            get { return FileManager.ApplicationDirectory; }
        }

        public string ConnectionLogFileName
        {
            get { return FileManager.ConnectionLogFileName; }
        }

        public string CurrentDataSourceDirectory
        {
            get { return FileManager.CurrentDataSourceDirectory; }
        }

        public string CurrentFavoriteFolderListFileName
        {
            get { return FileManager.CurrentFavoriteFolderListFileName; }
        }

        public string CurrentMruFileName
        {
            get { return FileManager.CurrentMruFileName; }
        }

        public string CurrentOptionFileName
        {
            get { return FileManager.CurrentOptionFileName; }
        }

        public string DbLogFileName
        {
            get { return FileManager.DbLogFileName; }
        }

        public string DefaultConfigurationFileName
        {
            get { return FileManager.DefaultConfigurationFileName; }
        }

        public string DataSourceDefaultDirectory
        {
            get { return FileManager.DataSourceDefaultDirectory; }
        }

        public string ExecutablePath
        {
            get { return FileManager.ExecutablePath; }
        }

        public string ForbiddenPasswordFileName
        {
            get { return FileManager.ForbiddenPasswordFileName; }
        }

        public string LocalApplicationDirectory
        {
            get { return FileManager.LocalApplicationDirectory; }
        }

        public string LogDebugFileName
        {
            get { return FileManager.LogDebugFileName; }
        }

        public string LogFileName
        {
            get { return FileManager.LogFileName; }
        }

        public string OfflineDataDirectory
        {
            get { return FileManager.OfflineDataDirectory; }
        }

        /// <summary>
        /// Returns the manager's sequence as it stands, without materializing or copying it here.
        /// </summary>
        public IEnumerable<string> RecordingDataDirectories
        {
            get { return FileManager.RecordingDataDirectories; }
        }

        public string RepositoriesFileName
        {
            get { return FileManager.RepositoriesFileName; }
        }

        public string ServiceName
        {
            get
            {
                return "FileService";
            }
        }

        public string TempDirectory
        {
            get { return FileManager.TempDirectory; }
        }

        /// <summary>
        /// Returns a new, unconfigured FileSystemWatcher on each call. The caller must set the path
        /// and filters and turn on EnableRaisingEvents, which starts out false. The caller also
        /// owns disposal, because the watcher is IDisposable.
        /// </summary>
        public FileSystemWatcher CreateFileSystemWatcher()
        {
            return new FileSystemWatcher();
        }

        /// <summary>
        /// The directory is computed from whichever data source is passed in, not only the current
        /// one.
        /// </summary>
        public string GetDataSourceDirectory(BaseConnectionDataSource dataSource)
        {
            return FileManager.GetDataSourceDirectory(dataSource);
        }

        public string GetDirectoryName(string path)
        {
            return FileManager.GetDirectoryName(path);
        }

        /// <summary>
        /// The format of the returned hash string is decided by FileManager.GetFileMD5Hash.
        /// </summary>
        public string GetFileMD5Hash(string filename)
        {
            return FileManager.GetFileMD5Hash(filename);
        }

        public string GetFileName(string path)
        {
            return FileManager.GetFileName(path);
        }

        public string GetFullPath(string fileName)
        {
            return FileManager.GetFullPath(fileName);
        }

        public string GetImageNameFromDefaultDirectory(string filename)
        {
            return FileManager.GetImageNameFromDefaultDirectory(filename);
        }

        /// <summary>
        /// extension defaults to null and isMeta to false. Both are passed through unchanged, so
        /// the manager decides what name a null extension produces.
        /// </summary>
        public string GetOfflineFileName(BaseConnectionDataSource connectionDataSource, string extension = null, bool isMeta = false)
        {
            return FileManager.GetOfflineFileName(connectionDataSource, extension, isMeta);
        }

        /// <summary>
        /// Returns the manager's array of offline data file names, taking no filter argument.
        /// </summary>
        public string[] GetOfflineDataFileNames()
        {
            return FileManager.GetOfflineDataFileNames();
        }

        /// <summary>
        /// Like GetOfflineFileName, this works from an explicitly supplied data source.
        /// </summary>
        public string GetOfflineUserInfoFileName(BaseConnectionDataSource connectionDataSource)
        {
            return FileManager.GetOfflineUserInfoFileName(connectionDataSource);
        }

        public string ReplaceInvalidChars(string fileName)
        {
            return FileManager.ReplaceInvalidChars(fileName);
        }

        /// <summary>
        /// Writing goes through FileManager rather than System.IO.File, so any encoding or
        /// directory handling is the manager's.
        /// </summary>
        public void WriteAllText(string fileName, string text)
        {
            FileManager.WriteAllText(fileName, text);
        }

        /// <summary>
        /// The MIME type string is looked up from the file name alone.
        /// </summary>
        public string GetMIMEType(string fileName)
        {
            return FileManager.GetMIMEType(fileName);
        }
    }
}
