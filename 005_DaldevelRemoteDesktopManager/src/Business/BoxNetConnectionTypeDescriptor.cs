/*
 * Describes the online storage connection type and resolves its credentials. The constructor
 * allows embedded opening only, sets the online storage category, and uses IgnoreSessionClosed
 * log-close handling. The getters return null for a null or anonymous connection. Otherwise they
 * read the connection's own BoxNet credentials, or the user's settings from DataSourceService when
 * UseMyAccountSettings is set. The setters write the connection's own BoxNet fields.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class BoxNetConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public BoxNetConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_BoxNet, ConnectionType.BoxNet, SvgNames.BoxNet)
        {
            SupportExternal = false;
            ConnectionCategory = ConnectionCategory.OnlineStorage;
            SupportLogCloseEmbedded = ConnectionLogCloseMode.IgnoreSessionClosed;
            SupportEmbedded = true;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // A null connection and an anonymous one both yield null, not an empty string.
            if (connection == null || connection.BoxNet.Anonymous)
            {
                return null;
            }

            // Uses the per-connection credentials unless the entry is set to use the account-wide
            // settings.
            if (!connection.BoxNet.UseMyAccountSettings)
            {
                return connection.BoxNet.Password;
            }
            else
            {
                return DataSourceService.UserSettings.BoxNetPassword;
            }

        }
        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.BoxNet.Anonymous)
            {
                return null;
            }

            if (!connection.BoxNet.UseMyAccountSettings)
            {
                return connection.BoxNet.UserName;
            }
            else
            {
                return DataSourceService.UserSettings.BoxNetUsername;
            }
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
                return false;

            connection.BoxNet.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
                return;

            connection.BoxNet.UserName = userName;
            // A non-empty user name also clears Anonymous, so the getters start returning
            // credentials. A null or empty name leaves Anonymous as it was.
            if (!string.IsNullOrEmpty(userName))
            {
                connection.BoxNet.Anonymous = false;
            }
        }
    }
}
