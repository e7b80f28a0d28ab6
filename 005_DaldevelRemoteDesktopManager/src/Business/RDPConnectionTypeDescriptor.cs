/*
 * Describes the configured RDP connection type. Host and port are kept together in connection.Url,
 * while domain, user name and password live in connection.RDP. The host and port accessors split
 * or rebuild that Url through HelperService, so setting the host keeps the stored port and setting
 * the port keeps the stored host. Running sessions are found by the xfreerdp process name, and XML
 * and CSV export add an OpenInConsole value. Most accessors return an empty value, or do nothing,
 * for a null connection or missing RDP settings.
 */
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections.Generic;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class RDPConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// These indices match the order of GetSubModes: configured 0, linked file 1, embedded file
        /// 2.
        /// </summary>
        public const int SubModeCustomIndex = 0;
        public const int SubModeEmbeddedFileIndex = 2;
        public const int SubModeLinkedFileIndex = 1;

        /// <summary>
        /// GetOpenedConnections uses this process name to find running sessions.
        /// </summary>
        public const string PROCESS_NAME = "xfreerdp";

        public RDPConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_RDPConfigured, ConnectionType.RDPConfigured, SvgNames.RDP)
        {
            this.SupportAfterDisconnectEvent = true;
            this.SupportConsole = true;
            this.SupportLogoff = true;
            this.SupportNoConsole = true;
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.SupportFullscreen = true;
            this.SupportPing = true;
            this.SupportNoCredentialLogon = true;
            this.SupportBatchEdit = true;
            this.SupportConnectionOverrides = true;
            this.SupportReconnectEmbedded = true;
            this.SupportLogCloseExternal = ConnectionLogCloseMode.OnlyExtension;
            this.SupportBuiltIn = true;
            this.SupportNetworkScan = true;
            this.SupportSessionRecording = true;
            this.SupportKeepTabOpenedOnDisconnect = true;
            this.SupportPAMCredential = true;
            this.SupportHostRepository = HostTypeManager.IsRepositorySupported;
            this.ConnectionCategory = ConnectionCategory.Remote;
            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.Remote;
            this.IsGeneral = true;
            this.RegisterInstallationPaths();
        }

        /// <summary>
        /// GetDefaultPort returns this same 3389 for every connection, whatever its settings.
        /// </summary>
        public static int DefaultPort
        {
            get
            {
                return 3389;
            }
        }

        public override string DefaultOS
        {
            get
            {
                return "Windows";
            }
        }

        public override string[] Keywords
        {
            get { return new[] { "RDP", "MICROSOFT", "HYPERV", "HYPER-V", "AZURE" }; }
        }

        public override void CultureChanged()
        {
            // The list is cleared before registering, so entries from the previous culture are not
            // kept.
            InstallationPathInfoList.Clear();
            this.RegisterInstallationPaths();
        }

        public override int GetDefaultPort(Connection connection)
        {
            return DefaultPort;
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
                return string.Empty;
            // The host is the Url with any port trimmed. A null connection gives an empty string.
            return BusinessManager.HelperService.TrimPort(connection.Url);
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection?.RDP == null)
                return string.Empty;
            return connection.RDP.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection?.RDP == null)
                return string.Empty;

            // Null and empty passwords both come back as string.Empty.
            var result = connection.RDP.Password;
            if (!string.IsNullOrEmpty(result))
                return result;
            return string.Empty;
        }


        public override int GetHostPort(Connection connection)
        {
            if (connection == null)
                return 0;
            // A null connection gives 0. Otherwise -1 is the fallback passed to ExtractPort, and
            // DefaultPort does not replace it.
            return BusinessManager.HelperService.ExtractPort(connection.Url, -1);
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
                return string.Empty;
            var rdp = connection.RDP;
            if (rdp == null)
                return string.Empty;
            return rdp.UserName;
        }

        public override string GetHostWithPort(Connection connection)
        {
            if (connection == null)
                return string.Empty;

            // Returns the whole Url with its port, or empty when Url is null.
            return connection.Url ?? string.Empty;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return base.GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            return connection.Url;
        }

        public override string[] GetSubModes()
        {
            return new[] 
            { 
                UIResources.lblConfigured, 
                UIResources.lblRDPFileLink,
                UIResources.lblEmbeddedRDPFile
            };
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
                return;
            // The port is read from the current Url, so it survives a host change. Example: Url
            // "old:3390" with host "new" stores BuildHost("new", 3390). When the port result is
            // -1, only the trimmed host is stored.
            var port = BusinessManager.HelperService.ExtractPort(connection.Url, -1);
            var trimmedHost = BusinessManager.HelperService.TrimPort(host);
            connection.Url = port == -1 ? trimmedHost : BusinessManager.HelperService.BuildHost(trimmedHost, port);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection?.RDP == null)
                return;
            connection.RDP.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection?.RDP == null)
                return false;
            connection.RDP.Password = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            // Rebuilds the Url from its current host and the new port, then stores it through
            // SetHostWithPort.
            SetHostWithPort(connection, BusinessManager.HelperService.BuildHost(BusinessManager.HelperService.TrimPort(connection.Url), port));
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection?.RDP == null)
                return;
            connection.RDP.UserName = userName;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            if (connection == null)
                return;
            // The value is stored as given, with no trimming of host or port.
            connection.Url = host;
        }

        public override bool SupportEmbeddedInSubMode(int subMode)
        {
            // Only sub-mode 0 (configured) can run embedded. Linked and embedded RDP files can
            // only run externally.
            return subMode < 1;
        }

        public override bool SupportExternalInSubMode(int subMode)
        {
            return true;
        }

        protected override void ExportToXmlCustom(Connection connection, StringBuilder xml)
        {
            // The XML node, the CSV column and the CSV value all carry OpenInConsole as a
            // localized yes/no taken from connection.Console. The CSV column and value methods
            // must add entries at matching positions.
            ExportXmlManager.AddXmlNode(xml, "OpenInConsole", BusinessManager.LocalizationService.GetYesNo(connection.Console), true);
        }

        protected override void GetCsvColumnsCustom(Connection connection, List<string> columns)
        {
            columns.Add("OpenInConsole");
        }

        protected override void GetCsvValuesCustom(Connection connection, List<string> values)
        {
            values.Add(BusinessManager.LocalizationService.GetYesNo(connection.Console));
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
