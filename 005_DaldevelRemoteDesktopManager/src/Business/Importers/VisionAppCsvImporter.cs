/*
 * Reads a connection export file, maps each row by column position into an intermediate record,
 * and turns that record into an application Connection chosen by its protocol text. Import checks
 * that the file exists and hands off to GetConnections, which loads and checks the CSV, then calls
 * ConvertToConnection for each row. Any row it returns null for is left out. A missing file or a
 * wrong header shows a message through UIService and yields an empty array rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    public static class VisionAppCsvImporter
    {
        /// <summary>
        /// Holds one row's values before they are mapped; Port stays 0 when the column could not be
        /// parsed.
        /// </summary>
        public class VisionAppCsvConnection
        {
            public string Description { get; set; }
            public string Destination { get; set; }
            public string Folder { get; set; }
            public string IpAddress { get; set; }
            public string MacAddress { get; set; }
            public string Name { get; set; }
            public int Port { get; set; }
            public string Protocol { get; set; }
            public string Url { get; set; }

            #region constructor
            public VisionAppCsvConnection() { }
            #endregion
        }

        /// <summary>
        /// Returns an empty array, not null, when the file is absent, so callers can always iterate
        /// the result.
        /// </summary>
        public static Connection[] Import(string fileName)
        {
            if (!File.Exists(fileName))
            {
                UIService.ShowErrorMessage(MsgResources.TheFileDoesNotExist, false);
                return new Connection[] { };
            }
            return GetConnections(fileName);
        }

        /// <summary>
        /// Matches the protocol case-insensitively, so "rdp" selects RDP. Host takes Destination
        /// and falls back to IpAddress when Destination is null or empty. Returns null for EXTAPP
        /// and unknown protocols so the caller skips the row.
        /// </summary>
        private static Connection ConvertToConnection(VisionAppCsvConnection visionAppConnection)
        {
            if (visionAppConnection == null)
                return null;

            // The instance starts as RDPConfigured, and the switch below overrides the type for
            // other protocols.
            Connection connection = ConnectionService.CreateConnectionInstance(ConnectionType.RDPConfigured, false);

            // A null protocol falls to the default case; only rows with exactly 11 or 12 values set it.
            switch ((visionAppConnection.Protocol ?? string.Empty).ToUpperInvariant())
            {
                case "RDP":
                    connection.ConnectionType = ConnectionType.RDPConfigured;
                    connection.Host = !string.IsNullOrEmpty(visionAppConnection.Destination) ? visionAppConnection.Destination : visionAppConnection.IpAddress;
                    break;
                case "VNC":
                    connection.ConnectionType = ConnectionType.VNC;
                    connection.Host = !string.IsNullOrEmpty(visionAppConnection.Destination) ? visionAppConnection.Destination : visionAppConnection.IpAddress;
                    break;
                case "SSH":
                    connection.ConnectionType = ConnectionType.SSHShell;
                    connection.Host = !string.IsNullOrEmpty(visionAppConnection.Destination) ? visionAppConnection.Destination : visionAppConnection.IpAddress;
                    break;
                case "ICA":
                    connection.ConnectionType = ConnectionType.Citrix;
                    // For ICA the host is stored on the Citrix settings, while connection.Host is
                    // left unset.
                    connection.Citrix.CitrixType = CitrixType.ICA;
                    connection.Citrix.Host = !string.IsNullOrEmpty(visionAppConnection.Destination) ? visionAppConnection.Destination : visionAppConnection.IpAddress;
                    break;
                case "TELNET":
                    connection.ConnectionType = ConnectionType.Telnet;
                    connection.Host = !string.IsNullOrEmpty(visionAppConnection.Destination) ? visionAppConnection.Destination : visionAppConnection.IpAddress;
                    break;
                case "HTTP":
                    // HTTP sets only the browser URL, and Host stays unset.
                    connection.ConnectionType = ConnectionType.Web;
                    connection.WebBrowserUrl = visionAppConnection.Url;
                    break;
                case "EXTAPP":
                    return null;
                default:
                    return null;
            }

            connection.Name = visionAppConnection.Name;
            connection.Description = visionAppConnection.Description;

            connection.MetaInformation.MAC = visionAppConnection.MacAddress;
            // The Url column is stored as the remote management URL for every protocol, not only
            // HTTP.
            connection.MetaInformation.ServerRemoteManagementUrl = visionAppConnection.Url;

            // Port is 0 when the column was empty or not numeric.
            connection.HostPort = visionAppConnection.Port;

            connection.Group = visionAppConnection.Folder;

            return connection;
        }

        private static Connection[] GetConnections(string fileName)
        {
            // Removes every line feed not preceded by a carriage return before parsing, so a bare
            // line feed inside a value disappears while CRLF row breaks remain.
            var csv = Csv.LoadFromString(Regex.Replace(File.ReadAllText(fileName), "(?<!\r)\n", string.Empty), true, ';', '|');
            // The header must have exactly 12 columns, or the whole file is rejected.
            if (csv.Header.Count() != 12)
            {
                UIService.ShowErrorMessage(MsgResources.InvalidCsvFormatInvalidHeaderFound, false);
                return new Connection[] { };
            }

            var list = new List<Connection>();

            foreach (var r in csv.Rows)
            {
                // Rows with fewer than 11 values are skipped silently; rows with more than 12
                // values fill the first nine fields but leave Protocol null, so the conversion
                // drops them.
                if (r.Values.Count() >= 11)
                {
                    VisionAppCsvConnection visionAppConnection = new VisionAppCsvConnection();
                    // Columns are read by position, and indexes 0, 4 and 5 are never used.
                    visionAppConnection.Name = r.Values[1];
                    visionAppConnection.Destination = r.Values[2];
                    visionAppConnection.Description = r.Values[3];
                    
                    int port;
                    // A failed parse leaves port at 0, so a bad port value does not drop the row.
                    int.TryParse(r.Values[6], out port);

                    visionAppConnection.Port = port;
                    visionAppConnection.Url = r.Values[7];
                    visionAppConnection.IpAddress = r.Values[8];

                    // With 11 values the MAC column is absent, so Protocol and Folder sit one
                    // place further left than in a 12-value row, which reads MAC at 9, Protocol at
                    // 10 and Folder at 11.
                    if (r.Values.Count() == 11)
                    {
                        visionAppConnection.Protocol = r.Values[9];
                        visionAppConnection.Folder = r.Values[10];
                    }

                    if (r.Values.Count() == 12)
                    {
                        visionAppConnection.MacAddress = r.Values[9];
                        visionAppConnection.Protocol = r.Values[10];
                        visionAppConnection.Folder = r.Values[11];
                    }

                    var connection = ConvertToConnection(visionAppConnection);
                    if (connection != null)
                    {
                        list.Add(connection);
                    }                
                }
            }

            // The result keeps the row order of the file.
            return list.ToArray();
        }
    }
}
