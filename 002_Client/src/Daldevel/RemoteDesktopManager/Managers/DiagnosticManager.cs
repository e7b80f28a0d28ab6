/*
 * Builds plain-text diagnostic reports about the loaded data source, the user's environment and
 * session settings. CreateDiagnosticReport switches the thread's UI culture to invariant, writes a
 * general section, embeds the data source section built by CreateDataSourceAnalysis, adds a
 * repositories section when there are several, then appends session settings, and restores the
 * culture in a finally block. The private helpers get counts and sizes by walking
 * ConnectionManager.Connections, by serializing settings to bytes, or by exporting the connections
 * to a temporary file and measuring it. AnalyseDuplicateGroups stands apart: it lazily yields
 * folder connections that share a name and parent group with another folder and are not among the
 * displayed connections.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// This class handles the diagnostic creation
    /// </summary>    
    public static class DiagnosticManager
    {
        /// <summary>
        /// Iterator method: nothing is read until the result is enumerated, and each enumeration
        /// re-reads both lists. Every folder is compared with every other, so the cost grows with
        /// the square of the folder count. Example: two folders named "Servers" under the same
        /// group, where only the one with ID A is displayed: only the one with ID B is yielded. If
        /// neither is displayed, both are yielded, each in its own outer pass.
        /// </summary>
        public static IEnumerable<Connection> AnalyseDuplicateGroups()
        {
            // All folders known to the data source, including any that are not shown.
            Connection[] groupConnections = ConnectionManager.DataSource.GetConnections().Where(x => x.ConnectionType == ConnectionType.Group).ToArray();
            // Folders actually loaded for display; a duplicate found here is not reported.
            Connection[] displayedGroupConnections = ConnectionManager.Connections.Where(x => x.ConnectionType == ConnectionType.Group).ToArray();

            foreach (Connection c1 in groupConnections)
            {
                foreach (Connection c2 in groupConnections)
                {
                    // The c1 != c2 test keeps a folder from matching itself; Name is compared with
                    // string equality, so case matters.
                    if (c1 != c2 && c1.Name == c2.Name && c1.Group == c2.Group)
                    {
                        // A displayed folder never yields, even when it has a duplicate; the inner
                        // loop simply keeps going.
                        if (!displayedGroupConnections.Any(x => x.ID == c1.ID))
                        {
                            yield return c1;
                            // Stops at the first duplicate so each folder is yielded at most once,
                            // however many copies exist.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create the diagnostic string with all the DataSource informations from the current loaded datasource
        /// </summary>
        /// <returns>The DataSource diagnostic</returns>
        public static string CreateDataSourceAnalysis()
        {
            // Labels are padded with spaces so that the values line up in a column in the text
            // report.
            StringBuilder diagnostic = new StringBuilder();
            diagnostic.AppendLine("Data source ID:       " + ConnectionManager.DataSource.ID.ToString());
            diagnostic.AppendLine("Repository ID:       " + RepositoryManager.RepositoryID);
            diagnostic.AppendLine("Data source type:            " + ConnectionManager.DataSource.TypeName);
            // Measuring this size writes and deletes a temporary export of all connections, so it
            // is the most expensive line of the report.
            diagnostic.AppendLine("Data source size:            " + FormatManager.FormatByteToString(GetDataSourceSize(), false, false));
            diagnostic.AppendLine("Data source settings size:   " + FormatManager.FormatByteToString(GetDataSourceSettingSize(), false, false));
            diagnostic.AppendLine("User specific settings size: " + FormatManager.FormatByteToString(GetUserSpecificSettingSize(), false, false));
            // When the connection is secured, the secured label is appended as "protocol - label";
            // otherwise only the protocol is shown.
            diagnostic.AppendLine("Connection protocol:         " + (DataSourceManager.DataSource.Security.IsConnectionSecured ? string.Format("{0} - {1}", DataSourceManager.DataSource.Security.ConnectionProtocol, UIResources.lblSecured) : DataSourceManager.DataSource.Security.ConnectionProtocol));



            // Starts as the bool text "True" or "False". The mode and engine detail is added when
            // offline is allowed from the menu or when the data source is unavailable. In the
            // second case the text reads "False (mode - engine)".
            string offline = (OfflineManager.AllowOffline(OfflineMode.OfflineMenu)).ToString();
            if (OfflineManager.AllowOffline(OfflineMode.OfflineMenu))
            {
                offline += " (" + OfflineManager.OfflineMode.ToString() + " - " + OfflineManager.OfflineEngineType.ToString() + ")";
            }
            else if(OfflineManager.AllowOffline(OfflineMode.DataSourceUnavailable))
            {
                offline += " (" + OfflineManager.OfflineMode.ToString() + " - " + OfflineManager.OfflineEngineType.ToString() + ")";
            }




            ConnectionEngine engine = EngineCurrencyManager.DataSourceEngine;
            ConnectionEngineStats stats = engine.Stats;
            diagnostic.AppendLine("Offline:                     " + offline);
            diagnostic.AppendLine("Allow connection states:     " + engine.DataSourceSettings.AllowConnectionStates.ToString());
            diagnostic.AppendLine(string.Empty);
            // {0,5} right-aligns the number in five characters; for example 42 becomes "   42".
            diagnostic.AppendLine(string.Format("Repositories:     {0,5}",engine.DataSource.Security.GetRepositoryCount()));
            // Shows the number of loaded connections next to the item count from the engine
            // statistics, for example "  120/118".
            diagnostic.AppendLine(string.Format("Entries/Items:    {0,5}/{1}", engine.Connections.Length, stats.ItemCount));
            diagnostic.AppendLine(string.Format("  Sessions:       {0,5}", stats.SessionCount));            
            diagnostic.AppendLine(string.Format("  Data entries:   {0,5}", stats.DataEntryCount));
            diagnostic.AppendLine(string.Format("  Credentials:    {0,5}", stats.CredentialCount));        
            diagnostic.AppendLine(string.Format("  Sub connections:{0,5}", stats.SubConnectionCount));
            diagnostic.AppendLine(string.Format("  Documents:      {0,5}", stats.DocumentCount));
            diagnostic.AppendLine(string.Format("  Contacts:       {0,5}", stats.ContactCount));

            // Adds the six item categories listed above; the tools and folders below are not part
            // of it.
            int subTotal = stats.SessionCount + stats.DataEntryCount + stats.CredentialCount + stats.SubConnectionCount + stats.DocumentCount + stats.ContactCount;
            diagnostic.AppendLine(string.Format("  -->Sub total:   {0,5}", subTotal));
            diagnostic.AppendLine(string.Empty);
            diagnostic.AppendLine(string.Format("  Session tools:  {0,5}", stats.SessionScriptToolCount));
            diagnostic.AppendLine(string.Format("  Folders:        {0,5}", stats.GroupCount));

            // Sub connections count in the sub total but are removed from the total. Example: 10
            // sessions, 5 data entries, 3 credentials, 4 sub connections, no documents or contacts
            // gives a sub total of 22; with 2 tools and 6 folders the total is 22 + 2 + 6 - 4 =
            // 26.
            int total = subTotal + stats.SessionScriptToolCount + stats.GroupCount - stats.SubConnectionCount;
            diagnostic.AppendLine(string.Format("  --> Total:      {0,5}", total));

            diagnostic.AppendLine(string.Empty);
            diagnostic.AppendLine(string.Format("Virtual folders:        {0,5}", stats.VirtualGroupCount));            
            diagnostic.AppendLine(string.Format("Custom images:          {0,5}", GetCustomImageCount()));
            diagnostic.AppendLine(string.Format("RTF notes:              {0,5}", GetRTFNoteCount()));
            diagnostic.AppendLine(string.Empty);
            // The version bytes are written as hex text after a literal "0x".
            diagnostic.AppendLine(string.Format("Connection client version:  0x{0}", engine.DataSource.ConnectionCacheVersion.ToHex(false)));
            if (DataSourceManager.DataSource.IsAdvancedDataSource)
            {
                byte[][] versions = DataSourceManager.DataSource.GetServerVersions();
                // Server versions are listed only when exactly two arrays come back: index 0 is
                // the server version and index 1 the history version.
                if (!ArrayUtils.IsNullOrEmpty(versions) && versions.Length == 2)
                {
                    diagnostic.AppendLine(string.Format("Connection server version:  0x{0}", versions[0].ToHex(false)));
                    diagnostic.AppendLine(string.Format("Connection history version: 0x{0}", versions[1].ToHex(false)));
                }
            }

            return diagnostic.ToString();
        }

        /// <summary>
        /// Create the diagnostic string with all the informations from the current loaded datasource an informations about the user's configuration
        /// </summary>
        /// <returns>The diagnostic</returns>
        public static string CreateDiagnosticReport()
        {
            // Keeps the caller's UI culture so that the finally block can put it back.
            CultureInfo current = Thread.CurrentThread.CurrentUICulture;

            try
            {
                // Labels and texts looked up through the UI culture come out in the invariant
                // culture rather than in the user's language.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

                StringBuilder diagnostic = new StringBuilder();
                diagnostic.AppendLine("========== DIAGNOSTIC ==========");
                diagnostic.AppendLine(); //add blank line

                diagnostic.AppendLine(string.Format("{0} [{1}]", SystemService.OSInfo, GetStringFromBool(SystemUtils.IsWindowsXPOrBetter)));
                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblSupportLocalPasswordSaving, GetStringFromBool(PolicyManager.AllowRDPLocalPasswordPolicy)));
                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblIsAdministrator, GetStringFromBool(SecurityManager.IsAdministrator)));

                // The short-circuit checks make sure Security is read only when a data source is
                // loaded and it is advanced; otherwise the line reports "No".
                bool isSysAdmin = ConnectionManager.DataSource != null && ConnectionManager.DataSource.IsAdvancedDataSource && ConnectionManager.DataSource.Security.IsSystemAdministrator;
                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblIsSystemAdministrator, GetStringFromBool(isSysAdmin)));

                bool isDatabaseAdmin = ConnectionManager.DataSource != null && ConnectionManager.DataSource.IsAdvancedDataSource && ConnectionManager.DataSource.Security.IsDatabaseAdministrator;
                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblIsDatabaseAdministrator, GetStringFromBool(isDatabaseAdmin)));

                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblIsElevatedPrivilege, GetStringFromBool(SystemUtils.IsElevatedPrivilege)));
                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblWorkspaceSize, GetWorkspaceSize()));
                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblIsInternetConnected, GetStringFromBool(NetworkHelper.IsInternetConnected)));
                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblAllowMultiInstance, GetStringFromBool(OptionManager.Options.AllowMultiInstance)));

                // Drag and drop is reported as allowed only when neither the user options nor the
                // data source settings disable it and SecurityManager permits it.
                bool dragAndDropAllow = (!OptionManager.Options.DisableDragAndDrop && !ConnectionManager.DataSourceSettings.DisableDragAndDrop && SecurityManager.AllowDragAndDrop);

                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblAllowDragAndDrop, GetStringFromBool(dragAndDropAllow)));

                //#Config
                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblAutoRefresh, GetStringFromBool(DataSourceManager.DataSource.IsAutoRefreshSupported)));
                // The interval and ping method lines appear only when auto refresh is supported,
                // so the number of lines in the report varies.
                if (DataSourceManager.DataSource.IsAutoRefreshSupported)
                {
                    diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblAutoRefreshInterval, DataSourceManager.DataSource.AutoRefreshInterval));
                    diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblPingOnlineMethod, LocalizationManager.GetEnumText(DataSourceManager.DataSource.PingOnlineMethod)));
                }

                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblDebugLevel, OptionManager.Options.DebugLevel));

                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblRunningSince, ApplicationManager.RunningSinceText));




                diagnostic.AppendLine(string.Format("{0} [{1}]", UIResources.lblFontScalingPercent, DpiManager.ScalePercent));

                //#Data Source section
                diagnostic.AppendLine(); //add blank line
                diagnostic.AppendLine("========== DATA SOURCE ==========");
                diagnostic.AppendLine(); //add blank line

                // The analysis already ends with a newline, so AppendLine leaves a blank line
                // after it.
                diagnostic.AppendLine(CreateDataSourceAnalysis());

                //#Repositories section
                if (RepositoryManager.HasMultipleRepositories)
                {
                    // This section is written only when RepositoryManager reports more than one
                    // repository.
                    diagnostic.AppendLine("========== REPOSITORIES ==========");
                    diagnostic.AppendLine(); //add blank line

                    diagnostic.AppendLine(GetRepositories());
                }

                // The session settings section always comes last in the report.
                AppendPlatformSpecificDiagnostic(diagnostic);

                return diagnostic.ToString();
            }
            finally
            {
                // Runs even if building the report throws, so the thread never stays in the
                // invariant culture.
                Thread.CurrentThread.CurrentUICulture = current;
            }
        }

        

        /// <summary>
        /// Returns an empty string when there is no embedded view; otherwise the text is "width /
        /// height", for example "1024 / 768".
        /// </summary>
        public static string GetWorkspaceSize()
        {
            if (EmbeddedViewManager.CurrentEmbeddedView == null)
            {
                return string.Empty;
            }

            return string.Format("{0} / {1}", EmbeddedViewManager.CurrentEmbeddedView.Width, EmbeddedViewManager.CurrentEmbeddedView.Height);
        }

        private static int GetCustomImageCount()
        {
            int imageCount = 0;
           
            // Counts only the loaded connections, not the full list from the data source.
            foreach (Connection con in ConnectionManager.Connections)
            {
                if (con.HasImage)
                {
                    imageCount++;
                }
            }

            return imageCount;
        }

        private static long GetDataSourceSettingSize()
        {
            // The size of the serialized settings object, in bytes.
            return SerializationManager.SaveObjectToBytes(ConnectionManager.DataSourceSettings).Length;
        }

        private static long GetDataSourceSize()
        {
            // Uses a fixed file name in the temp directory, so each call overwrites the previous
            // export before deleting it.
            string file = FileManager.TempDirectory + "test.rdm";
            ImportExportManager.ExportToRDMFile(file, ConnectionManager.Connections, false, false, false, null, false, false, false);
            long fileSize = FileUtils.GetFileSize(file);
            File.Delete(file);
            return fileSize;
        }

        private static string GetRepositories()
        {
            StringBuilder repositories = new StringBuilder();
            foreach (RepositoryEntity entity in RepositoryManager.Repositories)
            {
                // The "\r\n" inside the format plus AppendLine's own newline leaves a blank line
                // between repositories.
                repositories.AppendLine(string.Format("Repository Name: {0}\r\nRepository ID: {1}\r\n", entity.Name, entity.IDString));
            }
            // The cache mode is written once, after all the repositories.
            repositories.AppendLine(string.Format("Cache mode: {0}", DataSourceManager.DataSource.SessionCachingType));
            return repositories.ToString();
        }

        private static int GetRTFNoteCount()
        {
            int rtfNoteCount = 0;

            foreach (Connection con in ConnectionManager.Connections)
            {
                // Each connection is counted at most once. A rich-text description counts first,
                // and a secure note is checked only when there is no description.
                if (!string.IsNullOrEmpty(con.DescriptionRtf))
                {
                    rtfNoteCount++;
                }
                else
                {
                    // Only data entries of secure note type whose note is RTF and not empty are
                    // counted.
                    if (con.ConnectionType == ConnectionType.DataEntry && con.DataEntry.HasType(DataEntryConnectionType.SecureNote) && con.DataEntry.SecureNoteType == SecureNoteType.RTF)
                    {
                        if (!string.IsNullOrEmpty(con.DataEntry.SecureNoteRtf))
                        {
                            rtfNoteCount++;
                        }
                    }
                }
            }

            return rtfNoteCount;
        }

        private static string GetStringFromBool(bool statement)
        {
            // Every flag in the general section is shown as "Ok" for true and "No" for false.
            return statement ? "Ok" : "No";
        }

        private static long GetUserSpecificSettingSize()
        {
            string userOverrides = ConnectionOverrideManager.ConnectionUserOverridesSaverString;
            // A null overrides string counts as 0 bytes; an empty string is still serialized and
            // measured.
            return userOverrides == null ? 0 : SerializationManager.SaveObjectToBytes(userOverrides).Length;
        }

        private static void AppendPlatformSpecificDiagnostic(StringBuilder diagnostic)
        {
            //RDP
            diagnostic.AppendLine();
            diagnostic.AppendLine("========== SESSION SETTINGS ==========");
            diagnostic.AppendLine();
            diagnostic.AppendLine("RDP:");
            // Unlike the general section, this writes the bool directly as "True" or "False".
            diagnostic.AppendLine(string.Format("- {0}: {1}", UIResources.lblActivateSandboxing, OptionManager.Options.RDPApplicationIntegrationMode == ApplicationIntegrationMode.Sandbox));
            diagnostic.AppendLine(string.Format("- {0}: {1}", UIResources.lblCodecLevel, LocalizationManager.GetEnumText(OptionManager.Options.FreeRDPCodecLevel)));
        }
    }
}
