/*
 * Describes the X Window connection type, which has no credential support and lists Xming and
 * XLaunch as supported applications. Open sessions are found by the process name "xlaunch", and
 * the parameter shown for a connection is the file name stored in connection.XWindow.
 */
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    [CoreLibClass]
    public class XWindowConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME = "xlaunch.exe";
        public const string APPLICATION_NAME = "XLaunch";
        public const string PROCESS_NAME = "xlaunch";
        
        public XWindowConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_XWindow, ConnectionType.XWindow, SvgNames.XWindow)
        {
            SupportCredentialRepository = false;
            SupportCredentials = false;

            // The second entry is the XLaunch constant, so renaming APPLICATION_NAME changes this
            // list too.
            SupportedApplications = new [] { "Xming", APPLICATION_NAME };

            RegisterInstallationPaths();
        }

        public override string DefaultOS => "None";
        public override string[] Keywords => new string[] { "LINUX", "XMING", "XLAUNCH" };

        public override OpenedConnection[] GetOpenedConnections()
        {
            return GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            return connection.XWindow.FileName;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
