using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Host values of web and data entries, for the callers that hold a connection but no descriptor.
    /// </summary>
    public static class ConnectionBusinessHelper
    {
        /// <summary>
        /// The host of the main URL; null when the URL is empty, relative or malformed.
        /// </summary>
        public static string GetWebBrowserHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            Uri.TryCreate(connection.WebBrowserUrlMain, UriKind.Absolute, out Uri uri);
            return uri?.Host;
        }

        public static string GetDataEntryHost(Connection connection)
        {
            return ConnectionTypeManager.Find(connection)?.GetHost(connection);
        }

        public static string GetDataEntryHostDomain(Connection connection)
        {
            return IsWebLogin(connection) ? connection.DataEntry.WebDomain : ConnectionTypeManager.Find(connection)?.GetHostDomain(connection);
        }

        public static string GetDataEntryHostPassword(Connection connection)
        {
            if (IsWebLogin(connection))
            {
                return connection.DataEntry.WebPasswordForAdministrator && !SecurityManager.IsAdministrator ? null : connection.DataEntry.WebPassword;
            }

            return ConnectionTypeManager.Find(connection)?.GetHostPassword(connection);
        }

        public static string GetDataEntryHostUserName(Connection connection)
        {
            return IsWebLogin(connection) ? connection.DataEntry.WebUserName : ConnectionTypeManager.Find(connection)?.GetHostUserName(connection);
        }

        /// <summary>
        /// A web login keeps its credentials in its web fields, as its editor and the credential
        /// resolvers write them; an entry that also has the credentials type keeps the plain ones.
        /// </summary>
        private static bool IsWebLogin(Connection connection)
        {
            return connection?.DataEntry != null && connection.DataEntry.HasType(DataEntryConnectionType.Web) && !connection.DataEntry.HasType(DataEntryConnectionType.Credentials);
        }
    }
}
