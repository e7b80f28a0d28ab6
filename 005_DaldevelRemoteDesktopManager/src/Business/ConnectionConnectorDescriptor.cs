/*
 * Describes how one connection type is opened and shown as HTML, using the descriptor held in
 * Descriptor. ExportToHtml builds an item block in a StringBuilder: host, an optional IP or
 * folder, alternate hosts, credentials from GetCredentialInfo, rows from the ExportToHtmlCustom
 * hook, then server links in a second block. CreateConnector hands the kernel's connector factory
 * to an overridable overload. SelectConnector picks the external or the embedded connector from
 * the open mode.
 */
using System.Text;
using System.Windows.Forms;
using RemoteDesktopManager.AddOn;
using Microsoft.Win32;
using System.Data.Common;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class ConnectionConnectorDescriptor : IConnectionConnectorDescriptor
    {
        /// <summary>
        /// Must be set before HtmlStyleName, ExportToHtml or CreateConnector run, since each reads
        /// it without a null check.
        /// </summary>
        public ConnectionTypeDescriptor Descriptor { get; set; }

        public string HtmlStyleName
        {
            get
            {
                // Joins the name of the connection type enum value with the descriptor's sub type;
                // ExportToHtml uses the result as the style of each item block.
                return Descriptor.ConnectionType.ToString() + Descriptor.SubType;
            }
        }

        public virtual void AfterClose(ConnectionResult connectionResult)
        {
        }

        public void AfterConnect(Connection connection)
        {
        }

        public BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode)
        {
            // Passes the kernel's shared connector factory to the protected overload, which
            // derived classes may override.
            return this.CreateConnector(Kernel.ConnectorFactory, connection, openConnectionMode);
        }

        public virtual string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            int port = Descriptor.GetHostPort(connection);
            StringBuilder div = new StringBuilder();

            HtmlExportService.WriteItemContentStart(this.HtmlStyleName, div);

            // For RDP connections with HidePortInRDP set, the host is written without a port,
            // whatever the port is.
            if (ConnectionTypeManager.Find(connection) is RDPConnectionTypeDescriptor && ConnectionManager.DataSourceSettings.HidePortInRDP)
            {
                HtmlExportService.WriteRow("Host", UIResources.lblHost, ConnectionTypeService.GetHost(connection), div);
            }
            else
            {
                // The port is shown only when it is non-negative and not the default: port 3390
                // against a default of 3389 gives the host with its port, while -1 gives the bare
                // host.
                HtmlExportService.WriteRow("Host", UIResources.lblHost, port < 0 || port == ConnectionTypeService.GetDefaultPort(connection) ? ConnectionTypeService.GetHost(connection) : ConnectionTypeService.GetHostWithPort(connection), div);
            }

            // Group entries whose group type maps to a computer descriptor also get an IP row.
            if (connection.ConnectionType == ConnectionType.Group && GroupConnectionTypeManager.Find(connection.GroupDetails.GroupType, connection.GroupDetails.ConnectionSubType) is GroupComputerConnectionTypeDescriptor)
            {
                HtmlExportService.WriteRow("Host", UIResources.lblIP, connection.GroupDetails.IP, div);
            }

            if (ConnectionTypeManager.Find(connection) is FileExplorerConnectionTypeDescriptor)
            {
                HtmlExportService.WriteRow("Host", UIResources.lblFolder, connection.FileExplorer.Folder, div);
            }

            HtmlExportService.WriteRowTags("AlternateHost", UIResources.lblHost, connection.AlternateHostList, div);

            if (Descriptor.SupportCredentials)
            {
                CredentialInfo credentialInfo = this.GetCredentialInfo(connection, parameters.Mode);
                // Only the processed-credentials path of GetCredentialInfo can yield null here,
                // and then all three credential rows are skipped.
                if (credentialInfo != null)
                {
                    HtmlExportService.WriteRow("UserName", UIResources.lblUserName, credentialInfo.UserName, div);
                    HtmlExportService.WriteRow("Domain", UIResources.lblDomain, credentialInfo.Domain, div);
                    // The password may be revealed only when revealing is not disabled globally
                    // and the connection itself allows it.
                    bool allowRevealPassword = !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(connection, false);
                    HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, credentialInfo.Password, parameters, div, allowRevealPassword);
                }
            }

            // Hook for type-specific rows, written inside the main block after the credentials and
            // before the server links; by default it writes nothing.
            this.ExportToHtmlCustom(connection, parameters, div);

            // Server links section
            if (!string.IsNullOrWhiteSpace(connection.MetaInformation.ServerHomePageUrl) || !string.IsNullOrWhiteSpace(connection.MetaInformation.ServerRemoteManagementUrl))
            {
                // Closes the main block and opens a new one so that the links form their own
                // section; the end call below closes whichever block is open.
                HtmlExportService.WriteItemContentEnd(div);
                HtmlExportService.WriteItemContentStart(this.HtmlStyleName, div);

                HtmlExportService.WriteRowHref("ServerHomePageUrl", UIResources.mnuServerHomePage, connection.MetaInformation.ServerHomePageUrl, div, SvgNames.Home, ImagePaletteType.Full);
                HtmlExportService.WriteRowHref("ServerRemoteManagementUrl", UIResources.mnuServerRemoteManagement, connection.MetaInformation.ServerRemoteManagementUrl, div, SvgNames.HomeManagement, ImagePaletteType.Full);
            }

            HtmlExportService.WriteItemContentEnd(div);

            return div.ToString();
        }

        public CredentialInfo GetCredentialInfo(Connection connection, HtmlExportMode exportMode)
        {
            CredentialInfo credentialInfo = new CredentialInfo();
            // In overview mode, when the data source asks for credentials to be resolved, the
            // processed credentials are returned as they are.
            if (exportMode == HtmlExportMode.Overview && ConnectionManager.DataSourceSettings.ResolveCredentialsInOverview)
            {
                credentialInfo = CredentialTypeManager.GetProcessedCredentials(connection, DataEntryConnectionType.None);
                return credentialInfo;
            }

            // Standalone credential types give an empty CredentialInfo; a null result from Find is
            // not Standalone, so it falls through to the host values.
            if (CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType)?.Category == CredentialCategory.Standalone)
            {
                return credentialInfo;
            }

            credentialInfo.UserName = ConnectionTypeService.GetHostUserName(connection, false);
            credentialInfo.Domain = ConnectionTypeService.GetHostDomain(connection, false);
            credentialInfo.Password = ConnectionTypeService.GetHostPassword(connection, false);

            return credentialInfo;
        }

        public BaseConnector SelectConnector(Connection connection, OpenConnectionMode openConnectionMode, BaseConnector externalConnector, BaseConnector embeddedConnector)
        {
            // Tab always takes the external connector and Panel the embedded one; any other mode
            // follows the connection's OpenEmbedded flag.
            switch (openConnectionMode)
            {
                case OpenConnectionMode.Tab:
                    return externalConnector;
                case OpenConnectionMode.Panel:
                    return embeddedConnector;
            }

            return connection.OpenEmbedded ? embeddedConnector : externalConnector;
        }

        protected virtual BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // The default ignores the connection and the mode and asks the factory for the
            // connector that matches Descriptor.
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor);
        }

        protected virtual void ExportToHtmlCustom(Connection connection, HtmlExportParameters parameters, StringBuilder div)
        {
        }
    }

}
