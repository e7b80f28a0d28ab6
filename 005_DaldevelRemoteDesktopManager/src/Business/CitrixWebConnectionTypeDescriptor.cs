using System;

#if !MAC
using System.Windows.Forms;
#endif
#region

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CitrixWebConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CitrixWebConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_CitrixWeb, ConnectionType.CitrixWeb, SvgNames.CitrixWeb)
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportReconnectEmbedded = true;
            SupportBuiltIn = true;
        }

        public override string DefaultOS
        {
            get
            {
                return "None";
            }
        }

        public override string GetHost(Connection connection)
        {
            try
            {
                Uri uri = new Uri(connection.Citrix.Url);
                return uri.Host;
            }
            catch
            {
                return null;
            }
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            return connection.Citrix.Password;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.Citrix.Url;
        }


        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.Citrix.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.Citrix.UserName = userName;
        }
    }
}
