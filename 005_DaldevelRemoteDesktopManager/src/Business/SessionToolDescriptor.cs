/*
 * Describes the session tool entry, a System-category item that cannot be opened or pinged. It
 * yields a private key only for the SSH key generation tool, reading it from the connection's
 * Terminal settings. Any other tool, or a null connection, gives null.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SessionToolDescriptor : ConnectionTypeDescriptor
    {
        public SessionToolDescriptor()
            : base(BusinessResources.ConnectionType_SessionTool, ConnectionType.SessionTool, SvgNames.SessionTool)
        {
            this.SupportOpen = false;
            this.SupportExternal = false;
            this.SupportEmbedded = false;
            this.SupportFullscreen = false;
            this.SupportPing = false;
            this.ConnectionCategory = ConnectionCategory.System;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
                return null;

            if (connection.Tools.ConnectionType != SessionToolConnectionType.SshKeyGen)
                return null;

            return connection.Terminal.ToPrivateKey();
        }
    }
}
