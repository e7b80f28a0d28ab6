/*
 * Offers two export entry points, one returning the export as a string and one writing it to a
 * named file. Both forward their arguments in order to ImportExportService.
 */
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class ImportExportManager
    {
        /// <summary>
        /// Defaults are masterKey null; removeAllGroups, includeSecurityGroups and excludeShortcuts
        /// false; showWaitProgress true. ExportToRDMFile below takes the same parameters after
        /// fileName, except that it has no showWaitProgress.
        /// </summary>
        internal static string ExportToRDMString(Connection[] connections, bool includeCredentials, bool logExport, bool includeRelated, SecureString masterKey = null, bool removeAllGroups = false, bool includeSecurityGroups = false, bool excludeShortcuts = false, bool showWaitProgress = true)
        {
            return ImportExportService.ExportToRDMString(connections, includeCredentials, logExport, includeRelated, masterKey, removeAllGroups, includeSecurityGroups, excludeShortcuts, showWaitProgress);
        }

        internal static void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool logExport, bool includeRelated, SecureString masterKey = null, bool removeAllGroups = false, bool includeSecurityGroups = false, bool excludeShortcuts = false)
        {
            ImportExportService.ExportToRDMFile(fileName, connections, includeCredentials, logExport, includeRelated, masterKey, removeAllGroups, includeSecurityGroups, excludeShortcuts);
        }
    }
}
