#if !MAC
using System.Windows.Forms;
#endif
#region

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialTypeDescriptor : ConnectionTypeDescriptor
    {
        public CredentialTypeDescriptor() : base(BusinessResources.ConnectionType_Credential, ConnectionType.Credential, SvgNames.Credentials)
        {
            SupportOpen = false;
            SupportExternal = false;
            SupportEmbedded = false;
            SupportFullscreen = false;
            SupportPing = false;
            ConnectionCategory = ConnectionCategory.Document;
            SupportConnectionOverrides = true;
        }

        public override string DefaultOS
        {
            get { return "None"; }
        }

        public override DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            if (!connection.IsType(ConnectionType.Credential))
            {
                return null;
            }

            return connection.Credentials.ToConnectionString();
        }

        public override void ExecuteCustomClipboard(Connection connection, int index)
        {
            BaseConnectionTypeDescriptor descriptor = ConnectionTypeService.GetDescriptor(connection);
            if (descriptor == null)
            {
                return;
            }
            if (descriptor == this)
            {
                return;
            }

            descriptor.ExecuteCustomClipboard(connection, index);
        }

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            if (!connection.IsType(ConnectionType.Credential))
            {
                return null;
            }

            return connection.Credentials.ToPrivateKey();
        }

        public override void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection == null)
            {
                return;
            }
            if (!connection.IsType(ConnectionType.Credential))
            {
                return;
            }

            connection.Credentials.SetConnectionString(connectionString);
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
            {
                return;
            }
            if (!connection.IsType(ConnectionType.Credential))
            {
                return;
            }

            connection.Credentials.SetPrivateKey(dataPrivateKey);
        }

        #region ITabConnection Members
        public override string GetCustomClipboardSvgName(Connection connection, int index)
        {
            BaseConnectionTypeDescriptor descriptor = ConnectionTypeService.GetDescriptor(connection);
            if (descriptor == null)
            {
                return null;
            }
            if (descriptor == this)
            {
                return null;
            }
            return descriptor.GetCustomClipboardSvgName(connection, index);
        }
        public override string GetCustomClipboardText(Connection connection, int index)
        {
            BaseConnectionTypeDescriptor descriptor = ConnectionTypeService.GetDescriptor(connection);
            if (descriptor == null)
            {
                return null;
            }
            if (descriptor == this)
            {
                return null;
            }
            return descriptor.GetCustomClipboardText(connection, index);
        }
        #endregion
    }
}
