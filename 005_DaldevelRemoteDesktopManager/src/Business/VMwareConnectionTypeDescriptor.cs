/*
 * Describes the virtual machine connection type that can drive three client applications, chosen
 * per connection by connection.VMWare.Application. The constructor loads a large and a small icon
 * for each client once, into readonly fields. GetLargeImage and GetSmallImage then pick an icon by
 * comparing the sub-type string with the enum names listed in ConnectionSubTypeValues, and fall
 * back to the base defaults. GetParameter uses the same enum to choose between a machine file and
 * a server, and the host, domain, user name and password accessors map onto connection.VMWare.
 */
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VMwareConnectionTypeDescriptor : ConnectionTypeDescriptor
    {

        /// <summary>
        /// Each client has a file name, a display name and a process name; GetOpenedConnections
        /// passes the process names, which carry no .exe extension, to
        /// GetOpenedConnectionsFromProcess.
        /// </summary>
        public const string VMWARE_INFRASTRUCTURE_APPLICATION_FILE_NAME = "vpxclient.exe";
        public const string VMWARE_INFRASTRUCTURE_APPLICATION_NAME = "VMware Infrastructure Client / vSphere Client";
        public const string VMWARE_INFRASTRUCTURE_PROCESS_NAME = "vpxclient";

        public const string VMWARE_PLAYER_APPLICATION_FILE_NAME = "vmplayer.exe";
        public const string VMWARE_PLAYER_APPLICATION_NAME = "VMware Player";
        public const string VMWARE_PLAYER_PROCESS_NAME = "vmplayer";

        public const string VMWARE_WORKSTATION_APPLICATION_FILE_NAME = "vmware.exe";
        public const string VMWARE_WORKSTATION_APPLICATION_NAME = "VMware Workstation";
        public const string VMWARE_WORKSTATION_PROCESS_NAME = "vmware";

        /// <summary>
        /// Icons are fetched from ImageResources once in the constructor and kept in these readonly
        /// fields, so every image lookup returns the same instance.
        /// </summary>
        private readonly Image largeImageInfra;
        private readonly Image largeImagePlayer;
        private readonly Image largeImageWorkstation;

        private readonly Image smallImageInfra;
        private readonly Image smallImagePlayer;
        private readonly Image smallImageWorkstation;

        public VMwareConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_VMWare, ConnectionType.VMWare, Managers.SvgNames.VMWare)
        {
            ConnectionCategory = ConnectionCategory.VM;

            SupportExternal = true;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportedApplications = new[] { VMWARE_PLAYER_APPLICATION_NAME, "VMware vSphere", VMWARE_WORKSTATION_APPLICATION_NAME };

            SupportHostRepository = Daldevel.RemoteDesktopManager.Managers.HostTypeManager.IsRepositorySupported;

            largeImagePlayer = Managers.ImageResources.SessionVMWareLarge;
            largeImageInfra = Managers.ImageResources.SessionVMWareInfraLarge;
            largeImageWorkstation = Managers.ImageResources.SessionVMWareWorkstationLarge;

            smallImagePlayer = Managers.ImageResources.SessionVMWareSmall;
            smallImageInfra = Managers.ImageResources.SessionVMWareInfraSmall;
            smallImageWorkstation = Managers.ImageResources.SessionVMWareWorkstationSmall;

            RegisterInstallationPaths();
        }

        /// <summary>
        /// The strings are enum member names produced by ToString, e.g. "VMwareSphere". The image
        /// methods compare against the same ToString results, so a sub-type string saved under an
        /// old member name would no longer match after that member is renamed.
        /// </summary>
        public override string[] ConnectionSubTypeValues => new[] { VMWareApplication.VMwareWorkstation.ToString(), VMWareApplication.VMwareSphere.ToString(), VMWareApplication.VMwareWorkstationPro.ToString() };
		
        public override string[] Keywords => new[] { "VM" };

        public override string GetHost(Connection connection)
        {
            return connection.VMWare.Server;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.VMWare.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.VMWare.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.VMWare.UserName;
        }

        /// <summary>
        /// The comparison uses the string == operator, which is ordinal and case-sensitive. So
        /// "vmwaresphere" matches nothing and falls through to DefaultLargeImage, and a null
        /// sub-type also falls through. The checks run in order and the first match wins.
        /// </summary>
        public override Image GetLargeImage(string connectionSubType)
        {
            if (connectionSubType == VMWareApplication.VMwareWorkstation.ToString())
            {
                return largeImagePlayer;
            }

            if (connectionSubType == VMWareApplication.VMwareSphere.ToString())
            {
                return largeImageInfra;
            }

            if (connectionSubType == VMWareApplication.VMwareWorkstationPro.ToString())
            {
                return largeImageWorkstation;
            }

            return base.DefaultLargeImage;
        }

        /// <summary>
        /// Passes all three client process names to the inherited GetOpenedConnectionsFromProcess,
        /// so one call covers every client.
        /// </summary>
        public override OpenedConnection[] GetOpenedConnections()
        {
            return GetOpenedConnectionsFromProcess(VMWARE_PLAYER_PROCESS_NAME, VMWARE_WORKSTATION_PROCESS_NAME, VMWARE_INFRASTRUCTURE_PROCESS_NAME);
        }

        /// <summary>
        /// For the two workstation variants the parameter is the machine file name, and for
        /// VMwareSphere it is the server. Any other Application value yields string.Empty.
        /// connection is dereferenced without a null check.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            switch (connection.VMWare.Application)
            {
                case VMWareApplication.VMwareWorkstation:
                    return connection.VMWare.FileName;
                case VMWareApplication.VMwareWorkstationPro:
                    return connection.VMWare.FileName;
                case VMWareApplication.VMwareSphere:
                    return connection.VMWare.Server;
            }

            return string.Empty;
        }

        /// <summary>
        /// Mirrors GetLargeImage, using the small icon fields and DefaultSmallImage as the
        /// fallback; keep the branches of the two methods in step when a sub-type is added.
        /// </summary>
        public override Image GetSmallImage(string connectionSubType)
        {
            if (connectionSubType == VMWareApplication.VMwareWorkstation.ToString())
            {
                return smallImagePlayer;
            }

            if (connectionSubType == VMWareApplication.VMwareSphere.ToString())
            {
                return smallImageInfra;
            }

            if (connectionSubType == VMWareApplication.VMwareWorkstationPro.ToString())
            {
                return smallImageWorkstation;
            }

            return base.DefaultSmallImage;
        }

        /// <summary>
        /// Matches on the connection type alone and ignores connectionSubType, so every sub-type,
        /// even an unknown one, counts as this type.
        /// </summary>
        public override bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            return ConnectionType == connectionType;
        }

        /// <summary>
        /// Server also serves as the launch parameter that GetParameter returns for VMwareSphere
        /// connections.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            connection.VMWare.Server = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.VMWare.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.VMWare.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.VMWare.UserName = userName;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
