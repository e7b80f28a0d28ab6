/*
 * Describes the Wayk connection type and maps host, port, user name and password onto
 * connection.Wayk. Wayk keeps the port in two places: the separate Port field and a ":port" suffix
 * inside Host. The getters prefer Port when it is positive and otherwise read the port back from
 * Host. The setters either strip the suffix from Host, rebuild it with a port, or store Host as
 * given.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    [CoreLibClass]
    public class WaykConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public WaykConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_Wayk, ConnectionType.Wayk, SvgNames.Wayk)
        {
            IsGeneral = true;
            SupportEmbedded = true;
            SupportFullscreen = true;
            SupportBuiltIn = true;
            SupportConnectionOverrides = true;

            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override string[] Keywords => new string[] { "Wayk" };

        public override void CultureChanged()
        {
            // Empties the inherited InstallationPathInfoList when the culture changes.
            InstallationPathInfoList.Clear();
        }

        public override string GetHost(Connection connection)
        {
            return BusinessHelper.TrimPort(connection.Wayk.Host);
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Wayk.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            // A positive Port wins. Otherwise the port is parsed out of Host by
            // BusinessHelper.ExtractPort, with -1 passed as its default.
            if (connection.Wayk.Port > 0)
                return connection.Wayk.Port;

            return BusinessHelper.ExtractPort(connection.Wayk.Host, -1);
        }

        public override string GetHostWithPort(Connection connection)
        {
            // With Port 5000 the result is the trimmed Host followed by ":5000". With Port 0 the
            // stored Host is returned unchanged, including any suffix.
            if (connection.Wayk.Port > 0)
                return BusinessHelper.TrimPort(connection.Wayk.Host) + ":" + connection.Wayk.Port;

            return connection.Wayk.Host;
        }

        public override bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            // Only the connection type is compared, so every sub type counts as Wayk.
            return ConnectionType == connectionType;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
                return;

            // Any port inside the given host is dropped, so a port must be set through SetHostPort
            // or SetHostWithPort.
            connection.Wayk.Host = BusinessHelper.TrimPort(host);
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.Wayk.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.Wayk.Username = userName;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
                return;

            // The port is written into Host, not into Wayk.Port. GetHostPort therefore reads it
            // back only while Wayk.Port is 0 or less.
            connection.Wayk.Host = BusinessHelper.BuildHost(BusinessHelper.TrimPort(connection.Wayk.Host), port);
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            if (connection == null)
                return;

            // Stores the string unchanged, with no trimming, so a ":port" suffix stays part of
            // Host.
            connection.Wayk.Host = host;
        }
    }
}
