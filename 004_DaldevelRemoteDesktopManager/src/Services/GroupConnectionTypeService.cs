/*
 * Specializes BaseConnectionTypeService for group connections, overriding each member to read from
 * the static GroupConnectionTypeManager. Descriptors is exposed only as an
 * IConnectionTypeDescriptor array. The host lookups each take a Connection and return the
 * manager's string.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class GroupConnectionTypeService : BaseConnectionTypeService<GroupConnectionType, GroupConnectionTypeDescriptor>
    {
        public override IConnectionTypeDescriptor[] Descriptors
        {
            get
            {
                // Array covariance turns the manager's descriptor array into an interface array.
                // The same object is returned, not a copy.
                IConnectionTypeDescriptor[] descriptors = GroupConnectionTypeManager.Descriptors;
                return descriptors;
            }
        }

        public override string ServiceName
        {
            get
            {
                return "GroupConnectionTypeService";
            }
        }

        /// <summary>
        /// Returns the strongly typed GroupConnectionTypeDescriptor that the generic base requires,
        /// keyed by type and sub-type string.
        /// </summary>
        public override GroupConnectionTypeDescriptor Find(GroupConnectionType connectionType, string connectionSubType)
        {
            return GroupConnectionTypeManager.Find(connectionType, connectionSubType);
        }

        /// <summary>
        /// Host alone; GetHostWithPort below asks the manager for the host combined with its port.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return GroupConnectionTypeManager.GetHost(connection);
        }

        public override string GetHostDomain(Connection connection, bool resolving = true)
        {
            return GroupConnectionTypeManager.GetHostDomain(connection);
        }

        /// <summary>
        /// The password, like the domain and user name, is read for the given connection through
        /// GroupConnectionTypeManager.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return GroupConnectionTypeManager.GetHostPassword(connection);
        }

        public override string GetHostUserName(Connection connection, bool resolving = true)
        {
            return GroupConnectionTypeManager.GetHostUserName(connection);
        }

        public override string GetHostWithPort(Connection connection)
        {
            return GroupConnectionTypeManager.GetHostWithPort(connection);
        }
    }
}
