/*
 * Describes a deprecated virtual machine connection type with no credential support. It passes the
 * machine name in connection.VirtualPC as the launch parameter and finds open sessions by one
 * process name. A static helper lists the machines found under the current user's application data
 * folder.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VirtualPCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {

        public const string APPLICATION_FILE_NAME = "Virtual PC.exe";
        public const string APPLICATION_NAME = "Microsoft Virtual PC";
        public const string PROCESS_NAME = "Virtual PC";

        public VirtualPCConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_VirtualPC, ConnectionType.VirtualPC, Managers.SvgNames.VirtualPC)
        {
            ConnectionCategory = ConnectionCategory.VM;
            SupportCredentialRepository = false;
            SupportCredentials = false;
            IsDeprecated = true;

            RegisterInstallationPaths();
        }

        public override string[] Keywords => new[] { "VM", "MICROSOFT" };

        #region ConnectionType members

        /// <summary>
        /// Lists every file directly inside ApplicationData\Microsoft\Virtual PC\Virtual Machines,
        /// leaving out subfolders, and returns each name without its extension, e.g. "Dev.vmc"
        /// gives "Dev". A missing folder yields an empty array. Files that share a base name give
        /// duplicate entries, and the order is whatever Directory.GetFiles returns, which is not
        /// guaranteed to be sorted.
        /// </summary>
        public static string[] GetLocalVirtualMachines()
        {
            List<string> result = new List<string>();

            string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Microsoft\Virtual PC\Virtual Machines");
            if (Directory.Exists(path))
            {
                string[] files = Directory.GetFiles(path);
                foreach (string file in files)
                {
                    result.Add(Path.GetFileNameWithoutExtension(file));
                }
            }

            return result.ToArray();
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            return connection.VirtualPC.MachineName;
        }

        #endregion

        private void RegisterInstallationPaths()
        {
        }
    }
}
