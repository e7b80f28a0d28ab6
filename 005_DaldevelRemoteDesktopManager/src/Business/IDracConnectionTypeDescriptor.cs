/*
 * Describes the IDrac connection type. It keeps a URL, user name and password in the connection's
 * IDrac details, and it can open embedded, external or built-in with embedded reconnect. The host
 * is taken from the URL rather than stored separately.
 */
using System;

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class IDracConnectionTypeDescriptor : ConnectionTypeDescriptor
    {

        public IDracConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_IDrac, ConnectionType.IDrac, SvgNames.DellIDrac)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.SupportReconnectEmbedded = true;
            this.SupportBuiltIn = true;
            this.SupportConnectionOverrides = true;
        }

        public override string DefaultOS
        {
            get
            {
                // The default OS is the literal text "None".
                return "None";
            }
        }

        public override string GetHost(Connection connection)
        {
            try
            {
                var uri = new Uri(connection.IDrac.Url);
                return uri.Host;
            }
            catch
            {
                return null;
            }
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.IDrac.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.IDrac.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // The full URL is the parameter, while GetHost returns only its host part.
            return connection.IDrac.Url;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.IDrac.Password = password;
            // True is returned after the value is stored.
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.IDrac.UserName = userName;
        }
    }
}
