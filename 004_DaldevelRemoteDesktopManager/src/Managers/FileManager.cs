using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Where the application keeps its files. The options and the lists that go with them are in
    /// the option directory, the local application data of the user (~/.local/share/APP); the
    /// roaming directory is the user's application data (~/.config/APP). Logs, data source files
    /// and offline copies are in the local directory; temporary files in the system's temp
    /// directory.
    /// APP is the application's name; the option file is named after its executable (.cfg).
    /// </summary>
    public static class FileManager
    {
        public enum OptionSourceEnum
        {
            LocalApplicationSettings,
            RoamingApplicationSettings
        }

        public static string ApplicationDirectory => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The user's application data directory (roaming settings).
        /// </summary>
        public static string ApplicationHomeDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LocalApplicationSubDirectory);

        public static string BackupOptionExtensionFileName => CurrentOptionExtensionFileName + ".bak";

        public static string BackupOptionFileName => CurrentOptionFileName + ".bak";

        public static string ConnectionLogFileName => Path.Combine(LocalApplicationDirectory, "Connections.log");

        public static string CurrentDataSourceDirectory => GetDataSourceDirectory(ConnectionManager.DataSource);

        public static string CurrentDataSourceSessionLogsDirectory => Path.Combine(CurrentDataSourceDirectory, "SessionLogs");

        public static string CurrentDataSourceSessionRecordingsDirectory => Path.Combine(CurrentDataSourceDirectory, SessionRecordingsDirectoryName);

        public static string CurrentFavoriteFolderListFileName => Path.Combine(CurrentOptionDirectory, "Favorites.xml");

        public static string CurrentMruFileName => Path.Combine(CurrentOptionDirectory, "Mru.xml");

        public static string CurrentOptionDirectory => OptionSource == OptionSourceEnum.RoamingApplicationSettings ? ApplicationHomeDirectory : LocalApplicationDirectory;

        public static string CurrentOptionExtensionFileName => Path.Combine(CurrentOptionDirectory, OptionFileBaseName + ".Extension.cfg");

        public static string CurrentOptionFileName => Path.Combine(CurrentOptionDirectory, OptionFileName);

        public static string CurrentOptionLayoutFileName => Path.Combine(CurrentOptionDirectory, OptionFileBaseName + ".Layout.cfg");

        /// <summary>
        /// The play lists' directory; created when missing.
        /// </summary>
        public static string CurrentPlayListDirectory => Directory.CreateDirectory(Path.Combine(CurrentOptionDirectory, "PlayLists")).FullName;

        public static string CustomImagePath => Path.Combine(CurrentOptionDirectory, "CustomImages");

        public static string CustomSvgImagePath => Path.Combine(CustomImagePath, "Svg");

        /// <summary>
        /// Where new data source files (SQLite, XML) are created by default.
        /// </summary>
        public static string DataSourceDefaultDirectory => LocalApplicationDirectory;

        public static string DbLogFileName => Path.Combine(LocalApplicationDirectory, "Database.log");

        /// <summary>
        /// Options installed with the application, used when the user has none yet.
        /// </summary>
        public static string DefaultConfigurationFileName => Path.Combine(ApplicationDirectory, "Default" + OptionFileName);

        public static string DefaultTypeTemplateDirectory => Path.Combine(CurrentOptionDirectory, "Templates");

        public static string ExecutablePath => Assembly.GetEntryAssembly()?.Location ?? Path.Combine(ApplicationDirectory, ApplicationManager.Descriptor.ExecutableName);

        public static string ForbiddenPasswordFileName => Path.Combine(ApplicationDirectory, "ForbiddenPasswords.txt");

        public static string LocalApplicationDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), LocalApplicationSubDirectory);

        /// <summary>
        /// The application's own directory name under the user's data directories.
        /// </summary>
        public static string LocalApplicationSubDirectory => ApplicationManager.ApplicationName;

        /// <summary>
        /// The option file in the local directory, whichever directory the options are read from.
        /// </summary>
        public static string LocalOptionFileNameRaw => Path.Combine(LocalApplicationDirectory, OptionFileName);

        /// <summary>
        /// The option file in the roaming directory, whichever directory the options are read
        /// from.
        /// </summary>
        public static string LocalRoamingOptionFileNameRaw => Path.Combine(ApplicationHomeDirectory, OptionFileName);

        public static string LogDebugFileName => Path.Combine(LocalApplicationDirectory, "Debug.log");

        public static string LogFileName => Path.Combine(LocalApplicationDirectory, "Application.log");

        public static string OfflineDataDirectory => Path.Combine(LocalApplicationDirectory, "Offline");

        /// <summary>
        /// The options are kept in the local directory; at the first start an option file found
        /// in the roaming directory or beside the application is copied there (OptionManager).
        /// </summary>
        public static OptionSourceEnum OptionSource => OptionSourceEnum.LocalApplicationSettings;

        /// <summary>
        /// The session recording directories of every data source.
        /// </summary>
        public static IEnumerable<string> RecordingDataDirectories
        {
            get
            {
                string dataSourcesDirectory = Path.Combine(LocalApplicationDirectory, DataSourcesDirectoryName);
                if (!Directory.Exists(dataSourcesDirectory))
                {
                    return Enumerable.Empty<string>();
                }

                return Directory.GetDirectories(dataSourcesDirectory)
                    .Select(directory => Path.Combine(directory, SessionRecordingsDirectoryName))
                    .Where(Directory.Exists);
            }
        }

        public static string RepositoriesFileName => Path.Combine(CurrentOptionDirectory, "Repositories.xml");

        /// <summary>
        /// Option file installed beside the application (portable installation).
        /// </summary>
        public static string RootOptionFileName => Path.Combine(ApplicationDirectory, OptionFileName);

        /// <summary>
        /// The application's temporary directory; created when missing.
        /// </summary>
        public static string TempDirectory
        {
            get
            {
                string directory = Path.Combine(Path.GetTempPath(), LocalApplicationSubDirectory);
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        private const string DataSourcesDirectoryName = "DataSources";

        private const string SessionRecordingsDirectoryName = "SessionRecordings";

        private static string OptionFileBaseName => Path.GetFileNameWithoutExtension(ApplicationManager.Descriptor.ExecutableName);

        private static string OptionFileName => OptionFileBaseName + ".cfg";

        /// <summary>
        /// Watches the option directory (created when missing).
        /// </summary>
        public static FileSystemWatcher CreateFileSystemWatcher()
        {
            Directory.CreateDirectory(CurrentOptionDirectory);
            return new FileSystemWatcher(CurrentOptionDirectory);
        }

        /// <summary>
        /// The data source's own directory (its logs, recordings and files).
        /// </summary>
        public static string GetDataSourceDirectory(BaseConnectionDataSource dataSource)
        {
            // The data source's own folder (cached and buffered files) exists once it is asked for.
            return Directory.CreateDirectory(Path.Combine(LocalApplicationDirectory, DataSourcesDirectoryName, dataSource.ID.ToString())).FullName;
        }

        public static string GetDirectoryName(string path)
        {
            // Its callers pass folder paths, which are split at '\'.
            return Business.BusinessHelper.GetDirectoryName(path);
        }

        /// <summary>
        /// The MD5 of the file's content, in lower-case hexadecimal.
        /// </summary>
        public static string GetFileMD5Hash(string filename)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filename))
            {
                return string.Concat(md5.ComputeHash(stream).Select(value => value.ToString("x2")));
            }
        }

        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public static long GetFileSize(string fileName)
        {
            return new FileInfo(fileName).Length;
        }

        /// <summary>
        /// Environment variables in the name are expanded; a relative name is taken from the
        /// application directory.
        /// </summary>
        public static string GetFullPath(string fileName)
        {
            string expanded = Environment.ExpandEnvironmentVariables(fileName);
            return Path.GetFullPath(Path.IsPathRooted(expanded) ? expanded : Path.Combine(ApplicationDirectory, expanded));
        }

        /// <summary>
        /// An image installed with the application (its Images directory).
        /// </summary>
        public static string GetImageNameFromDefaultDirectory(string filename)
        {
            return Path.Combine(ApplicationDirectory, "Images", filename);
        }

        public static string GetMIMEType(string fileName)
        {
            return System.Web.MimeMapping.GetMimeMapping(fileName);
        }

        public static string[] GetOfflineDataFileNames()
        {
            return Directory.Exists(OfflineDataDirectory) ? Directory.GetFiles(OfflineDataDirectory) : new string[0];
        }

        /// <summary>
        /// The offline copy of a data source, named by its ID, in the data source's own directory
        /// (the offline data directory holds only the records that are replayed once online); the
        /// meta file holds its settings.
        /// </summary>
        public static string GetOfflineFileName(BaseConnectionDataSource connectionDataSource, string extension = null, bool isMeta = false)
        {
            return Path.Combine(GetDataSourceDirectory(connectionDataSource), connectionDataSource.ID + (isMeta ? ".meta" : string.Empty) + (extension ?? ".db"));
        }

        public static string GetOfflineUserInfoFileName(BaseConnectionDataSource connectionDataSource)
        {
            return Path.Combine(OfflineDataDirectory, connectionDataSource.ID + ".user");
        }

        public static bool IsRDMFile(string fileName)
        {
            return HasExtension(fileName, ".rdm");
        }

        public static bool IsRDPConfigurationFile(string fileName)
        {
            return HasExtension(fileName, ".rdp");
        }

        public static bool IsVNCConfigurationFile(string fileName)
        {
            return HasExtension(fileName, ".vnc");
        }

        /// <summary>
        /// Each character not allowed in a file name becomes '_'.
        /// </summary>
        public static string ReplaceInvalidChars(string fileName)
        {
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (name, invalid) => name.Replace(invalid, '_'));
        }

        /// <summary>
        /// Writes the text in the encoding given, UTF-8 by default.
        /// </summary>
        public static void WriteAllText(string fileName, string text, Encoding encoding = null)
        {
            File.WriteAllText(fileName, text, encoding ?? Encoding.UTF8);
        }

        private static bool HasExtension(string fileName, string extension)
        {
            return string.Equals(Path.GetExtension(fileName), extension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
