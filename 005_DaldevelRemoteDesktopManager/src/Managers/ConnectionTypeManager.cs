/*
 * Wraps ConnectionTypeService to look up a connection's type descriptor and type name, and to read
 * its host domain, user name, password and credential-prompt flag. Each member forwards unchanged.
 * Find returns a ConnectionTypeDescriptor, while GetDescriptor returns a
 * BaseConnectionTypeDescriptor.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;


namespace Daldevel.RemoteDesktopManager.Managers
{
    static class ConnectionTypeManager
    {
        internal static ConnectionTypeDescriptor[] Descriptors
        {
            get
            {
                return ConnectionTypeService.Descriptors;
            }
        }

        internal static ConnectionTypeDescriptor Find(Connection connection)
        {
            return ConnectionTypeService.Find(connection);
        }

        internal static BaseConnectionTypeDescriptor GetDescriptor(Connection connection)
        {
            return ConnectionTypeService.GetDescriptor(connection);
        }

        /// <summary>
        /// resolving defaults to true for GetHostDomain, GetHostPassword and GetHostUserName; pass
        /// false explicitly to forward false.
        /// </summary>
        internal static string GetHostDomain(Connection connection, bool resolving = true)
        {
            return ConnectionTypeService.GetHostDomain(connection, resolving);
        }

        internal static bool GetHostHasPromptForCredentials(Connection connection)
        {
            return ConnectionTypeService.GetHostHasPromptForCredentials(connection);
        }

        internal static string GetHostPassword(Connection connection, bool resolving = true)
        {
            return ConnectionTypeService.GetHostPassword(connection, resolving);
        }

        internal static string GetHostUserName(Connection connection, bool resolving = true)
        {
            return ConnectionTypeService.GetHostUserName(connection, resolving);
        }

        internal static string GetTypeName(Connection connection)
        {
            return ConnectionTypeService.GetTypeName(connection);
        }
    }
}
