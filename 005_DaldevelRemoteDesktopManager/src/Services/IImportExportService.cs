/*
 * Moves connections and data sources in and out of files. It exports to CSV, HTML, XML, RDM and
 * RDP forms, imports from an RDM file or from an already-read Connection array, and reads and
 * writes data source files.
 */
using System.Collections.Generic;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IImportExportService : IService
    {
        /// <summary>
        /// Takes a computer name and an IP and returns a string rather than a bool.
        /// </summary>
        string ExistList(string computer, string ip);

        /// <summary>
        /// The CSV export accepts any IEnumerable, while the HTML and XML exports require arrays.
        /// All three take a password string.
        /// </summary>
        void ExportConnectionToCsvFile(IEnumerable<Connection> connections, string fileName, string password);

        void ExportConnectionToHtmlFile(Connection[] connections, string fileName, string password);

        void ExportConnectionToXmlFile(Connection[] connections, string fileName, string password);

        void ExportDataSource(string fileName, BaseConnectionDataSource dataSource);
        /// <summary>
        /// Five bool switches follow includeCredentials, logExport and includeRelated. MasterKey
        /// defaults to null, and showWaitProgress to true.
        /// </summary>
        string ExportToRDMString(Connection[] connections, bool includeCredentials, bool logExport, bool includeRelated, SecureString masterKey = null, bool removeAllGroups = false, bool includeSecurityGroups = false, bool excludeShortcuts = false, bool showWaitProgress = true);

        /// <summary>
        /// Has the same options as the string export but no showWaitProgress parameter.
        /// </summary>
        void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool logExport, bool includeRelated, SecureString masterKey = null, bool removeAllGroups = false, bool includeSecurityGroups = false, bool excludeShortcuts = false);
        void ExportToRDPFile(Connection connection, string fileName, OpenConnectionMode openConnectionMode);

        BaseConnectionDataSource[] ImportDataSource(string fileName);

        /// <summary>
        /// Parameters defaults to null in both import overloads.
        /// </summary>
        ImportResult ImportFromRDMFile(string currentGroup, string fileName, ImportParameter parameters = null);

        /// <summary>
        /// This overload imports connections already in memory. CallBeforeImportFromFile defaults
        /// to true.
        /// </summary>
        ImportResult ImportFromRDMFile(string currentGroup, Connection[] connections, bool callBeforeImportFromFile = true, ImportParameter parameters = null);

        /// <summary>
        /// The silent flag and the target group apply to every file in the batch.
        /// </summary>
        void ImportOrLinkFiles(IEnumerable<string> fileNames, bool silent, string currentGroup);

        Connection[] ReadConnectionsFromRDMFile(string fileName);
        /// <summary>
        /// Returns the RDP content as a string, while ExportToRDPFile writes it to the given file
        /// name.
        /// </summary>
        string WriteToRDP(Connection connection, OpenConnectionMode openConnectionMode);
    }
}
