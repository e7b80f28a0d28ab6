/*
 * Covers how VMRC entries are opened and described. The connector descriptor decides whether a
 * VMRC connection runs embedded or external and asks the factory for the matching connector. The
 * type descriptor declares the entry's capabilities and default console type. It also maps the
 * shared host, domain, user name and password accessors onto the connection's VMRC settings, so
 * common code can read and write those values without knowing where they are stored.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VMwareVmrcConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // Embedded execution is chosen only when the caller did not ask for External and
            // either the entry is flagged OpenEmbedded or the caller asked for Embedded. For
            // example, External with OpenEmbedded set still yields false, while any other mode
            // follows the entry's OpenEmbedded flag.
            var internalExecution = false;

            if (openConnectionMode != OpenConnectionMode.External)
            {
                if (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded)
                {
                    internalExecution = true;
                }
            }
            // The factory receives only this descriptor and the flag; the connection itself is not
            // passed on.
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, internalExecution);
        }

        public VMwareVmrcConnectionConnectorDescriptor() : base() { }
    }

    public class VMwareVmrcConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_EXECUTABLE = "vmrc.exe";
        private const string DefaultPath = @"VMware\VMware Remote Console";

        /// <summary>
        /// Credentials may come from the entry or the credential repository, and both embedded and
        /// external opening are allowed. Pre-connect is off, and host repository support copies
        /// HostTypeManager's setting at construction time.
        /// </summary>
        public VMwareVmrcConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_VMRC, ConnectionType.VMwareVmrc, SvgNames.VMwareVmrc)
        {
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportEmbedded = true;
            SupportExternal = true;
            SupportPreConnect = false;
            SupportHostRepository = HostTypeManager.IsRepositorySupported;
            ConnectionCategory = ConnectionCategory.VirtualizationServer;
        }

        /// <summary>
        /// The desired VMWare Console, default VMRC
        /// </summary>
        public static VMWareConsoleType DefaultConsoleType
        {
            // Fixed value, returned on every read; it is not read from any setting.
            get { return VMWareConsoleType.VMRCv6; }
        }

        /// <summary>
        /// The initializer runs once, so every read returns the same array instance, and a change
        /// made to an element by one caller is seen by all.
        /// </summary>
        public static VMWareConsoleType[] DeprecatedConsoleTypes { get; } = new VMWareConsoleType[] { VMWareConsoleType.VMRCv5 };

        /// <summary>
        /// Holds the same single value as DeprecatedConsoleTypes, but in a separate array instance.
        /// </summary>
        public static VMWareConsoleType[] HiddenConsoleTypes { get; } = new VMWareConsoleType[] { VMWareConsoleType.VMRCv5 };

        /// <summary>
        /// These accessors read and write connection.VMRC directly, with no null check, so a null
        /// connection throws NullReferenceException.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return connection.VMRC.Hostname;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.VMRC.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.VMRC.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.VMRC.UserName;
        }

        public override void SetHost(Connection connection, string host)
        {
            connection.VMRC.Hostname = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.VMRC.Domain = domain;
        }

        /// <summary>
        /// Reports success after the assignment, whatever value was given.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.VMRC.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.VMRC.UserName = userName;
        }
    }
}
