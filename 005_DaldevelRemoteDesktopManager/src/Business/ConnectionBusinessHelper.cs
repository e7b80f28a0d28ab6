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
            return ConnectionTypeManager.Find(connection)?.GetHostDomain(connection);
        }

        public static string GetDataEntryHostPassword(Connection connection)
        {
            return ConnectionTypeManager.Find(connection)?.GetHostPassword(connection);
        }

        public static string GetDataEntryHostUserName(Connection connection)
        {
            return ConnectionTypeManager.Find(connection)?.GetHostUserName(connection);
        }
    }
}
