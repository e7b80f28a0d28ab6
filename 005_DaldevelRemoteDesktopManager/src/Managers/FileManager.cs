/*
 * Gathers file and directory helpers from FileService behind static members. These are path
 * properties for the application, local application, temp and data source directories and the
 * option and configuration file names. There are also per-call helpers for a data source's
 * directory, full paths, a file's MD5 hash, MIME types, image names and replacing invalid
 * characters in a name. No property stores anything here; each one reads the service again on
 * access, so CurrentDataSourceDirectory and CurrentOptionFileName reflect what the service holds
 * at that moment.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using System.Security.Cryptography;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class FileManager
    {
        internal static string ApplicationDirectory
        {
            get
            {
                return FileService.ApplicationDirectory;
            }
        }

        /// <summary>
        /// Reads the service's current value, while GetDataSourceDirectory below takes a specific
        /// data source as its argument.
        /// </summary>
        internal static string CurrentDataSourceDirectory
        {
            get
            {
                return FileService.CurrentDataSourceDirectory;
            }
        }

        internal static string CurrentOptionFileName
        {
            get
            {
                return FileService.CurrentOptionFileName;
            }
        }

        internal static string DataSourceDefaultDirectory
        {
            get
            {
                return FileService.DataSourceDefaultDirectory;
            }
        }

        internal static string DefaultConfigurationFileName
        {
            get
            {
                return FileService.DefaultConfigurationFileName;
            }
        }

        internal static string LocalApplicationDirectory
        {
            get
            {
                return FileService.LocalApplicationDirectory;
            }
        }

        internal static string TempDirectory
        {
            get
            {
                return FileService.TempDirectory;
            }
        }

        internal static string GetDataSourceDirectory(BaseConnectionDataSource dataSource)
        {
            return FileService.GetDataSourceDirectory(dataSource);
        }

        /// <summary>
        /// Returns the hash string exactly as FileService produces it; compare it only with other
        /// values from this method so the formats match.
        /// </summary>
        internal static string GetFileMD5Hash(string filename)
        {
            return FileService.GetFileMD5Hash(filename);
        }

        internal static string GetFullPath(string fileName)
        {
            return FileService.GetFullPath(fileName);
        }

        internal static string GetImageNameFromDefaultDirectory(string filename)
        {
            return FileService.GetImageNameFromDefaultDirectory(filename);
        }

        internal static string GetMIMEType(string fileName)
        {
            return FileService.GetMIMEType(fileName);
        }

        /// <summary>
        /// Returns the service's result as a new value. .NET strings are immutable, so the caller's
        /// name is left as it was.
        /// </summary>
        internal static string ReplaceInvalidChars(string name)
        {
            return FileService.ReplaceInvalidChars(name);
        }
    }
}
