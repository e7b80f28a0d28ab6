/*
 * Describes the Hyper-V console connection type, whose host, domain, user name and password live
 * in the connection's HyperV details. It is a control-panel type that cannot run externally and
 * supports credentials, overrides and a parent hypervisor host. Open sessions are found by the
 * vmconnect process name. GetParentHypervisorHost builds a new RDP entry for the hypervisor from
 * the connection's own host and credentials.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HyperVConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME = "vmconnect.exe";
        public const string APPLICATION_NAME = "Hyper-V";
        public const string PROCESS_NAME = "vmconnect";

        public HyperVConsoleConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_HyperV, ConnectionType.HyperVConsole, SvgNames.HyperV)
        {
            this.ConnectionCategory = ConnectionCategory.ControlPanel;
            this.SupportConnectionOverrides = true;
            this.SupportConnectionOverrides = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportParentHypervisorHost = true;
            this.SupportExternal = false;
            // Host repository support is taken from HostTypeManager rather than fixed.
            this.SupportHostRepository = HostTypeManager.IsRepositorySupported;
            RegisterInstallationPaths();
        }

        public override string[] Keywords
        {
            get
            {
                return new[] { "VM", "MICROSOFT" };
            }
        }

        public override string GetHost(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }
            return connection.HyperV.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.HyperV.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.HyperV.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.HyperV.UserName;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            // Open sessions are found only by the vmconnect process name.
            return GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            // Combines host and virtual machine name. For example, Host "hv01" with MachineName
            // "web" gives "hv01 / web"; a null part becomes empty text around the separator,
            // because string concatenation treats null as empty.
            return connection.HyperV.Host + " / " + connection.HyperV.MachineName;
        }

        /// <summary>
        /// Returns a new entry: the clone gets a fresh Guid so it does not share the original's ID,
        /// becomes an RDPConfigured connection opened embedded, and takes the source's Host, user
        /// name, domain, password, CredentialConnectionID and CredentialDynamicValue. The input
        /// connection itself is not changed by this method. A null connection returns null.
        /// </summary>
        public override Connection GetParentHypervisorHost(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }
            var parent = connection.Clone(true, false);
            parent.ID = Guid.NewGuid();
            parent.ConnectionType = ConnectionType.RDPConfigured;
            parent.OpenEmbedded = true;
            parent.Host = connection.Host;
            parent.HostUserName = connection.HostUserName;
            parent.HostDomain = connection.HostDomain;
            parent.HostPassword = connection.HostPassword;
            parent.CredentialConnectionID = connection.CredentialConnectionID;
            parent.CredentialDynamicValue = connection.CredentialDynamicValue;
            return parent;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection is null)
            {
                return;
            }
            connection.HyperV.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.HyperV.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.HyperV.Password = password;
            // True is returned after the value is stored.
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.HyperV.UserName = userName;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
