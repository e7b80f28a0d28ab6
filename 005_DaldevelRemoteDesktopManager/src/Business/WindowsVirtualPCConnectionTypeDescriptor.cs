/*
 * Describes the deprecated Windows Virtual PC connection type, which has no credential support. It
 * lists local machines by scanning a folder for .vmcx files, finds open sessions by the process
 * name "wpc", and uses the machine name as the connection parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    [CoreLibClass]
    public class WindowsVirtualPCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME = "vmwindow.exe";
        public const string APPLICATION_NAME = "Microsoft Windows Virtual PC";
        public const string PROCESS_NAME = "wpc";

        public static string VirtualMachineFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), @"..\Virtual Machines"); }
        }

        public WindowsVirtualPCConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_WindowsVirtualPC, ConnectionType.WindowsVirtualPC, SvgNames.WindowsVirtualPC)
        {
            ConnectionCategory = ConnectionCategory.VM;
            SupportCredentialRepository = false;
            SupportCredentials = false;
            IsDeprecated = true;

            RegisterInstallationPaths();
        }

        public override string[] Keywords => new string[] { "VM", "MICROSOFT" };

        public static string[] GetLocalVirtualMachines()
        {
            // The folder path is worked out again on each access to VirtualMachineFolder. If the
            // folder is missing the result is an empty array, and otherwise it holds one name per
            // .vmcx file, without the extension.
            List<string> result = new List<string>();

            if (Directory.Exists(VirtualMachineFolder))
            {
                foreach (string file in Directory.GetFiles(VirtualMachineFolder, "*.vmcx"))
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
            return connection.WindowsVirtualPC.MachineName;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
