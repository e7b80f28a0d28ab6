/*
 * Describes the group entry type, which cannot be opened, embedded, shown fullscreen or pinged.
 * Host domain, user name and password are handed to GroupConnectionTypeManager. The connection
 * string is converted to and from the connection's GroupDetails, and only for connections whose
 * type is Group. The static Merge joins two group names into one path.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupTypeDescriptor : ConnectionTypeDescriptor
    {
        public GroupTypeDescriptor()
            : base(BusinessResources.ConnectionType_Group, ConnectionType.Group, Managers.SvgNames.Group)
        {
            this.SupportOpen = false;
            this.SupportExternal = false;
            this.SupportEmbedded = false;
            this.SupportFullscreen = false;
            this.SupportPing = false;
            this.ConnectionCategory = ConnectionCategory.Group;
        }

        /// <summary>
        /// If either name is null or empty, the other is returned unchanged, so two empty inputs
        /// return groupName2. Otherwise groupName1 passes through StringUtils.EnsureTraillingSlash
        /// and groupName2 is appended as given.
        /// </summary>
        public static string Merge(string groupName1, string groupName2)
        {
            if (string.IsNullOrEmpty(groupName1))
            {
                return groupName2;
            }
            if (string.IsNullOrEmpty(groupName2))
            {
                return groupName1;
            }
            return StringUtils.EnsureTraillingSlash(groupName1) + groupName2;
        }

        public override DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }
            // GroupDetails is read only for Group-type connections; other types and null give
            // null.
            if (connection.ConnectionType != ConnectionType.Group)
            {
                return null;
            }
            return connection.GroupDetails.ToDataConnectionString();
        }

        public override string GetHostDomain(Connection connection)
        {
            return GroupConnectionTypeManager.GetHostDomain(connection);
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return GroupConnectionTypeManager.GetHostPassword(connection);
        }

        public override string GetHostUserName(Connection connection)
        {
            return GroupConnectionTypeManager.GetHostUserName(connection);
        }

        public override string GetParameter(Connection connection)
        {
            // Groups have no parameter, so this is an empty string rather than null, which callers
            // can concatenate or display without a null check.
            return string.Empty;
        }

        public override void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection is null)
            {
                return;
            }
            // Connections of any other type, and null, are ignored so their GroupDetails are never
            // written.
            if (connection.ConnectionType != ConnectionType.Group)
            {
                return;
            }
            connection.GroupDetails.SetConnectionString(connectionString);
        }

        /// <summary>
        /// Forwards to the group domain setter.
        /// </summary>
        public override void SetHostDomain(Connection connection, string domain)
        {
            GroupConnectionTypeManager.SetHostDomain(connection, domain);
        }

        /// <summary>
        /// Forwards to the group password setter.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            return GroupConnectionTypeManager.SetHostPassword(connection, password);
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            GroupConnectionTypeManager.SetHostUserName(connection, userName);
        }
    }
}
