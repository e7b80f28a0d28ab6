/*
 * Describes a virtual machine connection type with credential support turned off. The launch
 * parameter is the machine name in connection.VirtualBox, and open sessions are found by a single
 * process name.
 */
using Microsoft.Win32;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VirtualBoxConnectionTypeDescriptor : ConnectionTypeDescriptor
    {

        public const string APPLICATION_FILE_NAME = "vboxmanage.exe";
        public const string APPLICATION_NAME = "Oracle VirtualBox";
        public const string PROCESS_NAME = "VirtualBox";

        public VirtualBoxConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_VirtualBox, ConnectionType.VirtualBox, Managers.SvgNames.VirtualBox)
        {
            ConnectionCategory = ConnectionCategory.VM;
            SupportCredentialRepository = false;
            SupportCredentials = false;

            RegisterInstallationPaths();
        }

        public override string[] Keywords => new[] { "VM", "SUN" };

        #region ConnectionType members

        /// <summary>
        /// Passes only PROCESS_NAME to the inherited GetOpenedConnectionsFromProcess; unlike
        /// APPLICATION_FILE_NAME, that name has no .exe extension.
        /// </summary>
        public override OpenedConnection[] GetOpenedConnections()
        {
            return GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        /// <summary>
        /// Returns MachineName unchanged, with no quoting and no null check on connection.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return connection.VirtualBox.MachineName;
        }

        #endregion

        private void RegisterInstallationPaths()
        {
        }

    }
}
