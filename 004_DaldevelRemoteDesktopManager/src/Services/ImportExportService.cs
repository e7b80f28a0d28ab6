using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Services
{

    /// <summary>
    /// Service facade over ImportExportManager; every member forwards its arguments unchanged apart
    /// from the fixed values noted below.
    /// </summary>
    public class ImportExportService : IImportExportService
    {
        /// <summary>
        /// Fixed name under which this service is identified; keep it stable across releases.
        /// </summary>
        public string ServiceName => "ImportExportService";

        /// <summary>
        /// Add Xml node (simple) (Legacy method maintain for plugin)
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="ignoreIfEmpty"></param>
        public void AddXmlNode(StringBuilder xml, string name, string value, bool ignoreIfEmpty = false)
        {
            // Appends to the caller's StringBuilder; the builder is the output, nothing is
            // returned.
            ImportExportManager.AddXmlNode(xml, name, value, ignoreIfEmpty);
        }


        public string ExistList(string computer, string ip)
        {
            return ImportExportManager.ExistList(computer, ip);
        }


        /// <summary>
        /// Export connection to Csv file
        /// </summary>
        /// <param name="connections"></param>
        /// <param name="fileName"></param>
        /// <param name="password"></param>
        public void ExportConnectionToCsvFile(IEnumerable<Connection> connections, string fileName, string password)
        {
            // The password is passed through as given; this layer neither checks nor clears it.
            ImportExportManager.ExportConnectionToCsvFile(connections, fileName, password);
        }

        /// <summary>
        /// Export connection to Html file
        /// </summary>
        /// <param name="connections"></param>
        /// <param name="fileName"></param>
        /// <param name="password"></param>
        public void ExportConnectionToHtmlFile(Connection[] connections, string fileName, string password)
        {
            // The trailing true is fixed here, so callers of this service cannot choose the other
            // mode of the manager's HTML export.
            ImportExportManager.ExportConnectionToHtmlFile(connections, fileName, password, true);
        }

        /// <summary>
        /// Export connection to Xml file
        /// </summary>
        /// <param name="connections"></param>
        /// <param name="fileName"></param>
        /// <param name="password"></param>
        public void ExportConnectionToXmlFile(Connection[] connections, string fileName, string password)
        {
            ImportExportManager.ExportConnectionToXmlFile(connections, fileName, password);
        }

        /// <summary>
        /// Export Data Source file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="dataSource"></param>
        public void ExportDataSource(string fileName, Business.DataSources.BaseConnectionDataSource dataSource)
        {
            ImportExportManager.ExportDataSource(fileName, dataSource);
        }

        /// <summary>
        /// Export Csv (legacy maintain for plugin)
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="connections"></param>
        /// <param name="includeDetails"></param>
        public void ExportToCsvFile(string fileName, Connection[] connections, bool includeDetails)
        {
            ImportExportManager.ExportToCsvFile(fileName, connections, includeDetails);
        }

        /// <summary>
        /// Export to String
        /// </summary>
        /// <param name="connections"></param>
        /// <param name="includeCredentials"></param>
        /// <param name="logExport"></param>
        /// <param name="includeRelated"></param>
        /// <param name="masterKey"></param>
        /// <param name="removeAllGroups"></param>
        /// <param name="includeSecurityGroups"></param>
        /// <param name="excludeShortcuts"></param>
        /// <param name="showWaitProgress"></param>
        /// <returns>Xml data</returns>
        public string ExportToRDMString(Connection[] connections, bool includeCredentials, bool logExport, bool includeRelated, SecureString masterKey = null, bool removeAllGroups = false, bool includeSecurityGroups = false, bool excludeShortcuts = false, bool showWaitProgress = true)
        {
            // The SecureString is handed on as is and stays owned by the caller, who must keep it
            // alive until this call returns.
            return ImportExportManager.ExportToRDMString(connections, includeCredentials, logExport, includeRelated, masterKey, removeAllGroups, includeSecurityGroups, excludeShortcuts, showWaitProgress);
        }

        /// <summary>
        /// Export to Xml file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="connections"></param>
        /// <param name="includeCredentials"></param>
        /// <param name="logExport"></param>
        /// <param name="includeRelated"></param>
        /// <param name="masterKey"></param>
        public void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool logExport, bool includeRelated, SecureString masterKey = null, bool removeAllGroups = false, bool includeSecurityGroups = false, bool excludeShortcuts = false)
        {
            // Same option set as ExportToRDMString except the wait progress flag, which this
            // overload does not expose.
            ImportExportManager.ExportToRDMFile(fileName, connections, includeCredentials, logExport, includeRelated, masterKey, removeAllGroups, includeSecurityGroups, excludeShortcuts);
        }

        /// <summary>
        /// Export to *.rdp
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="fileName"></param>
        public void ExportToRDPFile(Business.Connection connection, string fileName, OpenConnectionMode openConnectionMode)
        {
            // The open connection mode is passed through and affects what is written to the .rdp
            // file.
            ImportExportManager.ExportToRDPFile(connection, fileName, openConnectionMode);
        }


        public string GetXmlNode(string name, string value)
        {
            return ImportExportManager.GetXmlNode(name, value);
        }

        /// <summary>
        /// Import data source
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public Business.DataSources.BaseConnectionDataSource[] ImportDataSource(string fileName)
        {
            return ImportExportManager.ImportDataSource(fileName);
        }

        /// <summary>
        /// Import Xml file
        /// </summary>
        /// <param name="currentGroup"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public ImportResult ImportFromRDMFile(string currentGroup, string fileName, ImportParameter parameters = null)
        {
            // A null parameters value is passed on unchanged; the manager decides the defaults.
            return ImportExportManager.ImportFromRDMFile(currentGroup, fileName, parameters);
        }

        /// <summary>
        /// Import connections
        /// </summary>
        /// <param name="currentGroup"></param>
        /// <param name="connections"></param>
        public ImportResult ImportFromRDMFile(string currentGroup, Connection[] connections, bool callBeforeImportFromFile = true, ImportParameter parameters = null)
        {
            // The callBeforeImportFromFile flag is passed on so the manager can skip its
            // pre-import step when the entries did not come from a file.
            return ImportExportManager.ImportFromRDMFile(currentGroup, connections, callBeforeImportFromFile, parameters);
        }

        /// <summary>
        /// Import file
        /// </summary>
        /// <param name="fileNames"></param>
        /// <param name="silent"></param>
        /// <param name="currentGroup"></param>
        public void ImportOrLinkFiles(IEnumerable<string> fileNames, bool silent, string currentGroup)
        {
            // The silent argument is not forwarded and null is passed as the third argument, so
            // silent has no effect on this call.
            ImportExportManager.ImportOrLinkFiles(fileNames, currentGroup, null);
        }

        /// <summary>
        /// Read connections from file and don't add them
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public Connection[] ReadConnectionsFromRDMFile(string fileName)
        {
            // Reads only; unlike ImportFromRDMFile, nothing is added to the data source.
            return ImportExportManager.ReadConnectionsFromRDMFile(fileName);
        }

        /// <summary>
        /// Return a rdp string formated to export in *.rdp
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="openConnectionMode"></param>
        /// <returns></returns>
        public string WriteToRDP(Connection connection, OpenConnectionMode openConnectionMode)
        {
            // Returns the same .rdp text as a string without writing a file.
            return ImportExportManager.WriteToRDP(connection, openConnectionMode);
        }
    }
}
