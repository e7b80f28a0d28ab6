/*
 * Describes the Microsoft Remote Assistance connection type, which supports neither credentials
 * nor a credential repository. Its parameter is the host stored in the RemoteAssistance settings,
 * and open sessions are found by the msra process name. The only search keyword it offers is
 * "MICROSOFT".
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class RemoteAssistanceConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME = "msra.exe";
        public const string APPLICATION_NAME = "Microsoft Remote Assistance";
        public const string PROCESS_NAME = "msra";

        public RemoteAssistanceConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_RemoteAssistance, ConnectionType.RemoteAssistance, SvgNames.RemoteAssistance)
        {
            this.SupportCredentialRepository = false;
            this.SupportCredentials = false;

            this.RegisterInstallationPaths();
        }

        public override string[] Keywords
        {
            get { return new[] { "MICROSOFT" }; }
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return base.GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            // The host is returned exactly as stored, with no port handling.
            return connection.RemoteAssistance.Host;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
