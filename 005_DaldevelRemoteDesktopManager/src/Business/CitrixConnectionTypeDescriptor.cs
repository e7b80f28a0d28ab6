/*
 * Describes a connection type that keeps its host without a port in connection.Citrix.Host and its
 * port separately in connection.Citrix.Port. GetHostWithPort and SetHostWithPort join and split
 * these two through BusinessHelper. The launch parameter is either a quoted file name or the host
 * with ":port" appended when a port is set. CultureChanged clears the installation path list and
 * registers it again.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CitrixConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        
        public const string APPLICATION_FILE_NAME = "wfica32.exe";

        public CitrixConnectionTypeDescriptor() :base(BusinessResources.ConnectionType_ICA, ConnectionType.Citrix, SvgNames.Citrix)
        {
            SupportExternal = true;
            SupportEmbedded = true;
            SupportFullscreen = true;
            SupportPing = true;
            SupportConnectionOverrides = true;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;

            RegisterInstallationPaths();
        }

        public override string[] Keywords
        {
            get { return new string[] { "XEN" }; }
        }

        public override void CultureChanged()
        {
            InstallationPathInfoList.Clear();
            RegisterInstallationPaths();
        }

        public override string GetHost(Connection connection)
        {
            return BusinessHelper.TrimPort(connection.Citrix.Host);
        }

        public override int GetHostPort(Connection connection)
        {
            return connection.Citrix.Port;
        }

        public override string GetHostWithPort(Connection connection)
        {
            return BusinessHelper.BuildHost(GetHost(connection), connection.Citrix.Port);
        }

        public override string GetParameter(Connection connection)
        {
            // File and Url types pass only the quoted file name; any other type passes the host
            // plus ":port" when Port is above 0, so host "srv" with port 1494 gives "srv:1494",
            // while port 0 gives "srv".
            if (connection.Citrix.CitrixType == CitrixType.File || connection.Citrix.CitrixType == CitrixType.Url)
            {
                return StringUtils.EnsureQuote(connection.Citrix.FileName, false);
            }
            else
            {
                string portParameter = string.Empty;
                if (connection.Citrix.Port > 0)
                {
                    portParameter = ":" + connection.Citrix.Port.ToString();
                }

                return connection.Citrix.Host + portParameter;
            }
        }

        public override void SetHost(Connection connection, string host)
        {
            connection.Citrix.Host = BusinessHelper.TrimPort(host);
        }

        public override void SetHostPort(Connection connection, int port)
        {
            // Negative ports are stored as 0, which GetParameter and the rest of this class treat
            // as no port.
            if (port < 0)
                port = 0;

            connection.Citrix.Port = port;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            SetHost(connection, host);
            // The -1 that ExtractPort returns for a host without a port becomes 0 through
            // SetHostPort, so an earlier port is cleared rather than kept.
            SetHostPort(connection, BusinessHelper.ExtractPort(host, -1));
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
