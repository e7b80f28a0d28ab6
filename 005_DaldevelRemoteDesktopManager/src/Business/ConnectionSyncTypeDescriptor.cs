using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

#if !MAC
using System.Windows.Forms;
using System.Windows.Forms.Design;
#endif

#region

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionSyncTypeDescriptor : ConnectionTypeDescriptor
    {

        public ConnectionSyncTypeDescriptor() : base(BusinessResources.ConnectionType_Sync, ConnectionType.Sync, SvgNames.Sync)
        {
            SupportOpen = true;
            SupportExternal = false;
            SupportEmbedded = false;
            SupportFullscreen = false;
            SupportPing = false;
            ConnectionCategory = ConnectionCategory.Document;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
        }

        public override string DefaultOS
        {
            get
            {
                return "None";
            }
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.Sync.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.Sync.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.Sync.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.Sync.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Sync.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.Sync.UserName = userName;
        }
    }

}
