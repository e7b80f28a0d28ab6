#if !MAC
using System.Windows.Forms;
using System.Windows.Forms.Design;
#endif
#region

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionDocumentTypeDescriptor : ConnectionTypeDescriptor
    {

        public ConnectionDocumentTypeDescriptor() : base(BusinessResources.ConnectionType_Document, ConnectionType.Document, SvgNames.Document)
        {
            SupportOpen = true;
            SupportExternal = false;
            SupportEmbedded = false;
            SupportFullscreen = false;
            SupportPing = false;
            ConnectionCategory = ConnectionCategory.Document;
            SupportConnectionOverrides = false;
            SupportCredentialRepository = false;
            SupportCredentials = false;
        }

        public override string DefaultOS
        {
            get
            {
                return "None";
            }
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.Document.Password;
        }

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Document.Password = password;
            return true;
        }
    }

}
