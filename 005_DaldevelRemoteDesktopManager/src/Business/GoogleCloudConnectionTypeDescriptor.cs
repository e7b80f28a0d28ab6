/*
 * Describes the deprecated Google Cloud connection type. It is a document-category type that opens
 * embedded only and logs on embedded display failure, and its user name and password live in the
 * connection's GoogleCloud details. The Anonymous flag there makes both getters return null.
 * Setting a non-empty user name clears that flag, but setting a password does not.
 */
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoogleCloudConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoogleCloudConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_GoogleCloud, ConnectionType.GoogleCloud, Managers.SvgNames.GoogleCloud)
        {
            this.SupportExternal = false;
            this.ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Document;
            this.SupportLogCloseEmbedded = ConnectionLogCloseMode.LogOnEmbeddedDisplayConnectionFailure;
            this.SupportEmbedded = true;
            this.IsDeprecated = true;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // Anonymous wins over any stored password, so the result is null while the flag is
            // set.
            if (connection is null || connection.GoogleCloud.Anonymous)
            {
                return null;
            }

            return connection.GoogleCloud.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection is null || connection.GoogleCloud.Anonymous)
            {
                return null;
            }

            return connection.GoogleCloud.UserName;
        }

        /// <summary>
        /// Unlike SetHostUserName, a non-empty password leaves Anonymous untouched, so
        /// GetHostPassword keeps returning null until the user name setter, or other code, clears
        /// the flag.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection is null)
            {
                return false;
            }

            connection.GoogleCloud.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection is null)
            {
                return;
            }

            connection.GoogleCloud.UserName = userName;

            // A null or empty user name is stored without touching Anonymous.
            if (!string.IsNullOrEmpty(userName))
            {
                connection.GoogleCloud.Anonymous = false;
            }
        }
    }
}
