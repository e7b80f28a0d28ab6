/*
 * Forwards the data entry connection type descriptors, and two calls that take a connection and an
 * OpenSessionComment, to DataEntryConnectionTypeService.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class DataEntryConnectionTypeManager
    {
        internal static DataEntryConnectionTypeDescriptor[] Descriptors
        {
            get 
            {
                return DataEntryConnectionTypeService.Descriptors;
            }
        }

        /// <summary>
        /// Both this and TouchLoginCredentials pass their two arguments on unchanged and return
        /// nothing, so any effect comes only from the service.
        /// </summary>
        internal static void SuppliedLoginCredentials(Connection connection, OpenSessionComment comment)
        {
            DataEntryConnectionTypeService.SuppliedLoginCredentials(connection, comment);
        }

        internal static void TouchLoginCredentials(Connection connection, OpenSessionComment prompt)
        {
            DataEntryConnectionTypeService.TouchLoginCredentials(connection, prompt);
        }
    }
}
